using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace MemeMadness.Story
{
    /// <summary>
    /// Undies: extra lives that story cards give (MadCard.Undies), each spent instead of a death.
    /// </summary>
    public static class UndieHooks
    {
        private static readonly Dictionary<Player, int> left = new Dictionary<Player, int>();

        /// <summary>Sets the player's undies left to the sum over the MadCards the player holds.</summary>
        public static void Refill(Player player) =>
            left[player] = player.data.currentCards.Sum(c => c?.GetComponent<Cards.MadCard>()?.Undies ?? 0);

        [HarmonyPatch(typeof(HealthHandler), "Revive")]
        private static class PatchRevive
        {
            private static void Postfix(HealthHandler __instance, bool isFullRevive)
            {
                if (isFullRevive) Refill(__instance.GetComponent<Player>());
            }
        }

        [HarmonyPatch(typeof(HealthHandler), "RPCA_Die")]
        private static class PatchDie
        {
            /// <summary>Returning false skips the death: the player is healed to full and stays alive.</summary>
            private static bool Prefix(HealthHandler __instance)
            {
                var p = __instance.GetComponent<Player>();
                if (p == null || !left.TryGetValue(p, out var n) || n <= 0) return true;
                left[p] = n - 1;
                p.data.health = p.data.maxHealth;
                p.data.dead = false;
                MemeMadness.Log.LogInfo($"[Story] P{p.playerID} spends an undie instead of dying ({n - 1} left)");
                return false;
            }
        }
    }
}
