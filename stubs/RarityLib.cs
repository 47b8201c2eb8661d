// Stand-in for RarityLib, not RarityLib: rarities by name, the game's three and then Epic and Legendary.
using System;

namespace RarityLib.Utils
{
    public static class RarityUtils
    {
        private static readonly string[] names = { "Common", "Uncommon", "Rare", "Epic", "Legendary" };

        /// <summary>Common for a name it does not know.</summary>
        public static CardInfo.Rarity GetRarity(string rarity) => (CardInfo.Rarity)Math.Max(0, Array.IndexOf(names, rarity));
    }
}
