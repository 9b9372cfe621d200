/*
 * Pure arithmetic for utility gear: floors and caps on configured values, poison damage, and
 * conversion between battery bars and shot counts.
 */
using System;

namespace IncreaseHardMod.Gear
{
    internal static class UtilityGearRules
    {
        internal const float GhostSilencerSeconds = 180f;
        internal const float ProtectionDrain = 1.5f;
        internal const float OrbRadius = 1.25f;

        /// <summary>
        /// Takes the larger of the flat amount and the max-health percentage, plus half the
        /// leftover, with negatives as 0: flat 20, 10% of 300, leftover 8 gives 30 + 4 = 34.
        /// </summary>
        internal static float PoisonTotal(int flat, int maxHpPercent, int maxHealth, float leftover)
            => Math.Max(Math.Max(0, flat), Math.Max(0, maxHealth) * Math.Max(0, maxHpPercent) / 100f)
             + Math.Max(0f, leftover) * 0.5f;
        internal static int DefenceCapacity(int configured) => Math.Max(450, configured);
        internal static int LootCapacity(int configured) => Math.Max(10000, configured);
        internal static float DefenceSeconds(float configured) => Math.Max(90f, configured);
        /// <summary>
        /// Clamped to between 30 percent and 0.90: 20 gives 0.30 and 95 gives 0.90.
        /// </summary>
        internal static float Protection(int configured) => Math.Min(0.90f, Math.Max(30, configured) / 100f);
        internal static float GhostLoss(float loss) => Math.Max(0f, loss) * 0.5f;

        /// <summary>
        /// Only decreases lower the baseline, and a NaN previous starts from before: NaN, 100, 80
        /// gives 80.
        /// </summary>
        internal static float SettledBaseline(float previous, float before, float after)
            => (float.IsNaN(previous) ? before : previous) - Math.Max(0f, before - after);
        internal static bool SpendsWholeBars(bool oneShot, bool fullBar) => fullBar || !oneShot;
        internal static int BarsPerShot(bool oneShot, bool fullBar, int fullBars)
            => oneShot && fullBar ? Math.Max(1, fullBars) : 1;
        /// <summary>
        /// Whole-bar mode divides bars by bars per shot, so 6 bars at 2 per shot gives 3; otherwise
        /// 100 is divided by drain; the result is never below 1.
        /// </summary>
        internal static float ShotsPerCharge(bool oneShot, bool fullBar, int fullBars, int bars, float drain)
            => Math.Max(1f, SpendsWholeBars(oneShot, fullBar)
                ? (float)Math.Max(1, bars) / BarsPerShot(oneShot, fullBar, fullBars)
                : 100f / Math.Max(0.01f, drain));
        internal static int WholeShots(float shots) => Math.Max(1, (int)Math.Round(shots, MidpointRounding.AwayFromZero));
        /// <summary>
        /// Two thirds of the donor's shots, rounded half away from zero: 4 gives 2.67, so 3.
        /// </summary>
        internal static int PoisonShots(float donorShots) => WholeShots(donorShots * 2f / 3f);

        internal static int UpgradedBars(int baseBars, float baseShots, float extraShots, float drainFactor,
            int barsPerShot, int maxBars)
        {
            baseBars = Math.Max(1, baseBars); barsPerShot = Math.Max(1, barsPerShot);
            float shots = (Math.Max(1f, baseShots) + Math.Max(0f, extraShots)) / Math.Max(0.05f, drainFactor);
            if (Math.Abs(shots - baseShots) < 0.001f) return baseBars;
            int bars = WholeShots(shots) * barsPerShot;
            int maximum = Math.Max(baseBars, maxBars);
            // Above the cap, bars fall to the largest multiple of barsPerShot within it: 3 base
            // shots plus 1 extra at drain 1 and 2 per shot gives 8, which a cap of 7 cuts to 6.
            if (bars > maximum) bars = Math.Max(barsPerShot, maximum - maximum % barsPerShot);
            return bars;
        }
    }
}
