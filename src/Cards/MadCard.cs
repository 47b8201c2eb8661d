/*
 * Turns each card's compact description (title, art file and stat-line tuples) into the overrides
 * the card base class needs, and keeps a registry of every built card so story code can find it by
 * key or by name. `RegisterAll` builds each card type through `CustomCard.BuildCard`. Each build
 * callback then records the card in `All`, in `ByKey` and `KeyByName` when it has a key, and hides
 * it from the draw pool when it is not drawable. `KeyOf`, `Has` and `Count` compare card names
 * rather than object identity, so they only find cards whose registration callback has already
 * run; before that they return `None`, false or 0.
 */
using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnboundLib.Cards;

namespace MemeMadness.Cards
{
    /// <summary>
    /// Every story card in one shape: its name, its art and its printed stat lines.
    /// </summary>
    public abstract class MadCard : MemeCard
    {
        protected abstract string Title { get; }
        protected abstract string Art { get; }
        /// <summary>
        /// Each tuple is (amount, stat, good); for example `Line("+inf", "Jumps", true)` gives
        /// ("+inf", "Jumps", true), which `GetStats` passes on as `Stat("Jumps", "+inf", true)`.
        /// </summary>
        protected abstract (string, string, bool)[] Lines { get; }

        /// <summary>
        /// A card left at `None` still goes into `All`, but `Register` keeps it out of `ByKey` and
        /// `KeyByName`, so key lookups never find it.
        /// </summary>
        public virtual Story.SC Key => Story.SC.None;
        /// <summary>
        /// `GetEnabled` returns this value, and `Register` hides every card for which it is false,
        /// so by default a card is left out of normal draws.
        /// </summary>
        protected virtual bool Drawable => false;
        protected virtual bool AllowMultiple => true;
        protected virtual CardInfo.Rarity CardRarity => CardInfo.Rarity.Common;
        protected virtual CardThemeColor.CardThemeColorType CardTheme => CardThemeColor.CardThemeColorType.MagicPink;

        /// <summary>
        /// A single positive line with an empty amount and the stat text "Nothing".
        /// </summary>
        protected static readonly (string, string, bool)[] Nothing = { ("", "Nothing", true) };

        public virtual int Undies => 0;

        protected override string GetTitle() => Title;
        /// <summary>
        /// The description stays empty; all card text comes from the stat lines.
        /// </summary>
        protected override string GetDescription() => "";
        protected override string ArtFile => Art;
        protected override CardInfo.Rarity GetRarity() => CardRarity;
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardTheme;
        public override bool GetEnabled() => Drawable;

        /// <summary>
        /// `Select` keeps the order of `Lines`, so stats appear on the card in the order the
        /// subclass lists them.
        /// </summary>
        protected override CardInfoStat[] GetStats() =>
            Lines.Select(l => Stat(l.Item2, l.Item1, l.Item3)).ToArray();

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // `allowMultiple` is set on the card itself before any stat changes are made in
            // `Stats`.
            cardInfo.allowMultiple = AllowMultiple;
            Stats(gun, statModifiers, block);
        }

        /// <summary>
        /// Hook for subclasses to change gun, character or block stats; the base version changes
        /// nothing.
        /// </summary>
        protected virtual void Stats(Gun gun, CharacterStatModifiers stats, Block block) { }

        /// <summary>
        /// The one-argument form leaves the amount empty, so only the stat text is shown.
        /// </summary>
        protected static (string, string, bool) Line(string stat, bool good = true) => ("", stat, good);
        protected static (string, string, bool) Line(string amount, string stat, bool good) => (amount, stat, good);
    }

    public static class MadCards
    {
        public static CardInfo Levitate;
        public static CardInfo ZeroBuild;

        /// <summary>
        /// Maps any card instance, including a spawned copy, to its story key; null input and
        /// unregistered names both give `None`.
        /// </summary>
        public static Story.SC KeyOf(CardInfo card)
        {
            if (card == null) return Story.SC.None;
            // Spawned copies point back at the card they were made from.
            var asked = card.sourceCard != null ? card.sourceCard : card;
            // Stripping "(Clone)" makes an instantiated copy named like "X(Clone)" match the
            // registered name "X".
            return KeyByName.TryGetValue(asked.name.Replace("(Clone)", ""), out var key) ? key : Story.SC.None;
        }

        /// <summary>Which story card a player holds, by name. Every instance is its own CardInfo, so identity would never match.</summary>
        public static bool Has(Player p, CardInfo card) =>
            card != null && p.data.currentCards.Any(c => c != null && c.name == card.name);
        /// <summary>
        /// Returns false for a key that was never registered.
        /// </summary>
        public static bool Has(Player p, Story.SC key) =>
            ByKey.TryGetValue(key, out var info) && Has(p, info);

        /// <summary>How many of one story card a player holds.</summary>
        public static int Count(Player p, Story.SC key)
        {
            // Counts held copies by name, so a player holding two copies of the same card gets 2;
            // an unregistered key gives 0.
            if (!ByKey.TryGetValue(key, out var info)) return 0;
            return p.data.currentCards.Count(c => c != null && c.name == info.name);
        }

        public static void RegisterAll()
        {
            // The extra callback stores the built card in a static field, which `JumpHooks` and
            // `ZeroBuildHooks` use because these two cards have no story key.
            Register<Levitate>(c => Levitate = c);
            Register<ZeroBuild>(c => ZeroBuild = c);
            Register<BeforeTaxes>();
            Register<AfterTaxes>();
            Register<TaxEvasion>();
            Register<TaxRefund>();
            Register<PayTheFine>();
            Register<FleeTheCountry>();
            Register<FleeToAnotherCountry>();
            Register<Extradited>();
            Register<BribeTheAuditor>();
            Register<Prison>();
            Register<ServeYourTime1>();
            Register<ServeYourTime2>();
            Register<ServeYourTime3>();
            Register<Reformed>();
            Register<PrisonBreak>();
            Register<SolitaryConfinement>();
            Register<StareAtTheWall>();
            Register<DigATunnel>();
            Register<Caught>();
            Register<HitThePrisonGym>();
            Register<LiftWeights>();
            Register<PrisonSteroids>();
            Register<YardBoss>();
            Register<MindYourBusiness>();
            Register<GoViral>();
            Register<ReleasedForBeingFamous>();
            Register<StartAPodcast>();
            Register<RunForPresident>();
            Register<CampaignHonestly>();
            Register<RigTheElection>();
            Register<Concede>();
            Register<President>();
            Register<PresidentialDuties>();
            Register<RaiseTaxes>();
        }

        /// <summary>
        /// If a key is registered twice, the later card replaces the earlier one.
        /// </summary>
        public static readonly Dictionary<Story.SC, CardInfo> ByKey = new Dictionary<Story.SC, CardInfo>();
        /// <summary>
        /// Keyed by the built card's name; `KeyOf` strips "(Clone)" from instance names so they
        /// match these entries.
        /// </summary>
        public static readonly Dictionary<string, Story.SC> KeyByName = new Dictionary<string, Story.SC>();
        /// <summary>
        /// Holds every registered card, whether or not it is drawable or has a key.
        /// </summary>
        public static readonly List<CardInfo> All = new List<CardInfo>();

        private static void Register<T>(System.Action<CardInfo> extra = null) where T : MadCard
        {
            CustomCard.BuildCard<T>(card =>
            {
                // Reads the `MadCard` component from the built card to get its key and its enabled
                // flag.
                var c = card.GetComponent<MadCard>();
                All.Add(card);
                if (c.Key != Story.SC.None)
                {
                    ByKey[c.Key] = card;
                    KeyByName[card.name] = c.Key;
                }
                // Hidden cards are kept out of the normal draw pool, yet they stay in the registry
                // and can still be handed out directly.
                if (!c.GetEnabled()) ModdingUtils.Utils.Cards.instance.AddHiddenCard(card);
                extra?.Invoke(card);
                // The log shows the rarity for drawable cards and "story" for all others.
                MemeMadness.Log.LogInfo($"Registered card: {card.cardName.Trim()} ({(c.GetEnabled() ? card.rarity.ToString() : "story")})");
            });
        }
    }
}
