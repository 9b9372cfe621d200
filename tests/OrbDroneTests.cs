/*
 * Checks the defence orb, the protection orb and the defence drone once they are switched on
 * through ItemToggle. The Spawn helper toggles the item on and steps once, so its effect is
 * running before the test hurts players or breaks loot. Results are read from health, dollar
 * values and battery life.
 */
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class OrbDroneTests
{
    // The registered item in the level, switched on.
    private static GameObject Spawn(string asset, Vector3 at, bool still = false)
    {
        GameObject go = Boot.Spawn(asset, at, still);
        go.GetComponent<ItemToggle>().ToggleItem(true);
        EngineLoop.Step();
        return go;
    }

    [Fact]
    public void DefenceOrbHoversAndKeepsLootValueUntilItsChargeIsSpent()
    {
        PlayerAvatar me = Boot.Level();
        GameObject orb = Spawn("Item Orb Defence", new Vector3(0f, 1.5f, 0f));
        PhysGrabObject grab = orb.GetComponent<PhysGrabObject>();
        grab.playerGrabbing.Add(me.physGrabber);
        EngineLoop.Step();
        grab.playerGrabbing.Clear(); // let go in mid-air
        // Two seconds after being let go at 1.5, the orb is still between 1.3 and 1.6 rather than
        // on the floor.
        EngineLoop.Run(2f);
        Assert.InRange(orb.transform.position.y, 1.3f, 1.6f);

        ValuableObject loot = Host.SpawnValuable(new Vector3(1.5f, 0.2f, 0f), 20000f);
        ValuableObject outside = Host.SpawnValuable(new Vector3(6f, 0.2f, 0f), 20000f);
        EngineLoop.Step();
        // The same 0.3 break costs the loot 6 m away 30% (20000 to 14000), and costs nothing to
        // the loot 1.5 m from the orb.
        foreach (ValuableObject v in new[] { loot, outside }) v.GetComponent<PhysGrabObjectImpactDetector>().Break(0.3f);
        EngineLoop.Step();
        Assert.Equal(20000f, loot.dollarValueCurrent);
        Assert.Equal(14000f, outside.dollarValueCurrent);
        loot.GetComponent<PhysGrabObjectImpactDetector>().Break(0.5f); // 10000 lost, under 4000 left after idling
        EngineLoop.Step();
        float kept = loot.dollarValueCurrent;
        // A 0.5 break would cost 10000. The orb covers what its remaining charge allows, so about
        // 14000 is left.
        Assert.InRange(kept, 13700f, 14000f);
        loot.GetComponent<PhysGrabObjectImpactDetector>().Break(0.2f); // the charge is spent
        EngineLoop.Step();
        // With the charge gone, the 0.2 break takes its full share of the 20000 base: 4000.
        Assert.Equal(kept - 4000f, loot.dollarValueCurrent, 0);
    }

    [Fact]
    public void ProtectionOrbCutsDirectDamageInsideItsFieldOnly()
    {
        PlayerAvatar me = Boot.Level();
        PlayerAvatar far = Host.SpawnPlayer(new Vector3(8f, 0f, 0f), false);
        GameObject orb = Spawn("Item Orb Protection", new Vector3(0f, 1f, -2f), still: true);
        me.playerHealth.Hurt(40, false, 0);
        far.playerHealth.Hurt(40, false, 0);
        // The near player takes 20, half of 40, so health goes from 100 to 80.
        Assert.Equal(80, me.playerHealth.health); // 50% of 40
        // The player 8 m away is outside the field and takes the full 40.
        Assert.Equal(60, far.playerHealth.health);
        Assert.InRange(orb.GetComponent<ItemBattery>().batteryLife, 69f, 70f); // 20 cut x 1.5%
        orb.GetComponent<ItemToggle>().ToggleItem(false);
        me.playerHealth.Hurt(40, false, 0);
        // Switched off, the orb cuts nothing: 80 - 40 = 40.
        Assert.Equal(40, me.playerHealth.health);
    }

    [Fact]
    public void DefenceDroneAbsorbsItsChargeThenDamagePassesAndIdlesNinetySeconds()
    {
        PlayerAvatar me = Boot.Level(), other = Host.SpawnPlayer(new Vector3(2f, 0f, 0f), false);
        GameObject go = Boot.Spawn("Item Drone Defence", new Vector3(0f, 1f, 0f), still: true);
        go.GetComponent<ItemToggle>().ToggleItem(true, me.photonView.ViewID); // it attaches to who switched it on
        EngineLoop.Step();
        PlayerHealth health = me.playerHealth;
        health.Hurt(100, false, 0); // a monster's hit still lands for 1
        // The other player has no drone and takes the full 100, dropping to 0.
        other.playerHealth.Hurt(100, false, 0);
        Assert.Equal((99, 0), (health.health, other.playerHealth.health));
        // All 320 is absorbed by the drone's charge.
        health.Hurt(320, false);
        Assert.Equal(99, health.health);
        health.Hurt(40, false); // ~30 left in the charge
        Assert.Equal(89, health.health);
        // The charge is already gone, so all 30 lands: 89 - 30 = 59.
        health.Hurt(30, false);
        Assert.Equal(59, health.health);

        ItemBattery battery = go.GetComponent<ItemBattery>();
        battery.batteryLife = 100f;
        // From a full battery, 89 s of half-second steps must not drain it to zero.
        EngineLoop.Run(89f, 0.5f);
        Assert.True(battery.batteryLife > 0f);
    }
}
