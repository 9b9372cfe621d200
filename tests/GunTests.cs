/*
 * Exercises the mod's gun items in a booted level. Each test spawns monsters or loot through Host,
 * spawns a gun held still in front of them, fires it with Shoot, and advances time with
 * EngineLoop.Step or Run before reading health, positions or components. ModConfig values are
 * shared static state, so a test that changes one restores it in a finally block. The last two
 * tests feed Photon event payloads and snapshot arrays straight to the receiving code to check
 * which messages it accepts.
 */
using System.Linq;
using ExitGames.Client.Photon;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Networking;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class GunTests
{
    // The registered item in the level, aimed along +z.
    private static ItemGun Gun(string asset, float x = 0f)
    {
        // Steps once after spawning so the item's start-up code runs before ItemGun is read.
        // Targets in these tests sit at x 0 and positive z, in the gun's line.
        GameObject go = Boot.Spawn(asset, new Vector3(x, 0.75f, 0f), still: true);
        EngineLoop.Step();
        return go.GetComponent<ItemGun>();
    }

    /// <summary>
    /// Health defaults to 100, and the damage figures below are read against that.
    /// </summary>
    private static EnemyHealth Monster(float x, float z, int health = 100) => Host.SpawnEnemy(new Vector3(x, 0f, z), health).Enemy.Health;

    [Fact]
    public void PoisonOverFifteenSecondsAndASecondBoltKeepsHalf()
    {
        Boot.Level();
        // With 1000 max health, 30% is 300, which beats the 100 floor, so the full poison dose
        // here is 300 and half of it is 150.
        EnemyHealth m = Monster(0f, 4f, 1000);
        ItemGun gun = Gun("Item Gun Poison Crossbow");
        gun.Shoot();
        EngineLoop.Step();
        Assert.Equal(990, m.healthCurrent); // the bolt's own 10
        EngineLoop.Run(7.5f);
        // After half of the 15 seconds: 990 - 150 = 840, asserted with a margin of 5.
        Assert.InRange(m.healthCurrent, 835, 845); // half of max(100, 30% of 1000)
        gun.Shoot(); // 10, then 300 + half of ~150
        // Tracing the second bolt: 840 - 10 = 830, then the new dose of 300 plus the 75 kept from
        // the first runs out over 16 s, giving 830 - 375 = 455.
        EngineLoop.Run(16f);
        Assert.InRange(m.healthCurrent, 450, 460);
    }

    [Fact]
    public void IceHurtsTwentyOnceAndFreezesPlayers()
    {
        PlayerAvatar me = Boot.Level();
        EnemyHealth m = Monster(0f, 4f);
        ItemGun gun = Gun("Item Gun Ice Pulse");
        gun.Shoot();
        EngineLoop.Run(1f);
        // A second pulse one second later, while the monster is still frozen, does no more damage,
        // so health stays at 100 - 20 = 80.
        gun.Shoot();
        EngineLoop.Step();
        Assert.Equal(80, m.healthCurrent);
        // The first pulse's freeze is still above 2.5 s after the one-second wait and the second
        // pulse.
        Assert.True(m.enemy.FreezeTimer > 2.5f);
        // With the percentage at 200, the handgun's 25 doubles on the frozen monster: 80 - 50 =
        // 30. The finally block puts the default back even if the shot throws.
        ModConfig.IceGunDamagePercent.Value = 200;
        try { Gun("Item Gun Handgun").Shoot(); EngineLoop.Step(); }
        finally { ModConfig.IceGunDamagePercent.Value = 100; }
        Assert.Equal(30, m.healthCurrent); // 25 doubled while frozen
        // Places the local player at x 3, z 4, in the line of a second ice gun spawned at x 3.
        me.transform.position = new Vector3(3f, 0f, 4f);
        Gun("Item Gun Ice Pulse", 3f).Shoot();
        EngineLoop.Step(); // the frozen player's controller is held still
        Assert.Equal(0f, PlayerController.instance.overrideSpeedMultiplier);
    }

    [Theory]
    [InlineData("Net Launcher", 5f)] // NetSeconds
    [InlineData("Sticky", 3f)]
    public void NetAndGluePinAMonsterForTheirTime(string gun, float seconds)
    {
        Boot.Level();
        Enemy m = Monster(0f, 4f).enemy;
        Gun("Item Gun " + gun).Shoot();
        // Go re-sends the enemy toward z 20 before every run, so it is always trying to move and
        // can only stay at z 4 while pinned.
        void Go(float t) { m.NavMeshAgent.SetDestination(new Vector3(0f, 0f, 20f)); EngineLoop.Run(t); }
        // Just before the pin time ends, the enemy is still at z 4, checked to two decimals.
        Go(seconds - 0.2f);
        Assert.Equal(4f, m.transform.position.z, 2);
        Go(0.4f); // the glue clears the path while it holds
        Go(0.3f);
        // By the pin time plus 0.5 s, the hold has lapsed and the enemy has passed z 4.1.
        Assert.True(m.transform.position.z > 4.1f);
        if (gun != "Net Launcher") return;
        Random.InitState(5); // a roll that tears the net free early, about 0.4 s in
        Gun("Item Gun " + gun).Shoot();
        // Records where the second net caught the enemy. Moving 0.3 further within one second only
        // happens if this net broke well before its 5 s.
        float pinned = m.transform.position.z;
        Go(1f);
        Assert.True(m.transform.position.z > pinned + 0.3f);
    }

    [Fact]
    public void StickyPullsHeldLootThatTakesLessDamage()
    {
        PlayerAvatar me = Boot.Level();
        ItemGun gun = Gun("Item Gun Sticky");
        ValuableObject loot = Host.SpawnValuable(new Vector3(0f, 0.75f, 6f), 1000f);
        // Listing the player's grabber on the gun makes it count as held when it fires.
        gun.GetComponent<PhysGrabObject>().playerGrabbing.Add(me.physGrabber);
        gun.Shoot();
        EngineLoop.Step();
        // A z velocity below -1 means the loot at z 6 is moving back toward the gun at z 0.
        Assert.True(loot.GetComponent<Rigidbody>().linearVelocity.z < -1f);
        loot.dollarValueCurrent -= 500f;
        EngineLoop.Step();
        // Of the 500 taken, only 100 stays lost, so the loot ends at 900 of its 1000.
        Assert.Equal(900f, loot.dollarValueCurrent, 1);
    }

    [Fact]
    public void StaffChainsMaxTargetsInRange()
    {
        Boot.Level();
        // Range 12, 3 targets: a chain 4 m apart, and one out of range.
        EnemyHealth[] ms = { Monster(0f, 4f), Monster(0f, 8f), Monster(0f, 12f), Monster(0f, 16f), Monster(-15f, 4f) };
        ItemGun staff = Gun("Item Gun Wizard Staff");
        staff.Shoot();
        EngineLoop.Step();
        // The three chained monsters lose 40 each. The one at z 16 is past the three-target limit,
        // and the one at x -15 is out of range.
        Assert.Equal(new[] { 60, 60, 60, 100, 100 }, ms.Select(m => m.healthCurrent));
        var at = Object.FindObjectsByType<LightningImpact>(FindObjectsSortMode.None).Select(i => i.transform.position);
        // Impact positions sorted by z must equal the centres of the three struck monsters, in
        // chain order.
        Assert.Equal(ms.Take(3).Select(m => m.enemy.CenterTransform.position), at.OrderBy(p => p.z));
        staff.GetComponent<Rigidbody>().isKinematic = false; // dropped, it rests on the floor
        EngineLoop.Run(1f);
        Assert.InRange(staff.transform.position.y, 0f, 0.1f);
    }

    [Fact]
    public void SpritzFiresOnceWithoutFlashThenGoes()
    {
        Boot.Level();
        ItemGun gun = Gun("Item Gun Handgun");
        // SpritzDose turns the handgun into a one-shot: the first Shoot succeeds, the second is
        // refused, and no muzzle flash is counted.
        gun.gameObject.AddComponent<SpritzDose>();
        string name = gun.GetComponent<ItemAttributes>().instanceName;
        Assert.True(StatsManager.instance.item.ContainsKey(name));
        Assert.True(gun.Shoot());
        Assert.False(gun.Shoot());
        Assert.Equal(0, gun.muzzleFlashes);
        EngineLoop.Run(1f);
        // Within a second the instance name leaves StatsManager's item table. The gun is
        // destroyed, which Unity's overloaded == reports as equal to null.
        Assert.False(StatsManager.instance.item.ContainsKey(name));
        Assert.True(gun == null);
    }

    [Fact]
    public void ClientRootsTheMastersTargetOnly()
    {
        Boot.Level();
        Enemy m = Monster(0f, 4f).enemy;
        // The event addresses the enemy by the ViewID of the PhotonView on its EnemyParent, not on
        // the enemy itself.
        int id = m.GetComponentInParent<EnemyParent>().GetComponent<PhotonView>().ViewID;
        // Acts as a non-master client in a room whose master is actor 2.
        PhotonNetwork.InRoom = true;
        PhotonNetwork.IsMasterClient = false;
        PhotonNetwork.MasterClient = new Player(2);
        void Send(int sender, object data) => PhotonNetwork.Deliver(new EventData { Code = StickyRoot.EventCode, Sender = sender, CustomData = data });
        // A full payload is view id, 3 seconds, the current network time and a level key.
        object[] Root(string key) => new object[] { id, 3f, PhotonNetwork.Time, key };
        // Three rejected messages: sender 3 is not the master, "old level" is not the current key,
        // and the two-element array has no time or key. None of them adds a StickyRoot.
        Send(3, Root(ModNetwork.FreezeLevelKey()));
        Send(2, Root("old level"));
        Send(2, new object[] { id, 3f });
        Assert.Null(m.GetComponent<StickyRoot>());
        // Only the master's complete message carrying the current freeze level key roots the
        // enemy.
        Send(2, Root(ModNetwork.FreezeLevelKey()));
        Assert.True(m.GetComponent<StickyRoot>().enabled);
    }

    [Theory]
    [InlineData(0, 2f, 100d)] // id
    [InlineData(5, 11f, 100d)] // over the cap
    [InlineData(5, 2f, 97.9d)] // too old
    [InlineData(5, 2f, double.NaN)]
    public void ReadSnapshotRejects(int id, float s, double sent)
    {
        // Payloads are read at time 100 against key "k". Id 0, 11 seconds, a send 2.1 s old and a
        // NaN send time each fail, and both out values are zeroed on failure.
        Assert.False(PlayerFreezeEffect.ReadSnapshot(new object[] { id, s, sent, "k" }, 100d, "k", out int viewId, out float left));
        Assert.Equal((0, 0f), (viewId, left));
    }
}
