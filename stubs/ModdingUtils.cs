// Stand-in for ModdingUtils' card utilities, not ModdingUtils: hidden cards, draw validation, and giving
// or taking cards.
using System;
using System.Collections.Generic;

namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();
        internal readonly List<Func<Player, CardInfo, bool>> validators = new();

        /// <summary>A hidden card leaves the draw; only code gives it.</summary>
        public void AddHiddenCard(CardInfo card) => CardChoice.instance.cards.Remove(card);
        public void AddCardValidationFunction(Func<Player, CardInfo, bool> function) => validators.Add(function);
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign) => card.GetComponent<ApplyCardStats>().Pick(player);

        public void RemoveCardsFromPlayer(Player player, CardInfo[] cards)
        {
            foreach (var card in cards) card.GetComponent<ApplyCardStats>().Pick(player, true);
        }
    }
}
