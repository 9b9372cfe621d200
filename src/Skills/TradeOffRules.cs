using System;
using System.Collections.Generic;

namespace IncreaseHardMod.Skills
{
    //A registered trade-off perk: benefit and drawback texts and the effect list.
    internal sealed class TradeOff
    {
        internal string Id { get; set; } = "";
        internal int Tier { get; set; }
        internal string Up { get; set; } = "";
        internal string Down { get; set; } = "";
        internal string UpRu { get; set; } = "";
        internal string DownRu { get; set; } = "";
        internal (Fx effect, float value)[] Effects { get; set; } = Array.Empty<(Fx effect, float value)>();
        //The benefit or drawback lives in dedicated code rather than in Effects.
        internal bool Special { get; set; }
    }

    //The trade-off registry, keyed by the same ids as the skill nodes.
    internal static class TradeOffRules
    {
        //Define runs inside SkillCatalog's static constructor, so the registry must come from a field initialiser.
        private static readonly Dictionary<string, TradeOff> ById = new Dictionary<string, TradeOff>(StringComparer.Ordinal);

        internal static string Branch(int tier) => "Trade-offs " + new string('I', tier);

        internal static TradeOff Define(string id, int tier, string up, string down, params (Fx effect, float value)[] effects)
        {
            TradeOff to = new TradeOff
            {
                Id = id,
                Tier = tier,
                Up = up,
                Down = down,
                Effects = effects
            };
            ById[id] = to;
            return to;
        }
    }

    //The player stat a trade-off effect modifies. Each value is a multiplier (1 = no change) unless noted.
    internal enum Fx
    {
        AllDamage,
        BatteryMax,
        BatterySpeed,
        BeamLight,
        BeamRange,
        BeamWidth,
        BreakLoss,
        CartDamage,
        CrouchSpeed,
        CrystalCharge,
        DamageTaken,
        DamageToControlled,
        DamageToFree,
        FieldMedic,
        GrenadeDamage,
        GunDamage,
        LootRunSpeed,
        //Additive Lucky Finder levels.
        LuckyFinder,
        MedkitHeal,
        MeleeDamage,
        MoveSpeed,
        NoiseOut,
        Regen,
        ScanRange,
        SprintSpeed,
        SprintStamina,
        Stamina,
        //Absolute seconds, replacing the 8 s status cap.
        StatusCap,
        StatusTime,
        StunBonus,
        StunGrab,
        //Additive seconds.
        StunMelee,
        ToolBattery,
        TumbleDamage,
        Weight
    }
}
