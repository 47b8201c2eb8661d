/*
 * Defines one card class per SC member, each a StoryCard whose key, title and art file all come
 * from the class name, so a class and its SC member must keep the same name. Most cards are empty
 * steps of the story that print Nothing and change no stat; the others override Lines and Stats
 * together, with Stats writing the multiplier that the line shows, and YardBoss and President also
 * set Undies. Which card is offered, gained or lost is decided by StoryEngine, not here.
 */
using MemeMadness.Story;

namespace MemeMadness.Cards
{
    /// <summary>
    /// A story card: its key is the SC of its class's name, its title that name in words, and its art
    /// the name in lower case; it prints "Nothing" unless it says otherwise.
    /// </summary>
    public abstract class StoryCard : MadCard
    {
        /// <summary>
        /// Enum.Parse throws for a class name that is not an SC member: ServeYourTime1 maps to
        /// SC.ServeYourTime1, but a renamed class would fail here.
        /// </summary>
        public override SC Key => (SC)System.Enum.Parse(typeof(SC), GetType().Name);
        protected override string Title => StoryEngine.TitleOf(Key);
        /// <summary>
        /// ServeYourTime1, for example, gives "serveyourtime1.png".
        /// </summary>
        protected override string Art => GetType().Name.ToLower() + ".png";
        protected override (string, string, bool)[] Lines => Nothing;
    }

    public class BeforeTaxes : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+50%", "Damage", true) };
        /// <summary>
        /// Only BeforeTaxes is drawable, which matches StoryEngine.CanDrawNormally: that passes
        /// this key alone, and only while no player holds it.
        /// </summary>
        protected override bool Drawable => true;
        protected override CardInfo.Rarity CardRarity => Rarity("Rare");
        /// <summary>
        /// 1.5 is the +50% of the line above; AfterTaxes and TaxRefund write 1.25 for their +25%.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => gun.damage = 1.5f;
    }

    public class AfterTaxes : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+25%", "Damage", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => gun.damage = 1.25f;
    }

    public class TaxEvasion : StoryCard { }

    public class TaxRefund : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+25%", "Damage", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => gun.damage = 1.25f;
    }

    public class PayTheFine : StoryCard { }
    public class FleeTheCountry : StoryCard { }

    public class FleeToAnotherCountry : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+25%", "Movement Speed", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => stats.movementSpeed = 1.25f;
    }

    public class Extradited : StoryCard { }
    public class BribeTheAuditor : StoryCard { }

    /// <summary>JumpHooks stops a prisoner's jumps.</summary>
    public class Prison : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("No jumping", false) };
    }

    /// <summary>
    /// StoryEngine offers a prisoner the first of these three that the prisoner does not hold;
    /// picking ServeYourTime3 ends the sentence and gains Reformed.
    /// </summary>
    public class ServeYourTime1 : StoryCard { }
    public class ServeYourTime2 : StoryCard { }
    public class ServeYourTime3 : StoryCard { }

    public class Reformed : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+25%", "Health", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => stats.health = 1.25f;
    }

    public class PrisonBreak : StoryCard { }
    public class SolitaryConfinement : StoryCard { }
    public class StareAtTheWall : StoryCard { }
    public class DigATunnel : StoryCard { }
    public class Caught : StoryCard { }
    public class HitThePrisonGym : StoryCard { }

    public class LiftWeights : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+25%", "Health", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => stats.health = 1.25f;
    }

    public class PrisonSteroids : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+50%", "Health", true) };
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) => stats.health = 1.5f;
    }

    public class YardBoss : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+1", "Life", true) };
        /// <summary>
        /// President sets the same value, and each pairs it with a +1 Life line.
        /// </summary>
        public override int Undies => 1;
    }

    public class MindYourBusiness : StoryCard { }
    public class GoViral : StoryCard { }
    public class ReleasedForBeingFamous : StoryCard { }
    public class StartAPodcast : StoryCard { }
    public class RunForPresident : StoryCard { }
    public class CampaignHonestly : StoryCard { }
    public class RigTheElection : StoryCard { }
    public class Concede : StoryCard { }

    public class President : StoryCard
    {
        protected override (string, string, bool)[] Lines => new[] { Line("+1", "Life", true) };
        public override int Undies => 1;
    }

    public class PresidentialDuties : StoryCard { }

    public class RaiseTaxes : StoryCard
    {
        /// <summary>
        /// When this is picked, StoryEngine gives every other player a BeforeTaxes offer in the
        /// next pick phase.
        /// </summary>
        protected override (string, string, bool)[] Lines => new[] { Line("Everyone else is taxed") };
    }
}
