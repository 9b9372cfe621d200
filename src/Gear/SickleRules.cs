/*
 * Rules for the thrown sickle: when a release counts as a throw, when flight turns to return, when
 * it ends, and how throw damage grows with upgrade rank.
 */
using System;

namespace IncreaseHardMod.Gear
{
    /// <summary>The thrown, returning sickle's pure rules.</summary>
    internal static class SickleRules
    {
        internal const string Asset = "Item Melee Boomerang Sickle";
        internal const float ThrowSpeed = 5f;
        internal const float ReturnAfter = 0.55f;
        internal const float MaxFlight = 2.6f;
        internal const float CatchRange = 1.2f;
        internal const float ReturnSpeed = 9f;
        internal const float Steer = 4f;
        internal const float Spin = 25f;
        internal const int ThrowDamage = 60;
        internal const float ThrowDamageMaxBonus = 0.4f;

        /// <summary>
        /// Rank is clamped to 0–3, adding up to 40%: rank 0 gives 60, 1 gives 68, 2 gives 76 and 3
        /// gives 84.
        /// </summary>
        internal static int Damage(int rank) =>
            (int)Math.Round(ThrowDamage
                * (1f + ThrowDamageMaxBonus * Math.Max(0, Math.Min(3, rank)) / 3f));

        internal static bool Thrown(bool wasHeld, bool held, float speed) =>
            wasHeld && !held && speed > ThrowSpeed;

        internal static bool Returning(float flight) => flight >= ReturnAfter;

        /// <summary>
        /// &amp;&amp; binds before ||, so flight ends at 2.6 s in any case, or from 0.55 s on once
        /// the sickle is within 1.2 units of the thrower.
        /// </summary>
        internal static bool Ends(float flight, float distanceToThrower) =>
            flight >= MaxFlight || flight >= ReturnAfter && distanceToThrower <= CatchRange;
    }
}
