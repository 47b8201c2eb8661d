/*
 * Stops blocking near an enemy holding Zero Build: a prefix on `Block.TryBlock` returns false,
 * which skips the original method, whenever a living player on another team who holds the card is
 * within 8 units of the blocker.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace MemeMadness.Story
{
    public static class ZeroBuildHooks
    {
        public const float Radius = 8f;

        public static bool BlockSuppressed(Player blocker)
        {
            // Returns false when there is no blocker or when Zero Build was never registered.
            if (blocker == null || Cards.MadCards.ZeroBuild == null) return false;
            foreach (var p in PlayerManager.instance.players)
            {
                // The blocker and its teammates never suppress its block.
                if (p == blocker || p.teamID == blocker.teamID) continue;
                if (p.data.dead) continue;
                if (!Cards.MadCards.Has(p, Cards.MadCards.ZeroBuild)) continue;
                // The distance check is inclusive, so an opponent exactly 8 units away still
                // suppresses the block.
                if (Vector2.Distance(p.transform.position, blocker.transform.position) <= Radius)
                    return true;
            }
            return false;
        }

        [HarmonyPatch(typeof(Block), "TryBlock")]
        private static class PatchTryBlock
        {
            private static bool Prefix(Block __instance)
            {
                var p = __instance.GetComponent<Player>();
                return !BlockSuppressed(p);
            }
        }
    }
}
