/*
 * Connects game events to the shared `StoryEngine` and turns its results into card changes. A
 * prefix on the end of a pick looks up who picked and the picked card's story key, then passes
 * them to `OnPicked`. Only the host queues the returned effects, which a single coroutine carries
 * out one by one. For a roll, the host decides the outcome and sends it to all players by RPC;
 * each receiver feeds it to its engine, and the host queues whatever follows. A postfix on card
 * spawning swaps offered cards for story cards according to the engine's layout. `Init` must run
 * to attach these hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;

namespace MemeMadness.Story
{
    public static class StoryNet
    {
        /// <summary>
        /// The engine is fed on every client through `OnPicked` and the roll RPC, but only the host
        /// acts on the effects it returns.
        /// </summary>
        public static readonly StoryEngine Engine = new StoryEngine();
        private static readonly Queue<Effect> queue = new Queue<Effect>();
        private static bool running;
        private static float pendingDelay;

        /// <summary>
        /// Pending effects plus one while the coroutine is running.
        /// </summary>
        public static int Busy => queue.Count + (running ? 1 : 0);
        /// <summary>
        /// Queued outcomes replace random rolls in order until the queue is empty; `ResetAll`
        /// clears them.
        /// </summary>
        public static readonly Queue<bool> ForcedRolls = new Queue<bool>();

        /// <summary>
        /// Offline play, having no room, and being master client all count as host.
        /// </summary>
        public static bool IsHost => PhotonNetwork.OfflineMode
            || PhotonNetwork.CurrentRoom == null || PhotonNetwork.IsMasterClient;

        public static void Init()
        {
            Engine.Log = s => MemeMadness.Log.LogInfo("[Story] " + s);
            GameModeManager.AddHook(GameModeHooks.HookGameStart, OnGameStart);
            GameModeManager.AddHook(GameModeHooks.HookPickStart, OnPickStart);
            // Only BEFORE TAXES is filtered here: it is rejected unless the engine allows a normal
            // draw, and every other card passes.
            ModdingUtils.Utils.Cards.instance.AddCardValidationFunction((player, card) =>
                Cards.MadCards.KeyOf(card) != SC.BeforeTaxes || Engine.CanDrawNormally(SC.BeforeTaxes));
        }

        private static IEnumerator OnGameStart(IGameModeHandler gm)
        {
            ResetAll();
            yield break;
        }

        private static IEnumerator OnPickStart(IGameModeHandler gm)
        {
            Engine.OnPickPhaseStart();
            yield break;
        }

        /// <summary>
        /// Resets the engine, drops queued effects and forced rolls, then registers the current
        /// players again.
        /// </summary>
        public static void ResetAll()
        {
            Engine.ResetGame();
            queue.Clear();
            ForcedRolls.Clear();
            Engine.EnsurePlayers(AllPlayerIds());
        }

        /// <summary>
        /// Empty when there is no player manager or player list.
        /// </summary>
        public static IEnumerable<int> AllPlayerIds() =>
            PlayerManager.instance?.players?.Select(p => p.playerID) ?? Enumerable.Empty<int>();

        public static void OnPicked(Player player, SC key)
        {
            if (player == null) return;
            // Registering players first lets the engine know about someone who was not present at
            // the last reset.
            Engine.EnsurePlayers(AllPlayerIds());
            var fx = Engine.OnPicked(player.playerID, key);
            // Waits 0.6 s before the first effect of a pick.
            if (IsHost) Enqueue(fx, 0.6f);
        }

        [UnboundRPC]
        public static void RPCA_StoryRolled(int playerId, int roll, bool good)
        {
            // Each client that receives this updates its own engine, so all engines see the same
            // outcome.
            var fx = Engine.OnRolled(playerId, (Roll)roll, good);
            if (IsHost) Enqueue(fx, 0f);
        }

        private static void Enqueue(List<Effect> fx, float delay)
        {
            if (fx.Count == 0) return;
            // The larger delay wins, so a shorter request never shortens a pending wait; the delay
            // is used once, before the next effect.
            pendingDelay = Mathf.Max(pendingDelay, delay);
            foreach (var f in fx) queue.Enqueue(f);
            // At most one runner coroutine drains the queue at a time.
            if (!running) MemeMadness.Instance.StartCoroutine(Run());
        }

        private static IEnumerator Run()
        {
            running = true;
            while (queue.Count > 0)
            {
                if (pendingDelay > 0f)
                {
                    float d = pendingDelay;
                    pendingDelay = 0f;
                    // Uses real time, so the wait is unaffected by game speed.
                    yield return new WaitForSecondsRealtime(d);
                }
                var fx = queue.Dequeue();
                var player = PlayerManager.instance.GetPlayerWithID(fx.Player);
                // Effects for players who no longer exist are dropped.
                if (player == null) continue;

                switch (fx.What)
                {
                    case Effect.Kind.Roll:
                    {
                        // Without a forced outcome, a roll is lucky when a uniform random value
                        // falls below the chance for that kind; a chance of 0.25 is lucky about a
                        // quarter of the time.
                        bool luck = ForcedRolls.Count > 0
                            ? ForcedRolls.Dequeue()
                            : UnityEngine.Random.value < StoryEngine.Chance[fx.RollKind];
                        MemeMadness.Log.LogInfo($"[Story] host rolled {fx.RollKind} for P{fx.Player}: {(luck ? "lucky" : "unlucky")}");
                        NetworkingManager.RPC(typeof(StoryNet), nameof(RPCA_StoryRolled),
                            fx.Player, (int)fx.RollKind, luck);
                        break;
                    }
                    case Effect.Kind.Remove:
                    {
                        // Consecutive losses of one player are removed together.
                        var keys = new List<SC> { fx.Card };
                        // Example: with Remove A (P1), Remove B (P1) and Add C (P1) queued, A and
                        // B are removed in one call, and the Add stays queued.
                        while (queue.Count > 0 && queue.Peek().What == Effect.Kind.Remove
                            && queue.Peek().Player == fx.Player)
                            keys.Add(queue.Dequeue().Card);
                        // Only cards the player still holds are removed; `ByKey[k]` cannot fail
                        // here, because `Has` returns false for unregistered keys.
                        var infos = keys.Where(k => Cards.MadCards.Has(player, k))
                            .Select(k => Cards.MadCards.ByKey[k]).ToArray();
                        // If nothing is left to remove, the loop moves on without the pause.
                        if (infos.Length == 0) continue;
                        MemeMadness.Log.LogInfo($"[Story] P{fx.Player} loses {string.Join(", ", infos.Select(c => c.cardName.Trim()))}");
                        ModdingUtils.Utils.Cards.instance.RemoveCardsFromPlayer(player, infos);
                        yield return new WaitForSecondsRealtime(0.4f);
                        break;
                    }
                    case Effect.Kind.Add:
                        // Keys with no registered card are skipped.
                        if (!Cards.MadCards.ByKey.TryGetValue(fx.Card, out var info)) break;
                        MemeMadness.Log.LogInfo($"[Story] P{fx.Player} gets {info.cardName.Trim()}");
                        ModdingUtils.Utils.Cards.instance.AddCardToPlayer(player, info, false);
                        UndieHooks.Refill(player);
                        yield return new WaitForSecondsRealtime(0.25f);
                        break;
                }
            }
            running = false;
        }

        [HarmonyPatch(typeof(CardChoice), "RPCA_DoEndPick")]
        private static class PatchDoEndPick
        {
            /// <summary>
            /// Runs before the game finishes the pick. A missing view gives a null card and so the
            /// key `None`, and a null picker is ignored by `OnPicked`.
            /// </summary>
            private static void Prefix(CardChoice __instance, int targetCardID, int pickId)
            {
                var view = PhotonNetwork.GetPhotonView(targetCardID);
                var ci = view != null ? view.GetComponent<CardInfo>() : null;
                OnPicked(ResolvePicker(__instance, pickId), Cards.MadCards.KeyOf(ci));
            }
        }

        internal static Player ResolvePicker(CardChoice choice, int pickId)
        {
            // Returns null for a negative pick ID or when there is no player manager; in team
            // picking, the first player of the team is used.
            if (pickId < 0 || PlayerManager.instance == null) return null;
            return choice.pickerType == PickerType.Team
                ? PlayerManager.instance.GetPlayersInTeam(pickId).FirstOrDefault()
                : PlayerManager.instance.GetPlayerWithID(pickId);
        }

        /// <summary>
        /// Puts a mad card into its scheduled spot by replacing what the game just spawned.
        /// </summary>
        [HarmonyPatch(typeof(CardChoice), "SpawnUniqueCard")]
        private static class PatchSpawn
        {
            /// <summary>
            /// Chosen when the first card of an offer spawns and kept for the rest of that offer.
            /// </summary>
            private static int beforeTaxesSlot;

            /// <summary>
            /// Runs after other postfixes, so it sees and replaces the final spawned card.
            /// </summary>
            [HarmonyPriority(HarmonyLib.Priority.Last)]
            private static void Postfix(CardChoice __instance, ref GameObject __result, Vector3 pos, Quaternion rot)
            {
                var player = ResolvePicker(__instance, __instance.pickrID);
                if (player == null) return;

                int n = __instance.children != null ? __instance.children.Length : 0;
                // A null layout means the engine has scheduled no story cards for this player.
                var layout = Engine.Layout(player.playerID, n);
                // The index of the card being spawned, equal to how many cards have been spawned
                // so far in this offer.
                int i = __instance.spawnedCards.Count;

                if (layout == null)
                {
                    // BEFORE TAXES takes one random offer slot when the story offers it.
                    if (!Engine.OffersBeforeTaxes(player.playerID)) return;
                    // With five offer slots, the slot is picked from 0 to 4; `Mathf.Max` keeps the
                    // range valid when there are no slots.
                    if (i == 0) beforeTaxesSlot = UnityEngine.Random.Range(0, Mathf.Max(1, n));
                    if (i != beforeTaxesSlot) return;
                    // Does nothing if BEFORE TAXES is already among the offered cards, or if the
                    // game itself just spawned it.
                    if (__instance.spawnedCards.Any(g => Cards.MadCards.KeyOf(g.GetComponent<CardInfo>()) == SC.BeforeTaxes)) return;
                    if (Cards.MadCards.KeyOf(__result != null ? __result.GetComponent<CardInfo>() : null) == SC.BeforeTaxes) return;
                    // A layout built on the spot; only slot `i` is read afterwards.
                    layout = new SC[n];
                    layout[i] = SC.BeforeTaxes;
                }
                // Cards past the end of the layout, or whose layout entry has no registered card,
                // keep what the game spawned.
                if (i >= layout.Length) return;
                if (!Cards.MadCards.ByKey.TryGetValue(layout[i], out var info)) return;
                // The game's card is destroyed over the network before its replacement is spawned
                // in the same position.
                if (__result != null) PhotonNetwork.Destroy(__result);
                var go = __instance.Spawn(info.gameObject, pos, rot);
                // Setting `sourceCard` lets `KeyOf` map this spawned copy back to its story key.
                go.GetComponent<CardInfo>().sourceCard = info;
                go.GetComponentInChildren<DamagableEvent>().GetComponent<Collider2D>().enabled = false;
                __result = go;
            }
        }
    }
}
