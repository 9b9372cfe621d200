namespace IncreaseHardMod.Monsters;

/// <summary>Pure monster-side rules, a sibling of EliteRules.</summary>
internal static class MonsterRules
{
    /// <summary>Small loot only: the fairy cannot lift anything heavier.</summary>
    internal const float FairyMassCap = 2.5f;
    internal const float FairyCarryLimit = 12f, FairyTripLimit = 25f;

    /// <summary>Seconds between dodges: 6 s at rank 1, 4.5 s at rank 2, 3 s from rank 3.</summary>
    internal static float DodgeCooldown(int rank) => rank <= 1 ? 6f : rank == 2 ? 4.5f : 3f;

    /// <summary>Caught (grabbed or watched) always drops; a long carry or a long trip drops too.</summary>
    internal static bool FairyDrops(float carried, float moved, bool grabbed, bool watched)
        => grabbed || watched || carried > FairyCarryLimit || moved > FairyTripLimit;

    internal static bool FairyMayLift(float mass, bool grabbed, bool inCart, bool inExtraction, bool inTruck)
        => !grabbed && !inCart && !inExtraction && !inTruck && mass <= FairyMassCap;
}
