using System.Linq;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Hud;
using IncreaseHardMod.Monsters;
using IncreaseHardMod.Networking;
using IncreaseHardMod.Patches.Effects;
using IncreaseHardMod.Testing;
using IncreaseHardMod.Upgrades;
using UnityEngine;

namespace IncreaseHardMod;

/// <summary>
/// The BepInEx entry point and the only place that starts the mod's systems.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
public sealed class Plugin : BaseUnityPlugin
{
    internal const string Guid = "increasehard.mod";
    internal const string Name = "IncreaseHard";
    internal const string Version = "1.0.0";

    internal static ManualLogSource Log { get; private set; } = null!;

    private void Awake()
    {
        Log = Logger;
        ModConfig.Bind(Config);
        TestShortcuts.Bind(Config);
        if (TestShortcuts.Any) Log.LogWarning("[Testing] Testing shortcuts are on: they change the run.");
        var harmony = new Harmony(Guid);
        harmony.PatchAll();
        // One object outlives level loads and carries the mod's networking and HUD components.
        var persistent = new GameObject("IncreaseHard");
        DontDestroyOnLoad(persistent);
        persistent.AddComponent<ModNetwork>();
        persistent.AddComponent<UpgradeShelfRack>();
        persistent.AddComponent<ServerInfoHud>();
        persistent.AddComponent<ShoppingListHud>();
        Log.LogInfo($"[Plugin] {Name} {Version} loaded: config {Config.ConfigFilePath}, {harmony.GetPatchedMethods().Count()} methods patched.");
    }

    private void Update()
    {
        DodgeRoll.Tick();
        HudVitals.Tick();
        // REPOLib accepts late registration, so the items are built once the game's list is filled.
        if (StatsManager.instance?.itemDictionary?.Count > 0) GearItems.BuildOnce();
        FairySpawn.RegisterOnce();
    }
}
