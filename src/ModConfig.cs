/*
 * Declares the mod's BepInEx config entries and binds them in one place. Each Bind call gives a
 * section, a key, a default and a description. The entries are read through .Value by the code
 * that uses them.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace IncreaseHardMod;

/// <summary>
/// Every feature toggle and tuning value of the mod. The fields stay null until <see cref="Bind"/>
/// runs from Plugin.Awake; item descriptions read the values when the items are built.
/// </summary>
internal static class ModConfig
{
    internal static ConfigEntry<bool> GearEnabled;
    internal static ConfigEntry<bool> DefenceOrbEnabled;
    internal static ConfigEntry<int> DefenceItemAbsorb;
    internal static ConfigEntry<bool> ProtectionOrbEnabled;
    internal static ConfigEntry<int> ProtectionReductionPercent;
    internal static ConfigEntry<bool> DefenceDroneEnabled;
    internal static ConfigEntry<int> DefenceAbsorb;
    internal static ConfigEntry<bool> PoisonCrossbowEnabled;
    internal static ConfigEntry<int> PoisonMaxHpPercent;
    internal static ConfigEntry<int> PoisonTotalDamage;
    internal static ConfigEntry<int> PoisonHitDamage;
    internal static ConfigEntry<bool> IcePistolEnabled;
    internal static ConfigEntry<int> IceGunDamagePercent;
    internal static ConfigEntry<int> IceMeleeBonusPercent;
    internal static ConfigEntry<bool> NetLauncherEnabled;
    internal static ConfigEntry<float> NetSeconds;
    internal static ConfigEntry<int> NetShots;
    internal static ConfigEntry<bool> StickyPistolEnabled;
    internal static ConfigEntry<bool> StaffEnabled;
    internal static ConfigEntry<int> StaffDamage;
    internal static ConfigEntry<float> StaffRange;
    internal static ConfigEntry<int> StaffMaxTargets;
    internal static ConfigEntry<int> StaffCharges;
    internal static ConfigEntry<bool> DecoyGrenadeEnabled;
    internal static ConfigEntry<bool> NewGrenadesEnabled;
    internal static ConfigEntry<bool> ConsumablesEnabled;
    internal static ConfigEntry<bool> SickleEnabled;
    internal static ConfigEntry<KeyCode> DodgeKey;
    internal static ConfigEntry<bool> EliteMonstersEnabled;
    internal static ConfigEntry<bool> ShopPriceScaleEnabled;
    internal static ConfigEntry<int> ShopPriceBaselinePlayers;
    internal static ConfigEntry<float> ShopPricePerExtraPlayer;
    internal static ConfigEntry<int> ShopExtraItems;
    internal static ConfigEntry<bool> ServerInfoEnabled;
    internal static ConfigEntry<bool> ShoppingListEnabled;

    internal static void Bind(ConfigFile config)
    {
        // Section names become headings in the config file. Renaming a section or key makes
        // BepInEx treat it as a new entry with its default value.
        const string gear = "Gear", guns = "Gear guns", monsters = "Monsters", shop = "Shop", hud = "HUD";
        GearEnabled = config.Bind(gear, "GearEnabled", true, "Master switch: build the mod's shop items.");
        DefenceOrbEnabled = config.Bind(gear, "DefenceOrbEnabled", true, "Sell the Defence Orb (protects loot value).");
        // Bind does not clamp this value. The floor appears only in the description text.
        DefenceItemAbsorb = config.Bind(gear, "DefenceItemAbsorb", 10000, "Value loss a full Defence Orb charge absorbs (at least 10000).");
        ProtectionOrbEnabled = config.Bind(gear, "ProtectionOrbEnabled", true, "Sell the Protection Orb (cuts player damage).");
        ProtectionReductionPercent = config.Bind(gear, "ProtectionReductionPercent", 50, "Direct damage cut for players in the Protection Orb's field, percent (30-90).");
        DefenceDroneEnabled = config.Bind(gear, "DefenceDroneEnabled", true, "Sell the Defence Drone.");
        DefenceAbsorb = config.Bind(gear, "DefenceAbsorb", 450, "Direct damage a Defence Drone charge absorbs (at least 450).");
        PoisonCrossbowEnabled = config.Bind(guns, "PoisonCrossbowEnabled", true, "Sell the Poison Crossbow.");
        // Both poison values go into UtilityGearRules.PoisonTotal together with the monster's
        // health when a bolt lands.
        PoisonMaxHpPercent = config.Bind(guns, "PoisonMaxHpPercent", 30, "Poison worth this share of the monster's max health, percent.");
        PoisonTotalDamage = config.Bind(guns, "PoisonTotalDamage", 100, "Least total poison damage.");
        // Damage of the hit itself, separate from the poison dose.
        PoisonHitDamage = config.Bind(guns, "PoisonHitDamage", 10, "Damage of the bolt's hit itself.");
        IcePistolEnabled = config.Bind(guns, "IcePistolEnabled", true, "Sell the Pulse Ice Pistol.");
        IceGunDamagePercent = config.Bind(guns, "IceGunDamagePercent", 100, "Firearm damage a frozen monster takes, percent.");
        IceMeleeBonusPercent = config.Bind(guns, "IceMeleeBonusPercent", 50, "Extra melee damage a frozen monster takes, percent.");
        NetLauncherEnabled = config.Bind(guns, "NetLauncherEnabled", true, "Sell the Net Launcher.");
        // Base hold time. The shooter's net perk then adjusts it in GearGun.
        NetSeconds = config.Bind(guns, "NetSeconds", 5f, "Seconds a net pins a monster.");
        NetShots = config.Bind(guns, "NetShots", 3, "Nets per charge.");
        StickyPistolEnabled = config.Bind(guns, "StickyPistolEnabled", true, "Sell the Sticky Pistol.");
        StaffEnabled = config.Bind(guns, "StaffEnabled", true, "Sell the Wizard Staff.");
        StaffDamage = config.Bind(guns, "StaffDamage", 40, "Chain lightning damage per monster.");
        // Used as the staff's trace range, as the search radius for the first target and as the
        // limit for each jump. A value of 0 or below finds no monster in the search.
        StaffRange = config.Bind(guns, "StaffRange", 12f, "Chain lightning range in metres, also between jumps.");
        // WizardStaff treats values below 1 as 1.
        StaffMaxTargets = config.Bind(guns, "StaffMaxTargets", 3, "Monsters one bolt strikes in all.");
        StaffCharges = config.Bind(guns, "StaffCharges", 5, "Bolts per charge.");
        DecoyGrenadeEnabled = config.Bind(gear, "DecoyGrenadeEnabled", true, "Sell the Decoy Grenade.");
        NewGrenadesEnabled = config.Bind(gear, "NewGrenadesEnabled", true, "Sell the smoke, cryo and glue grenades.");
        ConsumablesEnabled = config.Bind(gear, "ConsumablesEnabled", true, "Sell the antidote, adrenaline shot and repair kit.");
        SickleEnabled = config.Bind(gear, "SickleEnabled", true, "Sell the Boomerang Sickle.");
        // Stored as a Unity KeyCode name in the config file.
        DodgeKey = config.Bind(monsters, "DodgeKey", KeyCode.LeftAlt, "Key of the Dodge Roll skill.");
        EliteMonstersEnabled = config.Bind(monsters, "EliteMonstersEnabled", true, "Late in a run, monsters may roll elite traits.");
        ShopPriceScaleEnabled = config.Bind(shop, "ShopPriceScaleEnabled", true, "Scale shop prices with the player count.");
        ShopPriceBaselinePlayers = config.Bind(shop, "ShopPriceBaselinePlayers", 4, "Players the base prices are meant for.");
        ShopPricePerExtraPlayer = config.Bind(shop, "ShopPricePerExtraPlayer", 0.25f, "Price share added per player above the baseline.");
        // The only entry with an AcceptableValueRange. BepInEx keeps its value within 0 to 50.
        ShopExtraItems = config.Bind(shop, "ShopExtraItems", 2, new ConfigDescription("Extra items the shop stocks.", new AcceptableValueRange<int>(0, 50)));
        ServerInfoEnabled = config.Bind(hud, "ServerInfoEnabled", true, "Show the server info panel.");
        ShoppingListEnabled = config.Bind(hud, "ShoppingListEnabled", true, "Show the shopping list in the shop.");
    }
}
