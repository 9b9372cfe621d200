using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using IncreaseHardMod.Monsters;
using StandIn;
using UnityEngine;

// The engine, Photon and the plug-in are process-wide, as in the game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IncreaseHardMod.Tests;

/// <summary>The host's start, once per test run: the game's content, then the plug-in as BepInEx loads it.</summary>
internal static class Boot
{
    private static bool _started;

    internal static string ConfigFile => Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");

    internal static void Game()
    {
        if (!_started)
        {
            _started = true;
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "ihm-tests-" + System.Environment.ProcessId);
            Host.LoadGame();
            Host.LoadPlugin(typeof(Plugin).Assembly);
            EngineLoop.Step();
        }
        Photon.Pun.PhotonNetwork.Reset();
        Input.Reset();
        // Each test starts a run of its own: no levels completed, the same random rolls.
        RunManager.instance.levelsCompleted = 0;
        Random.InitState(1);
    }

    /// <summary>A fresh run level (or the shop) with the local player in it.</summary>
    internal static PlayerAvatar Level(bool shop = false)
    {
        Game();
        Host.StartLevel(shop);
        EngineLoop.Step();
        return PlayerAvatar.instance;
    }

    /// <summary>A registered item's prefab in the level; `still` pins it in place.</summary>
    internal static GameObject Spawn(string asset, Vector3 at, bool still = false)
    {
        GameObject go = Object.Instantiate(StatsManager.instance.itemDictionary[asset].prefab.Prefab, at, Quaternion.identity);
        if (still) go.GetComponent<Rigidbody>().isKinematic = true;
        return go;
    }

    // The local player's afflictions, which the tests set directly.
    internal static Dictionary<Affliction, float> Afflictions =>
        (Dictionary<Affliction, float>)typeof(MonsterAfflictions).GetField("Until", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
}
