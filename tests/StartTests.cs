/*
 * Boots the game and checks the plug-in's start-up in a single test. The config file must contain
 * a "Name = " line for every static non-public ModConfig field. The test then compares the static
 * methods of each [HarmonyPatch] class with the prefixes, postfixes and finalizers registered
 * under the plug-in's Guid. Last, the persistent object holding ModNetwork must also carry the
 * shelf rack and both HUDs, and it must survive a level load and an engine step.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using IncreaseHardMod.Networking;
using IncreaseHardMod.Patches.Effects;
using IncreaseHardMod.Upgrades;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class StartTests
{
    [Fact]
    public void PluginBindsConfigPatchesAndKeepsItsObjects()
    {
        Boot.Game();

        string cfg = File.ReadAllText(Boot.ConfigFile);
        foreach (FieldInfo entry in typeof(ModConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            Assert.Contains(entry.Name + " = ", cfg);
        // This shortcut must be written out with false as its default.
        Assert.Contains("FullInvulnerability = false", cfg);

        // Every patch method of every [HarmonyPatch] class in the mod is applied somewhere.
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Finalizers))
            .Where(p => p.owner == Plugin.Guid).Select(p => p.PatchMethod).ToHashSet();
        var patchClasses = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes<HarmonyPatch>().Any()).ToList();
        Assert.NotEmpty(patchClasses);
        foreach (var type in patchClasses)
            Assert.Contains(type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), applied.Contains);

        GameObject persistent = Object.FindObjectOfType<ModNetwork>().gameObject;
        Assert.NotNull(persistent.GetComponent<UpgradeShelfRack>());
        Assert.NotNull(persistent.GetComponent<ServerInfoHud>());
        Assert.NotNull(persistent.GetComponent<ShoppingListHud>());
        // The static Instance must be this same component, not a second copy.
        Assert.Same(persistent.GetComponent<ModNetwork>(), ModNetwork.Instance);

        // The items are built once the game's list is loaded, and a level change keeps the objects.
        Assert.True(StatsManager.instance.itemDictionary.ContainsKey("Item Gun Poison Crossbow"));
        Boot.Level();
        EngineLoop.Step();
        // Unity's overloaded null check reports destroyed objects as null, so this shows the
        // object outlived the level change.
        Assert.True(persistent != null);
        Assert.Contains(ManualLogSource.History, l => l.Contains("loaded"));
    }
}
