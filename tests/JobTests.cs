/*
 * Drives the mod end to end through a host: each test resets the players, starts a game with
 * Host.Do, places cards on players and reads back the host's text replies to check card data,
 * movement, blocking, offers and story effects. PlayerManager, CardChoice, MadCards and StoryNet
 * are shared singletons, so state carries over from one test to the next and tests must run one at
 * a time. Game must be called first in every test, because it rebuilds the player list and issues
 * the start command.
 */
using System;
using System.IO;
using System.Linq;
using MemeMadness.Cards;
using MemeMadness.Story;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs, through the plug-in as the example's host starts it and plays the game.</summary>
public class JobTests
{
    /// <summary>A new game whose players, ids 0 up, are on the given teams.</summary>
    private static Player[] Game(params int[] teams)
    {
        // Players from earlier tests stay in the shared PlayerManager, so the list is cleared
        // here; that lets the ids start again at 0.
        PlayerManager.instance.players.Clear();
        var players = teams.Select(Host.Join).ToArray();
        Host.Do("start");
        return players;
    }

    /// <summary>The card choice offers only this card, and the player takes it.</summary>
    private static string Take(Player p, SC key)
    {
        var choice = CardChoice.instance;
        // Clearing the spawned cards makes index 0 the only card on offer, which is the index the
        // take command uses.
        choice.spawnedCards.Clear();
        choice.spawnedCards.Add(choice.Spawn(MadCards.ByKey[key].gameObject, default, default));
        // The spawned copy points back at its registered original, the way a dealt card does.
        choice.spawnedCards[0].GetComponent<CardInfo>().sourceCard = MadCards.ByKey[key];
        return Host.Do($"take {p.playerID} 0");
    }

    /// <summary>
    /// The first three characters of each reply line are dropped, so the tests compare only what
    /// follows against card names.
    /// </summary>
    private static string[] Offer(Player p) => Host.Do("offer " + p.playerID).Split('\n').Select(l => l.Substring(3)).ToArray();
    private static void Give(Player p, CardInfo card) => ModdingUtils.Utils.Cards.instance.AddCardToPlayer(p, card, false);
    private static float Rise(Player p) => p.data.playerVel.velocity.y;

    [Fact]
    public void StartBuildsAndRegistersEveryCard()
    {
        Game(0);
        // Two built cards have no key; Levitate is one of them, since its KeyOf is None.
        Assert.Equal(36, MadCards.All.Count);
        Assert.Equal(34, MadCards.ByKey.Count);
        // Every key must round-trip, meaning KeyOf on the card stored under a key returns that
        // same key.
        Assert.Equal(MadCards.ByKey.Keys, MadCards.ByKey.Values.Select(MadCards.KeyOf));
        // Only these three of the built cards are placed in the shared draw pool.
        Assert.Equal(new[] { "Levitate", "Zero Build", "Before Taxes" }, MadCards.All.Where(CardChoice.instance.cards.Contains).Select(c => c.cardName));
    }

    [Fact]
    public void CardFacesComeFromTheirCards()
    {
        var p = Game(0)[0];
        var levitate = MadCards.Levitate;
        // Amount and stat are joined with a space and trimmed, so a stat with an empty amount
        // shows as just its name.
        Assert.Equal(new[] { "Fall up", "Jump down", "+inf Jumps" }, levitate.cardStats.Select(s => (s.amount + " " + s.stat).Trim()));
        Assert.Equal((CardInfo.Rarity)3, levitate.rarity);
        Assert.Equal(CardThemeColor.CardThemeColorType.ColdBlue, levitate.colorTheme);
        Assert.Equal("MEME", levitate.GetComponent<MadCard>().GetModName());
        Assert.Equal(1, levitate.cardArt.GetComponent<SpriteRenderer>().sprite.texture.width);
        var taxes = MadCards.ByKey[SC.BeforeTaxes];
        Assert.Equal(("+50%", "Damage", true, CardInfo.Rarity.Rare), (taxes.cardStats[0].amount, taxes.cardStats[0].stat, taxes.cardStats[0].positive, taxes.rarity));
        var nothing = MadCards.ByKey[SC.Caught].cardStats.Single();
        Assert.Equal(("", "Nothing", true), (nothing.amount, nothing.stat, nothing.positive));
        Give(p, taxes);
        Give(p, MadCards.ByKey[SC.PrisonSteroids]);
        // The take reply's second line lists the player's multipliers after the two given cards
        // apply, for example damage x1.5.
        Assert.Equal("damage x1.5, health x1.5, movement speed x1", Take(p, SC.ServeYourTime1).Split('\n')[1]);

        var log = new StringWriter();
        var console = Console.Out;
        // Output is redirected so the warning that Rarity prints for an unknown name can be read
        // back, while the name still falls back to Common.
        Console.SetOut(log);
        Assert.Equal(CardInfo.Rarity.Common, MemeStats.Rarity("Mythic"));
        Console.SetOut(console);
        Assert.Contains("Unknown rarity 'Mythic'", log.ToString());
    }

    [Fact]
    public void LevitateJumpsDownAndFallsUp()
    {
        var players = Game(0, 1);
        var p = players[0];
        Give(p, MadCards.Levitate);
        Host.Do("move 0 100 0");
        // An upward velocity of 5 is set, so the jump below shows that Levitate drives the player
        // downward.
        p.data.playerVel.velocity = new Vector2(0f, 5f);
        Assert.Equal("velocity (0, -10.8), jumps left 99", Host.Do("jump 0"));
        Assert.Equal("velocity (0, -11.6), jumps left 99", Host.Do("hold 0"));
        // Holding for another 0.3 s adds nothing more, so the extra push from holding the jump has
        // run out.
        Host.Do("wait 0.3");
        Assert.Equal("velocity (0, -11.6), jumps left 99", Host.Do("hold 0"));
        // A fresh wall grab with a rightward wall normal turns the jump into a wall jump, with x 4
        // and a larger downward speed.
        p.data.sinceWallGrab = 0f;
        p.data.wallNormal = Vector2.right;
        Assert.Equal("velocity (4, -20.4), jumps left 99", Host.Do("jump 0"));

        // Gravity pulls up, harder the longer since a ceiling or a wall; touching either restarts it.
        float Fall() { float before = Rise(p); Host.Do("fall 0"); return Rise(p) - before; }
        // A long time since the last wall grab keeps wall contact from resetting the fall.
        p.data.sinceWallGrab = 5f;
        float first = Fall();
        Assert.True(first > 0f && Fall() > first);
        Host.Do("wall 100 1");
        Assert.Equal(0f, Fall());
        Host.Do("move 0 200 0");
        // Moving clear of the wall restarts the fall, so the first step matches first again.
        Assert.Equal(first, Fall(), 6);
        Assert.True(Fall() > first);
        // A collision with a downward normal acts as a ceiling hit and also restarts the fall.
        p.GetComponent<CollisionChecker>().collisionAction(new Collision2D { contacts = new[] { new ContactPoint2D { normal = Vector2.down } } });
        Assert.Equal(first, Fall(), 6);
        p.data.sinceWallGrab = 0f;
        Assert.Equal(0f, Fall());

        // Player 1 has no Levitate, so it jumps up at 10 and ordinary gravity takes 0.6 off one
        // fall step.
        Assert.Equal("velocity (0, 10), jumps left 0", Host.Do("jump 1"));
        Assert.Equal("velocity (0, 9.4), jumps left 0", Host.Do("fall 1"));
        Assert.DoesNotContain("Levitate", Offer(p));
    }

    [Fact]
    public void ZeroBuildStopsOnlyNearLivingOpponentsBlocks()
    {
        // Players 0 and 2 share team 0, so only player 1's card can stop player 0 from blocking.
        var p = Game(0, 1, 0);
        Give(p[0], MadCards.ZeroBuild);
        Give(p[2], MadCards.ZeroBuild);
        Assert.Equal("blocked", Host.Do("block 0"));
        Give(p[1], MadCards.ZeroBuild);
        // The first position is out of reach and the second is in reach, which shows the block is
        // stopped only near the opponent.
        Host.Do("move 1 9 0");
        Assert.Equal("blocked", Host.Do("block 0"));
        Host.Do("move 1 0 8");
        Assert.Equal("could not block", Host.Do("block 0"));
        p[1].data.dead = true;
        Assert.Equal("blocked", Host.Do("block 0"));
    }

    [Fact]
    public void PrisonStopsJumping()
    {
        var p = Game(0)[0];
        Give(p, MadCards.ByKey[SC.Prison]);
        // The jump fails, yet it moves sinceWallGrab from 0.05 to 0.11.
        p.data.sinceWallGrab = 0.05f;
        Assert.Equal("velocity (0, 0), jumps left 0", Host.Do("jump 0"));
        Assert.Equal(0.11f, p.data.sinceWallGrab);
        // Levitate restores the jump count, but the player still doesn't move.
        Give(p, MadCards.Levitate);
        Assert.Equal("velocity (0, 0), jumps left 99", Host.Do("jump 0"));
    }

    [Fact]
    public void BeforeTaxesIsDrawnOnlyWhileNobodyHoldsItAndTakesOneSlotOfATaxedOffer()
    {
        var p = Game(0, 1);
        // Thirty offers are drawn so that a random draw of Before Taxes is near certain while
        // nobody holds it.
        Assert.Contains("Before Taxes", Enumerable.Range(0, 30).SelectMany(i => Offer(p[0])));
        Take(p[1], SC.BeforeTaxes);
        Assert.DoesNotContain("Before Taxes", Enumerable.Range(0, 10).SelectMany(i => Offer(p[0])));
        Take(p[1], SC.RaiseTaxes);
        // Raise Taxes, held by player 1, takes effect at the next round, where every offer to the
        // other player has exactly one Before Taxes slot.
        Host.Do("round");
        Assert.All(Enumerable.Range(0, 10), i => Assert.Single(Offer(p[0]), "Before Taxes"));
        Assert.DoesNotContain("Before Taxes", Offer(p[1]));
        Take(p[0], SC.TaxEvasion);
        Assert.DoesNotContain("Before Taxes", Offer(p[0]));
    }

    [Fact]
    public void ScheduledStoryCardsReplaceTheFirstSpawnedOnesAtThePickPhaseUntilTheGameStarts()
    {
        var p = Game(0, 1)[0];
        Take(p, SC.BeforeTaxes);
        Assert.DoesNotContain("After Taxes", Offer(p));
        Host.Do("round");
        var offer = Offer(p);
        // After the round the scheduled cards fill the first slots, and the remaining three draws
        // contain no tax card.
        Assert.Equal(new[] { "After Taxes", "Tax Evasion" }, offer.Take(2));
        Assert.DoesNotContain(offer.Skip(2), c => c.Contains("Tax"));
        Assert.Equal(5, offer.Length);
        Take(p, SC.BeforeTaxes);
        // Starting a new game drops the pending schedule, so the card taken before it schedules
        // nothing.
        Host.Do("start");
        Host.Do("round");
        Assert.DoesNotContain("After Taxes", Offer(p));
    }

    [Fact]
    public void PicksAndRollsChangeCardsAfterThePickedCardLands()
    {
        var p = Game(0, 1);
        Take(p[0], SC.Prison);
        // The reply's first line lists the player's cards after the story effects apply, so
        // serving the third sentence leaves only Reformed.
        Assert.StartsWith("P0: Reformed\n", Take(p[0], SC.ServeYourTime3));
        Host.Do("lucky");
        Host.Do("unlucky");
        Take(p[0], SC.TaxEvasion);
        Assert.StartsWith("P0: Reformed, Tax Evasion, Tax Refund, Bribe The Auditor, Prison\n", Take(p[0], SC.BribeTheAuditor));

        // The roll of a player who has left is dropped.
        StoryNet.ForcedRolls.Enqueue(true);
        StoryNet.OnPicked(p[1], SC.TaxEvasion);
        PlayerManager.instance.players.Remove(p[1]);
        while (StoryNet.Busy > 0) MonoBehaviour.Advance(0.05f);
        Assert.Single(StoryNet.ForcedRolls);
        Host.Do("start");
        // Starting a game empties any leftover forced rolls.
        Assert.Empty(StoryNet.ForcedRolls);
    }

    [Fact]
    public void UndiesSpareADeathUntilSpentAndComeBackAtARevive()
    {
        var p = Game(0)[0];
        Host.Do("lucky");
        Take(p, SC.CampaignHonestly);
        // The first death is absorbed and the second is not, and a new round brings the protection
        // back.
        Assert.Equal("still alive", Host.Do("die 0"));
        Assert.Equal("died", Host.Do("die 0"));
        Host.Do("round");
        Assert.Equal("still alive", Host.Do("die 0"));
    }

    [Fact]
    public void CardLookupsFindCopiesClonesAndCounts()
    {
        var p = Game(0)[0];
        var card = MadCards.ByKey[SC.Concede];
        var copy = CardChoice.instance.Spawn(card.gameObject, default, default).GetComponent<CardInfo>();
        // KeyOf finds the key of a spawned copy both without and with sourceCard set.
        Assert.Equal(SC.Concede, MadCards.KeyOf(copy));
        copy.sourceCard = card;
        Assert.Equal(SC.Concede, MadCards.KeyOf(copy));
        Assert.Equal(SC.None, MadCards.KeyOf(MadCards.Levitate));
        Give(p, card);
        Give(p, card);
        Assert.True(MadCards.Has(p, card) && MadCards.Has(p, SC.Concede) && !MadCards.Has(p, SC.President));
        // Count counts duplicates, so two copies of one card give 2.
        Assert.Equal(2, MadCards.Count(p, SC.Concede));
    }
}
