/*
 * Shared bases for the mod's cards. `MemeCard` fixes the mod name, loads art through
 * `Util.Assets.CardArt` and supplies Common and MagicPink defaults. `MemeEffectCard` collects the
 * same kinds of settings into a cached `CardDetails` for `ModsPlus` effect cards. `MemeStats`
 * holds the stat and rarity builders that both bases call through.
 */
using UnityEngine;
using UnboundLib.Cards;
using RarityLib.Utils;

namespace MemeMadness.Cards
{
    /// <summary>
    /// Boilerplate shared by every MEME card.
    /// </summary>
    public abstract class MemeCard : CustomCard
    {
        /// <summary>
        /// Null by default; subclasses return a file name, as `MadCard` does with `Art`.
        /// </summary>
        protected virtual string ArtFile => null;

        protected override GameObject GetCardArt() => Util.Assets.CardArt(ArtFile);
        protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
        public override string GetModName() => "MEME";

        /// <summary>
        /// Left empty so adding a card runs no extra per-player logic here; effects are set up in
        /// `SetupCard` or by patches.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }

        protected static CardInfoStat Stat(string name, string amount, bool positive) => MemeStats.Stat(name, amount, positive);
        protected static CardInfo.Rarity Rarity(string name) => MemeStats.Rarity(name);
    }

    public abstract class MemeEffectCard<T> : ModsPlus.CustomEffectCard<T> where T : ModsPlus.CardEffect
    {
        private CardDetails details;

        protected abstract string Title { get; }
        protected abstract string Description { get; }
        protected virtual string ArtFile => null;
        protected virtual CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        protected virtual CardThemeColor.CardThemeColorType Theme => CardThemeColor.CardThemeColorType.MagicPink;
        protected virtual CardInfoStat[] Stats => new CardInfoStat[0];
        protected virtual bool OwnerOnly => false;

        /// <summary>
        /// The details are built on first access and then cached, so property values, including the
        /// loaded art, are read only once.
        /// </summary>
        public override CardDetails Details => details ?? (details = new CardDetails
        {
            Title = Title,
            Description = Description,
            ModName = "MEME",
            Rarity = CardRarity,
            Theme = Theme,
            Stats = Stats,
            Art = Util.Assets.CardArt(ArtFile),
            OwnerOnly = OwnerOnly,
        });

        protected static CardInfoStat Stat(string name, string amount, bool positive) => MemeStats.Stat(name, amount, positive);
        protected static CardInfo.Rarity Rarity(string name) => MemeStats.Rarity(name);
    }

    public static class MemeStats
    {
        /// <summary>
        /// `simepleAmount` is left unassigned, so only the string amount describes the stat.
        /// </summary>
        public static CardInfoStat Stat(string name, string amount, bool positive) => new CardInfoStat
        {
            stat = name,
            amount = amount,
            positive = positive,
            simepleAmount = CardInfoStat.SimpleAmount.notAssigned,
        };

        public static CardInfo.Rarity Rarity(string name)
        {
            var rarity = RarityUtils.GetRarity(name);
            // A Common result for any name other than "Common" is treated as a failed lookup and
            // logged; Common is still returned.
            if (rarity == CardInfo.Rarity.Common && name != "Common")
                MemeMadness.Log.LogWarning($"Unknown rarity '{name}', using Common.");
            return rarity;
        }
    }
}
