namespace IncreaseHardMod.Monsters;

/// <summary>Public because EliteRules exposes it; the values are fixed by EliteRules.Roll's cast.</summary>
public enum EliteTrait
{
    None = 0,
    Armored = 1,
    Regenerating = 2,
    Thorned = 3,
}
