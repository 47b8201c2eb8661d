/*
 * Keeps each player's story, keyed by player id: the cards held, the offer scheduled for the next
 * pick phase and the offer in force now. OnPickPhaseStart turns the scheduled offer into the
 * current one, falling back to a prison offer, and Layout and OffersBeforeTaxes then read it.
 * OnPicked and OnRolled update the held cards and schedule new offers, returning Effect lists for
 * the caller to carry out. A pick whose name is also a Roll adds a Roll effect, and its outcome
 * must come back through OnRolled, since nothing here draws random numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MemeMadness.Story
{
    /// <summary>The story cards, in the order MadCards.RegisterAll builds them.</summary>
    public enum SC
    {
        /// <summary>
        /// None is 0 and stands for no story card; OnPicked returns no effects for it.
        /// </summary>
        None, BeforeTaxes, AfterTaxes, TaxEvasion, TaxRefund, PayTheFine, FleeTheCountry, FleeToAnotherCountry,
        Extradited, BribeTheAuditor, Prison, ServeYourTime1, ServeYourTime2, ServeYourTime3, Reformed, PrisonBreak,
        SolitaryConfinement, StareAtTheWall, DigATunnel, Caught, HitThePrisonGym, LiftWeights, PrisonSteroids, YardBoss,
        MindYourBusiness, GoViral, ReleasedForBeingFamous, StartAPodcast, RunForPresident, CampaignHonestly,
        RigTheElection, Concede, President, PresidentialDuties, RaiseTaxes,
    }

    /// <summary>Each is rolled when the story card of the same name is picked.</summary>
    public enum Roll { TaxEvasion, FleeTheCountry, BribeTheAuditor, PrisonBreak, DigATunnel, PrisonSteroids, GoViral, CampaignHonestly, RigTheElection }

    public class Effect
    {
        public enum Kind { Roll, Remove, Add }
        public Kind What;
        public int Player;
        public SC Card;
        public Roll RollKind;
    }

    /// <summary>
    /// Decides the story from picks and rolls alone, so every client that sees the same ones keeps the same
    /// state; the effects it returns are for the host to carry out.
    /// </summary>
    public class StoryEngine
    {
        public static readonly Dictionary<Roll, float> Chance = new Dictionary<Roll, float>
        {
            [Roll.TaxEvasion] = 0.5f, [Roll.FleeTheCountry] = 0.5f, [Roll.BribeTheAuditor] = 0.5f, [Roll.PrisonBreak] = 0.3f,
            [Roll.DigATunnel] = 0.5f, [Roll.PrisonSteroids] = 0.5f, [Roll.GoViral] = 0.3f, [Roll.CampaignHonestly] = 0.5f,
            [Roll.RigTheElection] = 0.7f,
        };

        /// <summary>The offer that picking or gaining a card schedules for its holder's next pick phase.</summary>
        private static readonly Dictionary<SC, SC[]> Offers = new Dictionary<SC, SC[]>
        {
            [SC.BeforeTaxes] = new[] { SC.AfterTaxes, SC.TaxEvasion },
            [SC.HitThePrisonGym] = new[] { SC.LiftWeights, SC.PrisonSteroids },
            [SC.LiftWeights] = new[] { SC.YardBoss, SC.MindYourBusiness },
            [SC.PrisonSteroids] = new[] { SC.YardBoss, SC.MindYourBusiness },
            [SC.ReleasedForBeingFamous] = new[] { SC.StartAPodcast, SC.RunForPresident },
            [SC.RunForPresident] = new[] { SC.CampaignHonestly, SC.RigTheElection },
            [SC.President] = new[] { SC.PresidentialDuties, SC.RaiseTaxes },
        };
        private static readonly SC[] Audit = { SC.PayTheFine, SC.FleeTheCountry, SC.BribeTheAuditor };
        private static readonly SC[] Solitary = { SC.StareAtTheWall, SC.DigATunnel };
        private static readonly SC[] Sentence = { SC.ServeYourTime1, SC.ServeYourTime2, SC.ServeYourTime3 };

        private class PlayerStory
        {
            public int Id;
            public readonly List<SC> Held = new List<SC>();
            public SC[] Next, Now;
            /// <summary>
            /// Next is scheduled for the next pick phase, and Now is in force this phase, null when
            /// there is no story offer. TaxNext and TaxNow do the same for the BeforeTaxes offer.
            /// </summary>
            public bool TaxNext, TaxNow;
        }

        private readonly Dictionary<int, PlayerStory> players = new Dictionary<int, PlayerStory>();
        public Action<string> Log = s => { };

        /// <summary>"TaxEvasion" reads "Tax Evasion", "ServeYourTime1" "Serve Your Time 1".</summary>
        public static string TitleOf(Enum key) => Regex.Replace(key.ToString(), @"\B[A-Z0-9]", " $0");

        /// <summary>
        /// Creates an empty story on first use, so any id has one, even an id never passed to
        /// EnsurePlayers.
        /// </summary>
        private PlayerStory Get(int id) => players.TryGetValue(id, out var p) ? p : players[id] = new PlayerStory { Id = id };

        public void ResetGame() => players.Clear();

        public void EnsurePlayers(IEnumerable<int> ids)
        {
            foreach (var id in ids) Get(id);
        }

        public void OnPickPhaseStart()
        {
            foreach (var p in players.Values)
            {
                // A scheduled offer wins over the prison one: a prisoner who picked
                // HitThePrisonGym sees LiftWeights and PrisonSteroids. The tax flag lasts one
                // phase only.
                p.Now = p.Next ?? Cell(p);
                p.Next = null;
                p.TaxNow = p.TaxNext;
                p.TaxNext = false;
            }
        }

        /// <summary>
        /// Without Prison there is no offer. Holding Prison and ServeYourTime1 gives
        /// ServeYourTime2, PrisonBreak, HitThePrisonGym and GoViral; if all three sentences are
        /// held, the first slot falls to SC.None.
        /// </summary>
        private static SC[] Cell(PlayerStory p) =>
            !p.Held.Contains(SC.Prison) ? null
            : p.Held.Contains(SC.SolitaryConfinement) ? Solitary
            : new[] { Sentence.FirstOrDefault(s => !p.Held.Contains(s)), SC.PrisonBreak, SC.HitThePrisonGym, SC.GoViral };

        public SC[] Layout(int player, int n) => Get(player).Now?.Take(n).ToArray();
        public bool OffersBeforeTaxes(int player) => Get(player).TaxNow;
        public bool CanDrawNormally(SC key) => key == SC.BeforeTaxes && !players.Values.Any(p => p.Held.Contains(key));

        public List<Effect> OnPicked(int player, SC key)
        {
            var p = Get(player);
            var fx = new List<Effect>();
            // Any pick, even None, ends this player's current offer and tax offer.
            p.Now = null;
            p.TaxNow = false;
            if (key == SC.None) return fx;
            Log($"P{player} picked {TitleOf(key)}");
            p.Held.Add(key);
            Schedule(p, key);
            // TaxEvasion, for one, matches Roll.TaxEvasion; Prison matches no roll and adds none.
            if (Enum.TryParse(key.ToString(), out Roll roll)) fx.Add(new Effect { What = Effect.Kind.Roll, Player = player, RollKind = roll });
            switch (key)
            {
                case SC.AfterTaxes: Lose(p, fx, SC.BeforeTaxes); break;
                case SC.PayTheFine: Lose(p, fx, SC.BeforeTaxes, SC.TaxEvasion); break;
                case SC.ServeYourTime3: Release(p, fx); Gain(p, fx, SC.Reformed); break;
                case SC.StareAtTheWall: Lose(p, fx, SC.SolitaryConfinement); break;
                case SC.RaiseTaxes:
                    // Only players known at this moment are taxed, and only in their next pick
                    // phase, when OnPickPhaseStart moves TaxNext into TaxNow.
                    foreach (var other in players.Values.Where(o => o != p)) other.TaxNext = true;
                    break;
            }
            return fx;
        }

        public List<Effect> OnRolled(int player, Roll roll, bool good)
        {
            var p = Get(player);
            var fx = new List<Effect>();
            Log($"P{player} rolled {TitleOf(roll)}: {(good ? "lucky" : "unlucky")}");
            switch (roll)
            {
                // Audit is set directly rather than through Offers, and it replaces whatever Next
                // held.
                case Roll.TaxEvasion: if (good) Gain(p, fx, SC.TaxRefund); else p.Next = Audit; break;
                case Roll.FleeTheCountry: if (good) Gain(p, fx, SC.FleeToAnotherCountry); else Gain(p, fx, SC.Extradited, SC.Prison); break;
                case Roll.BribeTheAuditor: if (!good) Gain(p, fx, SC.Prison); break;
                case Roll.PrisonBreak: if (good) Release(p, fx); else Gain(p, fx, SC.SolitaryConfinement); break;
                case Roll.DigATunnel: if (good) Release(p, fx); else Gain(p, fx, SC.Caught); break;
                case Roll.PrisonSteroids:
                    if (good) break;
                    // Picking PrisonSteroids scheduled the YardBoss offer, and clearing it here
                    // lets the next phase fall back to Cell. For a prisoner, Cell now yields the
                    // solitary offer, since SolitaryConfinement schedules nothing.
                    p.Next = null;
                    Gain(p, fx, SC.SolitaryConfinement);
                    break;
                case Roll.GoViral:
                    if (!good) break;
                    Release(p, fx);
                    Gain(p, fx, SC.ReleasedForBeingFamous);
                    break;
                case Roll.CampaignHonestly: Gain(p, fx, good ? SC.President : SC.Concede); break;
                case Roll.RigTheElection: Gain(p, fx, good ? SC.President : SC.Prison); break;
            }
            return fx;
        }

        private static void Schedule(PlayerStory p, SC key)
        {
            // Keys without an entry leave Next as it was; a later entry replaces an earlier one.
            if (Offers.TryGetValue(key, out var offer)) p.Next = offer;
        }

        private static void Release(PlayerStory p, List<Effect> fx) =>
            Lose(p, fx, SC.Prison, SC.ServeYourTime1, SC.ServeYourTime2, SC.ServeYourTime3, SC.SolitaryConfinement);

        private static void Lose(PlayerStory p, List<Effect> fx, params SC[] keys)
        {
            // Removes one copy of each key and emits Remove only for keys actually held:
            // PayTheFine without BeforeTaxes emits only the TaxEvasion removal.
            foreach (var key in keys.Where(p.Held.Remove))
                fx.Add(new Effect { What = Effect.Kind.Remove, Player = p.Id, Card = key });
        }

        private static void Gain(PlayerStory p, List<Effect> fx, params SC[] keys)
        {
            foreach (var key in keys)
            {
                // Adds a key even if it is already held, so Held can contain duplicates, and each
                // added key emits its own Add.
                p.Held.Add(key);
                Schedule(p, key);
                fx.Add(new Effect { What = Effect.Kind.Add, Player = p.Id, Card = key });
            }
        }
    }
}
