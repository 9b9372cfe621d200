using System.Collections.Generic;
using System.Reflection;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Monsters;
using IncreaseHardMod.Visuals;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class GrenadeConsumableTests
{
    private static T Spawn<T>(string asset, Vector3 at) =>
        Object.Instantiate(StatsManager.instance.itemDictionary[asset].prefab.Prefab, at, Quaternion.identity).GetComponent<T>();

    private static void Throw(string asset, Vector3 at, PlayerAvatar thrower)
    {
        ItemGrenade grenade = Spawn<ItemGrenade>(asset, at);
        (grenade.activatorPlayerAvatar, grenade.isActive) = (thrower, true);
        EngineLoop.Run(3.1f);
    }

    [Fact]
    public void GrenadesLureHideFreezeAndRoot()
    {
        PlayerAvatar player = Boot.Level();
        EnemyNavMeshAgent lured = Host.SpawnEnemy(new Vector3(-15f, 0f, 0f)).Enemy.NavMeshAgent;
        ItemGrenade decoy = Spawn<ItemGrenade>("Item Grenade Decoy", new Vector3(-5f, 0.1f, 0f));
        decoy.isActive = true;
        EngineLoop.Run(4f);
        Assert.Equal(-5f, lured.Destination.x, 1);
        EngineLoop.Run(7f);
        Assert.True(decoy == null);

        EnemyVision watcher = Host.SpawnEnemy(new Vector3(0f, 0f, 6f)).Enemy.Vision;
        PlayerAvatar near = Host.SpawnPlayer(new Vector3(0.5f, 0f, 6.5f), false);
        Throw("Item Grenade Smoke", new Vector3(0f, 0.1f, 1f), player);
        watcher.VisionTriggered.Clear();
        EngineLoop.Step();
        Assert.False(watcher.VisionTriggered.ContainsKey(player));
        Assert.True(watcher.VisionTriggered.ContainsKey(near));

        var ranks = StatsManager.instance.playerUpgrades;
        ranks["IHM_ST_CryoGrenade"] = new Dictionary<string, int> { [player.steamID] = 3 };
        try
        {
            // 5 m: within rank-3 cryo (5.2 m), not rank-0 glue (4.5 m).
            Enemy close = Host.SpawnEnemy(new Vector3(23f, 0f, 0f)).Enemy, wide = Host.SpawnEnemy(new Vector3(25f, 0f, 0f)).Enemy,
                far = Host.SpawnEnemy(new Vector3(27f, 0f, 0f)).Enemy;
            Throw("Item Grenade Cryo", new Vector3(20f, 0.1f, 0f), player);
            Assert.True(GearEffects.IsFrozen(close) && GearEffects.IsFrozen(wide) && !GearEffects.IsFrozen(far));
            Throw("Item Grenade Glue", new Vector3(20f, 0.1f, 0f), player);
            Assert.True(close.GetComponent<StickyRoot>().enabled);
            Assert.Single(Object.FindObjectsByType<GlueBlob>(FindObjectsSortMode.None));
            Assert.Null(wide.GetComponent<StickyRoot>());
        }
        finally { ranks.Remove("IHM_ST_CryoGrenade"); }

        Vector3 eye = new Vector3(0f, 1f, 6f), target = new Vector3(0f, 1f, -4f);
        Assert.True(ModGrenades.Hidden(eye, target));
        RunManager.instance.ChangeLevel(true, false);
        Assert.False(ModGrenades.Hidden(eye, target));
    }

    [Fact]
    public void ConsumablesCureFreeAndRepair()
    {
        PlayerAvatar player = Boot.Level();
        int id = player.photonView.ViewID;
        Vector3 at = player.transform.position + Vector3.up;
        var afflictions = (Dictionary<Affliction, float>)typeof(MonsterAfflictions)
            .GetField("Until", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        afflictions[Affliction.Burning] = Time.time + 10f;
        ItemHealthPack antidote = Spawn<ItemHealthPack>("Item Health Pack Antidote", at);
        antidote.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.False(MonsterAfflictions.LocalActive(Affliction.Burning));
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
        Assert.Equal(1.3f, controller.overrideSpeedMultiplier);
        Assert.Equal(controller.EnergyStart, controller.EnergyCurrent);
        EngineLoop.Run(8.2f);
        Assert.Equal(1f, controller.overrideSpeedMultiplier);

        ValuableObject vase = Host.SpawnValuable(at + Vector3.right, 1000f);
        ItemHealthPack kit = Spawn<ItemHealthPack>("Item Health Pack Repair Kit", at);
        kit.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.False(kit.itemToggle.toggleState || kit.used);
        Assert.True(kit.physGrabObject.rb.linearVelocity.y > 0f);
        Assert.Contains(Sound.Played, s => s.Sound == kit.soundReject);

        vase.dollarValueCurrent = 400f;
        kit.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.Equal(700f, vase.dollarValueCurrent);
        Assert.False(StatsManager.instance.item.ContainsKey(kit.itemAttributes.instanceName));

        Boot.Level(shop: true);
        ItemHealthPack shopPack = Spawn<ItemHealthPack>("Item Health Pack Antidote", Vector3.up);
        shopPack.itemToggle.ToggleItem(true, id);
        EngineLoop.Step();
        Assert.False(shopPack.used);
    }

    [Theory]
    [InlineData(0, -1, 4.5f)]  // smoke: rank 0
    [InlineData(2, 9, 6.525f)] // glue: rank 3
    public void GrenadeRadiusGrowsWithRankUpToThree(int kind, int rank, float radius) =>
        Assert.Equal(radius, GrenadeRules.Radius((GrenadeKind)kind, rank), 3);

    [Theory]
    [InlineData(5f, 15f, true)]     // a viewer inside is hidden from outside
    [InlineData(4.5f, 5.5f, false)] // within 1.5 m sight is never blocked
    public void SmokeHidesFromInsideButNotUpClose(float ax, float bx, bool hidden) =>
        Assert.Equal(hidden, GrenadeRules.Hides(ax, 0f, 0f, bx, 0f, 0f, 5f, 0f, 0f, 4.5f));

    [Theory]
    [InlineData(1000f, 400f, 700f)]
    [InlineData(1000f, 1200f, 1200f)]
    public void RepairRestoresHalfTheLoss(float original, float current, float expected) =>
        Assert.Equal(expected, ConsumableRules.Repaired(original, current));
}
