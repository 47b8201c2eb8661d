/*
 * Defines two drawable cards purely as data. Neither overrides `Stats`, so their effects come from
 * the Harmony patches in `JumpHooks` and `ZeroBuildHooks`, which find them through
 * `MadCards.Levitate` and `MadCards.ZeroBuild`.
 */
using UnboundLib;
using UnityEngine;

namespace MemeMadness.Cards
{
    public class Levitate : MadCard
    {
        protected override string Title => "Levitate";
        protected override string Art => "levitate.png";
        /// <summary>
        /// The "+inf Jumps" line matches `JumpHooks`, which keeps a levitating player's jump count
        /// at 99 or more.
        /// </summary>
        protected override (string, string, bool)[] Lines => new[] { Line("Fall up"), Line("Jump down"), Line("+inf", "Jumps", true) };
        protected override bool Drawable => true;
        /// <summary>
        /// Only one copy of Levitate can be held; Zero Build keeps the default that allows several
        /// copies.
        /// </summary>
        protected override bool AllowMultiple => false;
        /// <summary>
        /// The rarity name is resolved through `MemeStats.Rarity`, which falls back to Common with
        /// a warning if the name is unknown.
        /// </summary>
        protected override CardInfo.Rarity CardRarity => Rarity("Epic");
        protected override CardThemeColor.CardThemeColorType CardTheme => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class ZeroBuild : MadCard
    {
        protected override string Title => "Zero Build";
        protected override string Art => "zerobuild.png";
        protected override (string, string, bool)[] Lines => new[] { Line("Opponents can't block near you") };
        protected override bool Drawable => true;
        protected override CardInfo.Rarity CardRarity => Rarity("Legendary");
        protected override CardThemeColor.CardThemeColorType CardTheme => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }
}
