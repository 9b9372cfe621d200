using IncreaseHardMod.Drones;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>Registers "The Little One": a copy of the game's first easy enemy driven by FairyBrain.</summary>
internal static class FairySpawn
{
    private static bool _registered;

    internal static void RegisterOnce()
    {
        if (_registered || EnemyDirector.instance == null || EnemyDirector.instance.enemiesDifficulty1.Count == 0) return;
        _registered = true;
        // The copy sits under the inactive holder, so it stays dormant until the game spawns it.
        GameObject prefab = Object.Instantiate(EnemyDirector.instance.enemiesDifficulty1[0].spawnObjects[0].Prefab, DroneItems.EnsureHolder().transform);
        prefab.name = "Enemy - The Little One";
        prefab.GetComponentInChildren<Enemy>(true).gameObject.AddComponent<FairyBrain>();
        var setup = ScriptableObject.CreateInstance<EnemySetup>();
        setup.name = prefab.name;
        setup.spawnObjects.Add(new PrefabRef(prefab));
        REPOLib.Modules.Enemies.RegisterEnemy(setup);
    }
}
