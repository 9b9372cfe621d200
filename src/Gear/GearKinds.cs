namespace IncreaseHardMod.Gear
{
    // The lower-cased names are art and audio keys, so renaming a value needs matching asset files.

    /// <summary>The effect a GearGun applies.</summary>
    internal enum GearKind { Poison, Ice, Net, Sticky, Lightning }

    /// <summary>A ModGrenade's burst.</summary>
    internal enum GrenadeKind { Smoke, Cryo, Glue }

    /// <summary>The effect a mod consumable runs.</summary>
    internal enum ConsumableKind { Antidote, Adrenaline, RepairKit }
}
