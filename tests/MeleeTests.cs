/*
 * Covers the throwable sickle and the katana, both through live physics and through the pure
 * functions of SickleRules. The throw test gives the player a SickleThrow rank in StatsManager's
 * upgrade table, releases a held sickle at a set velocity, then steps time to watch it fly without
 * gravity, spin, hit once, turn back and land. The katana test counts a swing as the item's Hurt
 * Collider switched on and off, then reads the enemies' health and the battery wear. The theories
 * pin SickleRules.Damage, Thrown and Ends to fixed inputs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IncreaseHardMod.Gear;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class MeleeTests
{
    [Fact]
    public void SickleThrowFliesTurnsBackHurtsOnceAndLands()
    {
        PlayerAvatar player = Boot.Level();
        // Rank 3 for this player's steamID. It yields the 84 damage asserted below, the same
        // figure SickleDamage gives for rank 7.
        StatsManager.instance.playerUpgrades["IHM_ST_SickleThrow"] = new Dictionary<string, int> { [player.steamID] = 3 };
        player = Boot.Level(); // the rank is held across a level change
        player.transform.position = new Vector3(0f, 0f, -4f);
        EnemyHealth enemy = Host.SpawnEnemy(new Vector3(0f, 0.35f, 0f), 500).Enemy.Health;
        PhysGrabObject sickle = Boot.Spawn(SickleRules.Asset, new Vector3(0f, 1.1f, -3f)).GetComponent<PhysGrabObject>();
        EngineLoop.Step();
        void Release(float speed)
        {
            // Holding for one step and then letting go with a z velocity gives the rules a sickle
            // that was held last frame and is free now, at that speed.
            sickle.playerGrabbing.Add(player.physGrabber);
            EngineLoop.Step();
            sickle.playerGrabbing.Clear();
            sickle.rb.velocity = new Vector3(0f, 0f, speed);
            EngineLoop.Step();
        }
        try
        {
            Release(10f);
            // Moving the thrower 25 m along x makes the return flight show up as a positive x
            // velocity.
            player.transform.position = new Vector3(25f, 0f, -4f);
            EngineLoop.Run(0.4f);
            Assert.False(sickle.rb.useGravity);
            // The spin is held at just under 25 in Unity's radians per second while in flight.
            Assert.InRange(sickle.rb.angularVelocity.magnitude, 24.9f, 25f);
            // The enemy at z 0 takes one hit of 84 within the first 0.4 s.
            Assert.Equal(500 - 84, enemy.healthCurrent);
            Assert.True(sickle.rb.velocity.x <= 0.01f);
            EngineLoop.Run(0.3f);
            Assert.True(sickle.rb.velocity.x > 1f); // turned back towards the thrower
            EngineLoop.Run(1.8f);
            Assert.False(sickle.rb.useGravity);
            EngineLoop.Run(0.2f);
            Assert.True(sickle.rb.useGravity); // landed at 2.6 s
            // Health is unchanged after the whole flight, so the single hit is never repeated.
            Assert.Equal(500 - 84, enemy.healthCurrent);
        }
        finally { StatsManager.instance.playerUpgrades.Remove("IHM_ST_SickleThrow"); }

        Release(3f); // a slow drop is no throw
        Assert.True(sickle.rb.useGravity);
        Release(10f);
        sickle.playerGrabbing.Add(player.physGrabber); // caught mid-flight
        EngineLoop.Step();
        Assert.True(sickle.rb.useGravity);

        // Without its whoosh (a missing sound file) a new sickle still flies and lands.
        string cue = ModFiles.Path("Audio", "sickle_throw.wav");
        ((IDictionary)typeof(ItemAudio).GetField("Clips", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Remove("sickle_throw");
        // With the cached clip removed from ItemAudio's private Clips dictionary and the file
        // moved aside, the next sickle cannot load its sound. The finally block moves the file
        // back.
        File.Move(cue, cue + ".away");
        try
        {
            sickle = Boot.Spawn(SickleRules.Asset, new Vector3(25f, 1.1f, -3f)).GetComponent<PhysGrabObject>();
            Release(10f);
            Assert.False(sickle.rb.useGravity);
            EngineLoop.Run(3f);
            Assert.True(sickle.rb.useGravity);
        }
        finally { File.Move(cue + ".away", cue); }
    }

    [Fact]
    public void KatanaCuts150WithRecoveryAndFastWear()
    {
        Boot.Level();
        EnemyHealth enemy = Host.SpawnEnemy(new Vector3(10f, 0f, 10f), 1000).Enemy.Health;
        EnemyHealth side = Host.SpawnEnemy(new Vector3(10.85f, 0f, 10f), 1000).Enemy.Health; // out of the narrow strike
        // A swing is the blade collider enabled for one step, then disabled for one. Swing returns
        // the main enemy's health afterwards.
        int Swing(GameObject item)
        {
            GameObject blade = item.transform.Find("Hurt Collider").gameObject;
            blade.SetActive(true);
            EngineLoop.Step();
            blade.SetActive(false);
            EngineLoop.Step();
            return enemy.healthCurrent;
        }
        GameObject katana = Boot.Spawn("Item Melee Katana", new Vector3(10f, 0.75f, 9.4f), still: true);
        EngineLoop.Step();
        // One cut takes 150: 1000 - 150 = 850.
        Assert.Equal(850, Swing(katana));
        Assert.Equal(850, Swing(katana)); // within the recovery
        EngineLoop.Run(0.9f);
        // Once 0.9 s have passed, the recovery has ended and the next cut lands: 850 - 150 = 700.
        Assert.Equal(700, Swing(katana));
        Assert.Equal(1000, side.healthCurrent);

        GameObject sword = Boot.Spawn("Item Melee Sword", new Vector3(10f, 0.75f, 9.4f), still: true);
        Swing(sword);
        // The sword, from the same spot, reaches the side enemy 0.85 m off for 40, where the
        // katana's strike missed it.
        Assert.Equal(960, side.healthCurrent);
        // After the same swings, the katana's battery is lower than the sword's, even though the
        // sword swung less.
        Assert.True(katana.GetComponent<ItemBattery>().batteryLife < sword.GetComponent<ItemBattery>().batteryLife);
    }

    /// <summary>
    /// Rank -1 gives the base 60, rank 1 adds 8 to make 68, and rank 7 gives the same 84 the throw
    /// test gets from rank 3.
    /// </summary>
    [Theory]
    [InlineData(1, 68)]
    [InlineData(-1, 60)]
    [InlineData(7, 84)]
    public void SickleDamage(int rank, int damage) => Assert.Equal(damage, SickleRules.Damage(rank));

    /// <summary>
    /// Thrown needs the sickle held before, free now and faster than 5: 5.01 counts and 5 does not.
    /// Ends holds within 1.2 of the thrower once 0.55 s have passed (0.5 at 0.54 s is too early,
    /// 1.3 is too far), and always at 2.6 s.
    /// </summary>
    [Theory]
    [InlineData(true, false, 5.01f, 0.54f, 0.5f, true, false)] // a catch only counts after the turn
    [InlineData(true, false, 5f, 0.55f, 1.2f, false, true)]
    [InlineData(false, false, 9f, 0.55f, 1.3f, false, false)]
    [InlineData(true, true, 9f, 2.6f, 99f, false, true)]
    public void SickleThrowAndEnd(bool wasHeld, bool held, float speed, float flight, float distance, bool thrown, bool ends)
    {
        Assert.Equal(thrown, SickleRules.Thrown(wasHeld, held, speed));
        Assert.Equal(ends, SickleRules.Ends(flight, distance));
    }
}
