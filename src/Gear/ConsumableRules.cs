using System;

namespace IncreaseHardMod.Gear
{
    /// <summary>The consumables' pure rules.</summary>
    internal static class ConsumableRules
    {
        internal const float AntidoteImmunitySeconds = 20f;
        internal const float AdrenalineSeconds = 8f;
        internal const float AdrenalineStunSeconds = 1.5f;
        internal const float RepairRange = 3f;
        internal const float RepairShare = 0.5f;

        /// <summary>Restores a share of what is missing; an item with no
        /// original value, or one already whole, is left as it is.</summary>
        internal static float Repaired(float original, float current) =>
            original <= 0f || current >= original
                ? current
                : current + (original - Math.Max(0f, current)) * RepairShare;
    }
}
