/*
 * Exercises the mod's grenades and health-pack consumables in a booted level. It covers the decoy
 * luring an enemy, smoke hiding a distant player from enemy vision but not a near one, and
 * rank-scaled cryo and glue areas. It also covers the antidote's cure and immunity, adrenaline
 * freeing a held player, the repair kit refusing an intact valuable then restoring a damaged one,
 * and the shop refusing use. The last three facts check the pure rule helpers on their own.
 */
using System.Collections.Generic;
using System.Linq;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Monsters;
using IncreaseHardMod.Visuals;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class GrenadeConsumableTests
{
    /// <summary>
    /// Spawns the named asset and returns its component of type T.
    /// </summary>
    private static T Spawn<T>(string asset, Vector3 at) => Boot.Spawn(asset, at).GetComponent<T>();

    /// <summary>
    /// Sets the thrower and activates the grenade, then runs 3.1 s so its effect has gone off. The
    /// returned reference lets callers check with == null whether it was destroyed.
    /// </summary>
    private static ItemGrenade Throw(string asset, Vector3 at, PlayerAvatar thrower)
    {
        ItemGrenade grenade = Spawn<ItemGrenade>(asset, at);
        (grenade.activatorPlayerAvatar, grenade.isActive) = (thrower, true);
        EngineLoop.Run(3.1f);
        return grenade;
    }

    [Fact]
    public void GrenadesLureHideFreezeAndRoot()
    {
        PlayerAvatar player = Boot.Level();
        EnemyNavMeshAgent lured = Host.SpawnEnemy(new Vector3(-15f, 0f, 0f)).Enemy.NavMeshAgent;
        ItemGrenade decoy = Spawn<ItemGrenade>("Item Grenade Decoy", new Vector3(-5f, 0.1f, 0f));
        decoy.isActive = true;
        EngineLoop.Run(4f);
        // After 4 s, the enemy's navigation destination is the decoy's x of −5, to one decimal.
        Assert.Equal(-5f, lured.Destination.x, 1);
        EngineLoop.Run(7f);
        // After 11 s in all, the decoy has removed itself.
        Assert.True(decoy == null);

        EnemyVision watcher = Host.SpawnEnemy(new Vector3(0f, 0f, 6f)).Enemy.Vision;
        PlayerAvatar near = Host.SpawnPlayer(new Vector3(0.5f, 0f, 6.5f), false);
        Throw("Item Grenade Smoke", new Vector3(0f, 0.1f, 1f), player);
        // Cleared after the smoke goes off, so the next step records only fresh sightings.
        watcher.VisionTriggered.Clear();
        EngineLoop.Step();
        Assert.False(watcher.VisionTriggered.ContainsKey(player));
        // The near player stands about 0.7 m from the watcher, within the range at which smoke
        // never hides anyone.
        Assert.True(watcher.VisionTriggered.ContainsKey(near));

        var ranks = StatsManager.instance.playerUpgrades;
        ranks["IHM_ST_CryoGrenade"] = new Dictionary<string, int> { [player.steamID] = 3 };
        try
        {
            // 5 m: within rank-3 cryo (5.2 m), not rank-0 glue (4.5 m).
            Enemy close = Host.SpawnEnemy(new Vector3(23f, 0f, 0f)).Enemy, wide = Host.SpawnEnemy(new Vector3(25f, 0f, 0f)).Enemy,
                far = Host.SpawnEnemy(new Vector3(27f, 0f, 0f)).Enemy;
            // Counts inventory entries for cryo grenades, so a spent grenade shows up as one fewer
            // entry.
            int Cryos() => StatsManager.instance.item.Values.Count(v => v == "Item Grenade Cryo");
            int cryos = Cryos();
            ItemGrenade cryo = Throw("Item Grenade Cryo", new Vector3(20f, 0.1f, 0f), player);
            Assert.True(GearEffects.IsFrozen(close) && GearEffects.IsFrozen(wide) && !GearEffects.IsFrozen(far));
            Assert.True(cryo == null && Cryos() == cryos); // spent, removed
            Throw("Item Grenade Glue", new Vector3(20f, 0.1f, 0f), player);
            Assert.True(close.GetComponent<StickyRoot>().enabled);
            // One glue grenade leaves exactly one GlueBlob in the scene.
            Assert.Single(Object.FindObjectsByType<GlueBlob>(FindObjectsSortMode.None));
            Assert.Null(wide.GetComponent<StickyRoot>());
        }
        finally { ranks.Remove("IHM_ST_CryoGrenade"); }

        Vector3 eye = new Vector3(0f, 1f, 6f), target = new Vector3(0f, 1f, -4f);
        Assert.True(ModGrenades.Hidden(eye, target));
        // Changing level to the shop turns smoke hiding off for the same eye and target.
        RunManager.instance.ChangeLevel(false, false); // to the shop, no level completed
        Assert.False(ModGrenades.Hidden(eye, target));
    }

    [Fact]
    public void ConsumablesCureFreeAndRepair()
    {
        PlayerAvatar player = Boot.Level();
        int id = player.photonView.ViewID;
        Vector3 at = player.transform.position + Vector3.up;
        // Afflictions map to the time they end, so this burning lasts 10 s.
        Boot.Afflictions[Affliction.Burning] = Time.time + 10f;
        ItemHealthPack antidote = Spawn<ItemHealthPack>("Item Health Pack Antidote", at);
        antidote.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.False(MonsterAfflictions.LocalActive(Affliction.Burning));
        Boot.Afflictions[Affliction.Venom] = Boot.Afflictions[Affliction.Slowed] = Time.time + 10f;
        // After the antidote, venom is blocked while slowing still applies.
        Assert.False(MonsterAfflictions.LocalActive(Affliction.Venom)); // immune for 20 s
        Assert.True(MonsterAfflictions.LocalActive(Affliction.Slowed));
        Boot.Afflictions.Clear();
        // The used antidote is removed from the item stats.
        Assert.False(StatsManager.instance.item.ContainsKey(antidote.itemAttributes.instanceName));

        Enemy holder = Host.SpawnEnemy(new Vector3(3f, 0f, -4f)).Enemy;
        EnemySnatcher tongue = holder.gameObject.AddComponent<EnemySnatcher>();
        (tongue.playerTarget, tongue.tongueTargetType, tongue.tongueCommandState) =
            (player, EnemySnatcher.TongueTargetType.Player, EnemySnatcher.CommandState.Retract);
        PlayerController controller = PlayerController.instance;
        controller.EnergyCurrent = 0f;
        Spawn<ItemToggle>("Item Health Pack Adrenaline", at).ToggleItem(true, id);
        EngineLoop.Run(0.1f);
        Assert.True(holder.IsStunned());
        // Adrenaline stuns the holder, sets speed to 1.3 and refills energy to its start value;
        // 8.2 s later the speed is back to 1.
        Assert.Equal(1.3f, controller.overrideSpeedMultiplier);
        Assert.Equal(controller.EnergyStart, controller.EnergyCurrent);
        EngineLoop.Run(8.2f);
        Assert.Equal(1f, controller.overrideSpeedMultiplier);

        ValuableObject vase = Host.SpawnValuable(at + Vector3.right, 1000f);
        ItemHealthPack kit = Spawn<ItemHealthPack>("Item Health Pack Repair Kit", at);
        kit.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        // With the vase still intact the kit is refused: it stays off and unused, is tossed upward
        // and plays its reject sound.
        Assert.False(kit.itemToggle.toggleState || kit.used);
        Assert.True(kit.physGrabObject.rb.linearVelocity.y > 0f);
        Assert.Contains(Sound.Played, s => s.Sound == kit.soundReject);

        vase.dollarValueCurrent = 400f;
        kit.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        // Once damaged from 1000 to 400, the vase is brought back up to 700, and the kit is
        // consumed.
        Assert.Equal(700f, vase.dollarValueCurrent);
        Assert.False(StatsManager.instance.item.ContainsKey(kit.itemAttributes.instanceName));

        // The level is rebooted as the shop, where an antidote does nothing and is not used up.
        Boot.Level(shop: true);
        ItemHealthPack shopPack = Spawn<ItemHealthPack>("Item Health Pack Antidote", Vector3.up);
        shopPack.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.False(shopPack.used);
    }

    [Fact]
    public void GlueRadiusStopsGrowingAtRankThree() => Assert.Equal(6.525f, GrenadeRules.Radius(GrenadeKind.Glue, 9), 3);

    [Fact]
    public void SmokeNeverHidesWithinOneAndAHalfMetres() => Assert.False(GrenadeRules.Hides(4.5f, 0f, 0f, 5.5f, 0f, 0f, 5f, 0f, 0f, 4.5f));

    [Fact]
    public void RepairLeavesAGainedValueAlone() => Assert.Equal(1200f, ConsumableRules.Repaired(1000f, 1200f));
}
