/*
 * Changes movement through Harmony prefixes on `PlayerJump.Jump`, `PlayerJump.Update` and
 * `Gravity.FixedUpdate`. A player holding the Prison card cannot jump. A player holding Levitate
 * has jumping turned around: a jump gives a downward impulse, holding jump keeps pulling down for
 * a short time, and gravity pushes up. The upward push grows with the time since the player last
 * touched a ceiling or wall. That time is stored in `LevitateState`, which the gravity patch adds
 * when it is first needed and which `LevitateJump` resets to 1.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace MemeMadness.Story
{
    public static class JumpHooks
    {
        public static bool InPrison(Player p) => p != null && Cards.MadCards.Has(p, SC.Prison);
        public static bool Levitating(Player p) => p != null && Cards.MadCards.Has(p, Cards.MadCards.Levitate);

        [HarmonyPatch(typeof(PlayerJump), "Jump")]
        private static class PatchJump
        {
            /// <summary>
            /// Runs before other prefixes on `Jump`.
            /// </summary>
            [HarmonyPriority(HarmonyLib.Priority.First)]
            private static bool Prefix(PlayerJump __instance, bool forceJump, float multiplier)
            {
                var p = __instance.GetComponent<Player>();
                if (InPrison(p))
                {
                    // Clears jumps and pushes `sinceWallGrab` just past the 0.1 threshold this
                    // code uses for wall contact.
                    __instance.data.currentJumps = 0;
                    if (__instance.data.sinceWallGrab <= 0.1f) __instance.data.sinceWallGrab = 0.11f;
                    return false;
                }
                // Prison is checked first, so a prisoner who also holds Levitate cannot jump
                // either.
                if (!Levitating(p)) return true;
                LevitateJump(__instance, forceJump, multiplier);
                return false;
            }
        }

        private static void LevitateJump(PlayerJump j, bool forceJump, float multiplier)
        {
            var data = j.data;
            // Unless the jump is forced, a new jump within 0.1 s of the last one is ignored.
            if (!forceJump && data.sinceJump < 0.1f) return;

            // Straight down, but a wall slide also pushes you off the wall.
            Vector3 dir = Vector3.down;
            // Example: with a wall normal of (1, 0), the direction becomes (0.4, -0.8), down and
            // away from the wall.
            if (data.sinceWallGrab < 0.1f && !data.isGrounded)
                dir = Vector2.down * 0.8f + data.wallNormal * 0.4f;

            j.JumpAction?.Invoke();
            // Removes any upward speed so the downward impulse is not used up cancelling a rise.
            if (data.playerVel.velocity.y > 0f)
                data.playerVel.velocity = new Vector2(data.playerVel.velocity.x, 0f);

            data.sinceJump = 0f;
            data.isGrounded = false;
            data.isWallGrab = false;
            // Setting the count to 99 means jumps never run out; the `Update` patch also keeps it
            // at 99 or more.
            data.currentJumps = 99;

            // Force is direction × multiplier × 0.01 × jump stat × mass × (1 − slow) × `upForce`;
            // a slow of 0.25 cuts it by a quarter.
            data.playerVel.AddForce(
                dir * multiplier * 0.01f * data.stats.jump * data.playerVel.mass * (1f - j.stats.GetSlow()) * j.upForce,
                ForceMode2D.Impulse);

            var st = j.GetComponent<LevitateState>();
            // Resets the ceiling timer to 1 rather than 0, so the upward push after a jump does
            // not start again from nothing.
            if (st != null) st.sinceCeiling = 1f;
        }

        // Holding jump keeps pulling you down for a moment after the jump.
        [HarmonyPatch(typeof(PlayerJump), "Update")]
        private static class PatchJumpUpdate
        {
            /// <summary>
            /// For levitating players this replaces the original `Update` entirely, since the
            /// prefix returns false.
            /// </summary>
            private static bool Prefix(PlayerJump __instance)
            {
                var p = __instance.GetComponent<Player>();
                if (!Levitating(p)) return true;

                var data = __instance.data;
                data.currentJumps = Mathf.Max(data.currentJumps, 99);
                // A prisoner keeps the high jump count but gets no input handling.
                if (InPrison(p)) return false;
                if (data.input.jumpWasPressed) __instance.Jump();
                // For 0.2 s after a jump, holding the button adds a steady downward force, scaled
                // by frame time and a factor of 2.
                if (data.input.jumpIsPressed && data.sinceJump < 0.2f)
                    data.playerVel.AddForce(Vector2.down * TimeHandler.deltaTime * 2f * data.stats.jump
                        * data.playerVel.mass * (1f - __instance.stats.GetSlow()) * __instance.upForce, ForceMode2D.Force);
                return false;
            }
        }
    }

    /// <summary>How long it has been since this player last touched a ceiling.</summary>
    public class LevitateState : MonoBehaviour
    {
        /// <summary>
        /// Set to 0 by ceiling collisions and by the gravity patch's raycast, increased every
        /// physics step by that patch, and set to 1 by `LevitateJump`.
        /// </summary>
        public float sinceCeiling;
        private CollisionChecker checker;

        private void Start()
        {
            checker = GetComponent<CollisionChecker>();
            // Subscribes here and unsubscribes in `OnDestroy`, so no handler stays attached to the
            // checker after this component is gone.
            if (checker != null) checker.collisionAction += OnCollide;
        }

        private void OnDestroy()
        {
            if (checker != null) checker.collisionAction -= OnCollide;
        }

        private void OnCollide(Collision2D c)
        {
            // Only the first contact point is checked; a normal with y below -0.5 points mostly
            // down, meaning the surface is above the player.
            var contacts = c.contacts;
            // Hit from below, not merely touching the floor.
            if (contacts.Length != 0 && contacts[0].normal.y < -0.5f) sinceCeiling = 0f;
        }
    }

    /// <summary>
    /// Reverses gravity for a levitating player: the upward pull grows with the time since
    /// the last ceiling or wall contact.
    /// </summary>
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class PatchGravity
    {
        private static bool Prefix(Gravity __instance)
        {
            // Non-levitating players get normal gravity; missing data or a missing rigidbody also
            // falls back to the original code.
            if (!JumpHooks.Levitating(__instance.GetComponent<Player>())) return true;

            var data = __instance.data;
            var rig = __instance.rig;
            if (data == null || rig == null) return true;

            // The state component is added the first time a levitating player reaches this code.
            var state = __instance.GetComponent<LevitateState>()
                ?? __instance.gameObject.AddComponent<LevitateState>();

            // Ray the player's own leg mask, and never hit the player that is holding it.
            var legs = __instance.GetComponentInChildren<LegRaycasters>();
            // A mask of -1 hits every layer when the player has no `LegRaycasters`.
            int mask = legs != null ? (int)legs.mask : -1;
            // Ray length grows with player size; a scale of 1 gives 1.3.
            float dist = __instance.transform.localScale.x + 0.3f;
            // Colliders that share the player's root transform are ignored, so the player's own
            // body never counts as a ceiling.
            bool ceiling = Physics2D.RaycastAll(__instance.transform.position, Vector2.up, dist, mask)
                .Any(h => h.collider != null && h.collider.transform.root != __instance.transform.root);

            if (ceiling) state.sinceCeiling = 0f;
            else state.sinceCeiling += Time.fixedDeltaTime * TimeHandler.timeScale;

            // Using the smaller timer means touching either a ceiling or a wall resets the push.
            // Example: with `sinceCeiling` 2, `sinceWallGrab` 0.5 and an exponent of 2, s is 0.5
            // and `raised` is 0.25.
            float s = Mathf.Min(state.sinceCeiling, data.sinceWallGrab);
            // The power is applied only to a positive s; zero or negative s passes through
            // unchanged.
            float raised = s > 0f ? Mathf.Pow(s, __instance.exponent) : s;
            rig.AddForce(Vector3.up * TimeHandler.timeScale * raised * __instance.gravityForce * rig.mass, ForceMode2D.Force);
            return false;
        }
    }
}
