// Stand-in for ModsPlus, not ModsPlus: the effect card base, its details, and the effect it takes.
using UnityEngine;

namespace ModsPlus
{
    public class CardEffect : MonoBehaviour { }

    public abstract class CustomEffectCard<T> : MonoBehaviour where T : CardEffect
    {
        public abstract CardDetails Details { get; }

        public class CardDetails
        {
            public string Title, Description, ModName;
            public CardInfo.Rarity Rarity;
            public CardThemeColor.CardThemeColorType Theme;
            public CardInfoStat[] Stats;
            public GameObject Art;
            public bool OwnerOnly;
        }
    }
}
