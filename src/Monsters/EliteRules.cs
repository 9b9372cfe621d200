namespace IncreaseHardMod.Monsters;

/// <summary>Pure elite-mutation law. Deterministic on both sides for a synchronized identity.</summary>
public static class EliteRules
{
    public const int StartLevel = 16;
    public const float BaseChance = 0.10f;
    public const float ChancePerLevel = 0.03f;
    public const float MaxChance = 0.40f;
    public const float ArmoredDamageFactor = 0.70f;
    public const float RegenDelaySeconds = 5f;
    public const float RegenShareCap = 1f;
    public const float RegenPerSecond = 0.015f;
    public const float ThornShare = 0.10f;

    public static float Chance(int levelsCompleted)
    {
        if (levelsCompleted < StartLevel) return 0f;
        // Example: 20 levels completed gives 0.10 + 0.03 × 4 = 0.22; the 0.40 cap is reached at
        // 26.
        return System.Math.Min(MaxChance, BaseChance + ChancePerLevel * (levelsCompleted - StartLevel));
    }

    /// <summary>
    /// Deterministic hash (never Random) of the identity and the completion count.
    /// </summary>
    public static EliteTrait Roll(int viewId, int levelsCompleted)
    {
        float chance = Chance(levelsCompleted);
        // A non-positive view id never becomes elite.
        if (chance <= 0f || viewId <= 0) return EliteTrait.None;
        uint h = Hash((uint)viewId, (uint)levelsCompleted);
        // The low 16 bits decide whether the enemy is elite and the high 16 bits pick which trait,
        // so the two choices are independent. Example: a chance of 0.22 accepts low values below
        // about 14418 of 65536.
        if ((h & 0xFFFFu) / 65536f >= chance) return EliteTrait.None;
        // The trait values are 1 to 3 (Armored, Regenerating, Thorned in the order used by Name);
        // 0 stays None.
        return (EliteTrait)(1 + ((h >> 16) % 3));
    }

    /// <summary>
    /// Whole health points to restore this frame; the fractional remainder is kept in carry.
    /// Returns 0 before the delay.
    /// </summary>
    public static int Regen(int maxHealth, float dt, float sinceHurt, ref float carry)
    {
        if (maxHealth <= 0 || dt <= 0f || sinceHurt < RegenDelaySeconds) return 0;
        // Example: 200 max health gives 3 hp/s; at 60 fps each frame adds 0.05, so 1 hp comes out
        // every 20 frames.
        carry += maxHealth * RegenPerSecond * dt;
        int whole = (int)System.Math.Floor(carry);
        carry -= whole;
        return whole;
    }

    /// <summary>Intact armour softens a hit; a broken-armour hit is the full dose.</summary>
    public static int ArmoredDamage(int damage, bool broken) =>
        broken || damage <= 0 ? damage : System.Math.Max(1, (int)System.Math.Round(damage * ArmoredDamageFactor));

    public static string Name(EliteTrait trait, bool russian) => trait switch
    {
        EliteTrait.Armored => russian ? "Элита: броня" : "Elite: Armored",
        EliteTrait.Regenerating => russian ? "Элита: регенерация" : "Elite: Regenerating",
        EliteTrait.Thorned => russian ? "Элита: шипы" : "Elite: Thorned",
        _ => "",
    };

    private static uint Hash(uint a, uint b)
    {
        // Both the id and the level are mixed in, so the same view id gets a different roll on
        // each level.
        uint h = a * 0x9E3779B1u ^ (b + 0x7F4A7C15u) * 0x85EBCA77u;
        h = (h ^ (h >> 15)) * 0x2C1B3C6Du;
        h = (h ^ (h >> 12)) * 0x297A2D39u;
        return h ^ (h >> 15);
    }
}
