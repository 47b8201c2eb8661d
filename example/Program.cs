// The host's part: plays BepInEx, which creates the plug-in, and the game (players, rounds, the card
// choice, jumps, blocks and deaths), driven by typed commands from standard input, one a line.
using System;
using System.Linq;
using MemeMadness.Story;
using Photon.Pun;
using UnboundLib.GameModes;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// There is one CardChoice for the whole run; Players reads PlayerManager.instance anew on
    /// every use.
    /// </summary>
    private static readonly CardChoice choice = CardChoice.instance;
    private static PlayerManager Players => PlayerManager.instance;

    /// <summary>
    /// Runs before Main, so the plug-in object exists before the first command, with Awake and
    /// Start already called by AddComponent.
    /// </summary>
    static Host() => new GameObject("BepInEx").AddComponent<MemeMadness.MemeMadness>();

    public static void Main()
    {
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine("> " + line);
            Console.WriteLine(Do(line));
        }
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Do(string command)
    {
        var a = command.Split(' ');
        // p is null when the second word is missing, is not a number or matches no player's id;
        // commands that then use p throw, and the catch prints the error.
        var p = a.Length > 1 && int.TryParse(a[1], out var id) ? Players.GetPlayerWithID(id) : null;
        try
        {
            switch (a[0])
            {
                case "player": return "P" + Join(int.Parse(a[1])).playerID;
                case "start":
                    GameModeManager.RunHooks(GameModeHooks.HookGameStart);
                    return "game started";
                case "round":
                    foreach (var q in Players.players) q.GetComponent<HealthHandler>().Revive();
                    GameModeManager.RunHooks(GameModeHooks.HookPickStart);
                    return "pick phase";
                case "offer":
                    // Sets the picker before spawning so that SpawnUniqueCard checks that player's
                    // cards. A slot with no card left stays empty, so fewer than five lines can
                    // come back.
                    choice.pickrID = p.playerID;
                    choice.spawnedCards.Clear();
                    foreach (var slot in choice.children)
                    {
                        var card = choice.SpawnUniqueCard(slot.position, default);
                        if (card != null) choice.spawnedCards.Add(card);
                    }
                    return string.Join("\n", choice.spawnedCards.Select((g, i) => $"{i}: {g.GetComponent<CardInfo>().cardName}"));
                case "take":
                    // A number picks a card by its position in the offer; anything else picks by
                    // card name, read from the third word on. No match, or a bad index, throws
                    // into the catch.
                    var name = string.Join(" ", a.Skip(2));
                    var taken = int.TryParse(name, out var n) ? choice.spawnedCards[n]
                        : choice.spawnedCards.First(g => g.GetComponent<CardInfo>().cardName == name);
                    // Steps the clock 0.05 s at a time while StoryNet.Busy is above zero, so
                    // routines started by the pick run before the reply is built.
                    choice.RPCA_DoEndPick(taken.GetComponent<PhotonView>().ViewID, p.playerID);
                    while (StoryNet.Busy > 0) MonoBehaviour.Advance(0.05f);
                    // ApplyCardStats.Pick multiplies these in from each taken card: a card whose
                    // Gun damage is 1.5 turns damage x1 into x1.5.
                    return $"P{p.playerID}: {string.Join(", ", p.data.currentCards.Select(c => c.cardName))}\n"
                        + $"damage x{p.GetComponent<Gun>().damage}, health x{p.data.stats.health}, movement speed x{p.data.stats.movementSpeed}";
                case "lucky":
                case "unlucky":
                    StoryNet.ForcedRolls.Enqueue(a[0] == "lucky");
                    return "the next roll is " + a[0];
                case "jump":
                case "hold":
                    // Only "jump" is a fresh press, which PlayerJump.Update as shown needs. With
                    // one jump left, velocity (0, 0) becomes (0, 10), since 0.01 × 1 × 1000 = 10,
                    // and jumps left drops to 0.
                    p.data.input.jumpWasPressed = a[0] == "jump";
                    p.data.input.jumpIsPressed = true;
                    p.GetComponent<PlayerJump>().Update();
                    p.data.input.jumpWasPressed = p.data.input.jumpIsPressed = false;
                    return Motion(p);
                case "fall":
                    // One step adds 30 × 0.02 = 0.6 downward, so (0, 10) becomes (0, 9.4).
                    p.GetComponent<Gravity>().FixedUpdate();
                    return Motion(p);
                case "wait":
                    foreach (var q in Players.players)
                    {
                        q.data.sinceJump += float.Parse(a[1]);
                        q.data.sinceWallGrab += float.Parse(a[1]);
                    }
                    return a[1] + " s later";
                case "move":
                    p.transform.position = new Vector3(float.Parse(a[2]), float.Parse(a[3]), 0f);
                    return $"P{p.playerID} at {a[2]} {a[3]}";
                case "wall":
                    // The wall is a 1 by 1 box on layer 0, which LegRaycasters' default mask of 1
                    // takes in.
                    new GameObject("Wall").AddComponent<Collider2D>().transform.position = new Vector3(float.Parse(a[1]), float.Parse(a[2]), 0f);
                    return $"a wall at {a[1]} {a[2]}";
                case "block":
                    var block = p.GetComponent<Block>();
                    int blocks = block.blocks;
                    block.TryBlock();
                    return block.blocks > blocks ? "blocked" : "could not block";
                case "die":
                    p.GetComponent<HealthHandler>().RPCA_Die(default);
                    return p.data.dead ? "died" : "still alive";
            }
            return "unknown command";
        }
        catch (Exception e)
        {
            return "error: " + e.Message;
        }
    }

    private static string Motion(Player p) => $"velocity {p.data.playerVel.velocity}, jumps left {p.data.currentJumps}";

    /// <summary>A player object with the game's components, on the given team.</summary>
    public static Player Join(int team)
    {
        var go = new GameObject("Player");
        var p = go.AddComponent<Player>();
        // Ids run 0, 1, 2 in join order, and they stay unique only while no player leaves the
        // list.
        p.playerID = Players.players.Count;
        p.teamID = team;
        var data = p.data = go.AddComponent<CharacterData>();
        data.playerVel = go.AddComponent<PlayerVelocity>();
        data.stats = go.AddComponent<CharacterStatModifiers>();
        foreach (var part in new[] { typeof(Gun), typeof(GunAmmo), typeof(Block), typeof(HealthHandler), typeof(CollisionChecker), typeof(LegRaycasters) })
            go.AddComponent(part);
        // Gravity and PlayerJump get their fields set by hand here, as nothing on the object fills
        // them.
        var gravity = go.AddComponent<Gravity>();
        gravity.data = data;
        gravity.rig = data.playerVel;
        var jump = go.AddComponent<PlayerJump>();
        jump.data = data;
        jump.stats = data.stats;
        Players.players.Add(p);
        return p;
    }
}
