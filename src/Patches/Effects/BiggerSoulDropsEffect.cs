namespace IncreaseHardMod.Patches.Effects;

/// <summary>Soul orbs that killed monsters drop.</summary>
internal static class BiggerSoulDropsEffect
{
    /// <summary>True when the valuable is a killed monster's soul orb; those carry the game's EnemyValuable.</summary>
    internal static bool IsEnemyValuable(ValuableObject valuable)
    {
        return valuable != null && valuable.GetComponent<EnemyValuable>() != null;
    }
}
