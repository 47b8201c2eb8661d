using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace MemeMadness
{
    /// <summary>
    /// The plug-in that BepInEx creates: patches the game, then builds the cards and hooks the story in.
    /// </summary>
    [BepInPlugin("com.meme.madness", "MEME", "1.0.0")]
    public class MemeMadness : BaseUnityPlugin
    {
        public static MemeMadness Instance;
        public static ManualLogSource Log;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            new Harmony("com.meme.madness").PatchAll(typeof(MemeMadness).Assembly);
        }

        private void Start()
        {
            Cards.MadCards.RegisterAll();
            Story.StoryNet.Init();
        }
    }
}
