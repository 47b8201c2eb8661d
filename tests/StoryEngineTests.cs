/*
 * Checks the story rules directly on a StoryEngine that no host or game drives: picks and roll
 * results go in, and the Effect lists and offer layouts that come out are compared. An offer only
 * takes shape after OnPickPhaseStart, and Layout returns null when nothing is scheduled for the
 * player.
 */
using System.Collections.Generic;
using System.Linq;
using MemeMadness.Story;
using Xunit;

/// <summary>The story's rules, on an engine of their own.</summary>
public class StoryEngineTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with an empty story.
    /// </summary>
    private readonly StoryEngine story = new StoryEngine();

    /// <summary>
    /// Roll effects print their roll kind, and all other effects print their kind and card, so a
    /// list reads like "Remove Prison, Add Reformed".
    /// </summary>
    private static string Said(List<Effect> fx) =>
        string.Join(", ", fx.Select(f => f.What == Effect.Kind.Roll ? "Roll " + f.RollKind : f.What + " " + f.Card));

    private SC[] NextOffer()
    {
        // Scheduled offers are laid out only after a pick phase starts, so each call moves the
        // story on by one phase.
        story.OnPickPhaseStart();
        return story.Layout(0, 5);
    }

    [Fact]
    public void TheCellOffersTheNextSentenceUntilSolitaryAndServingThreeTimesReleases()
    {
        story.OnPicked(0, SC.Prison);
        Assert.Equal(new[] { SC.ServeYourTime1, SC.PrisonBreak, SC.HitThePrisonGym, SC.GoViral }, NextOffer());
        // A layout with one slot keeps only the first scheduled card.
        Assert.Equal(new[] { SC.ServeYourTime1 }, story.Layout(0, 1));
        story.OnPicked(0, SC.ServeYourTime1);
        // Picking uses up this phase's scheduled offer, so no further layout follows until the
        // next phase.
        Assert.Null(story.Layout(0, 5));
        Assert.Equal(SC.ServeYourTime2, NextOffer()[0]);
        Assert.Equal("Roll PrisonBreak", Said(story.OnPicked(0, SC.PrisonBreak)));
        Assert.Equal("Add SolitaryConfinement", Said(story.OnRolled(0, Roll.PrisonBreak, false)));
        Assert.Equal(new[] { SC.StareAtTheWall, SC.DigATunnel }, NextOffer());
        Assert.Equal("Remove SolitaryConfinement", Said(story.OnPicked(0, SC.StareAtTheWall)));
        story.OnPicked(0, SC.ServeYourTime2);
        // Serving the third sentence clears the prison cards and grants Reformed in one effect
        // list.
        Assert.Equal("Remove Prison, Remove ServeYourTime1, Remove ServeYourTime2, Remove ServeYourTime3, Add Reformed",
            Said(story.OnPicked(0, SC.ServeYourTime3)));
        Assert.Null(NextOffer());
    }

    [Fact]
    public void LossesTakeOnlyHeldCardsAndRollsScheduleTheirOffers()
    {
        // Picking a card with no story rule yields an empty list.
        Assert.Empty(story.OnPicked(0, SC.AfterTaxes));
        story.OnPicked(0, SC.BeforeTaxes);
        // Pay The Fine removes Before Taxes only because the player holds it.
        Assert.Equal("Remove BeforeTaxes", Said(story.OnPicked(0, SC.PayTheFine)));
        Assert.Equal("Add ReleasedForBeingFamous", Said(story.OnRolled(0, Roll.GoViral, true)));
        story.OnRolled(0, Roll.TaxEvasion, false);
        Assert.Equal(new[] { SC.PayTheFine, SC.FleeTheCountry, SC.BribeTheAuditor }, NextOffer());
        story.OnPicked(0, SC.PrisonSteroids);
        Assert.Equal("Add SolitaryConfinement", Said(story.OnRolled(0, Roll.PrisonSteroids, false)));
        Assert.Equal("Remove SolitaryConfinement", Said(story.OnRolled(0, Roll.DigATunnel, true)));
        Assert.Null(NextOffer());
        story.OnRolled(0, Roll.RigTheElection, true);
        Assert.Equal(new[] { SC.PresidentialDuties, SC.RaiseTaxes }, NextOffer());
    }

    [Fact]
    public void RaiseTaxesTaxesEveryOtherPlayerAtTheirNextPickPhaseOnly()
    {
        story.EnsurePlayers(new[] { 0, 1, 2 });
        story.OnPicked(0, SC.RaiseTaxes);
        // The tax is not active yet after the pick; it begins at the next pick phase, lands on
        // everyone except the taxer, and is gone one phase later.
        Assert.False(story.OffersBeforeTaxes(1));
        story.OnPickPhaseStart();
        Assert.Equal(new[] { false, true, true }, new[] { 0, 1, 2 }.Select(story.OffersBeforeTaxes));
        story.OnPickPhaseStart();
        Assert.False(story.OffersBeforeTaxes(2));
    }
}
