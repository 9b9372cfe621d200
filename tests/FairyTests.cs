/*
 * Runs a booted level with one spawned fairy through its whole cycle. It prepares, lifts the one
 * light valuable, carries it off giggling, waits out a cooldown, then flees when a player grabs
 * its load or when it is stunned. A row of decoy valuables it must never take stays in place
 * throughout. The two theories then check the lift and drop rules directly on MonsterRules,
 * without a level.
 */
using System;
using System.Linq;
using IncreaseHardMod.Monsters;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class FairyTests
{
    [Fact]
    public void RegisteredFairyStealsLightLootAndFleesWhenCaught()
    {
        PlayerAvatar player = Boot.Level();
        player.transform.position = new Vector3(-25f, 0f, 25f);
        // Single throws unless the booted level spawned exactly one enemy with a FairyBrain among
        // its children, so the test needs exactly one fairy in the spawn list.
        FairyBrain fairy = EnemyDirector.instance.enemiesSpawned.Select(e => e.GetComponentInChildren<FairyBrain>()).Single(f => f != null);
        PhysGrabObject light = Host.SpawnValuable(new Vector3(0f, 0.2f, -2f), 1000f).GetComponent<PhysGrabObject>();
        // Never taken: heavy, a soul drop, held, in the truck, in a cart, in an armoured cart.
        var decoys = new[] { 5f, 1f, 1f, 1f, 1f, 1f }.Select((m, i) =>
            Host.SpawnValuable(new Vector3(-5f + 2f * i, 0.2f, 1f), 1000f, m).GetComponent<PhysGrabObject>()).ToArray();
        // Decoy index order is 0 heavy (mass 5), 1 soul drop, 2 held by the player, 3 in the
        // truck, 4 in a medium cart, 5 in an armoured cart.
        decoys[1].gameObject.AddComponent<EnemyValuable>();
        decoys[2].playerGrabbing.Add(player.physGrabber);
        decoys[3].roomVolumeCheck.inTruck = true;
        // Each cart sits at x = 2i − 5, which is the decoy's own spawn x (−5 + 2i): 3 for i = 4
        // and 5 for i = 5. Raising the decoy to 0.5 drops it into that cart.
        foreach (var (cart, i) in new[] { ("Item Cart Medium", 4), ("Item Cart Armored", 5) })
        {
            Boot.Spawn(cart, new Vector3(2f * i - 5f, 0f, 1f));
            decoys[i].transform.position = new Vector3(2f * i - 5f, 0.5f, 1f);
        }
        // Steps the engine in 0.05 s ticks until the condition holds or max seconds pass, and
        // returns the time spent. A result of max or more therefore means the pose never came.
        float Until(Func<bool> done, float max)
        {
            float start = Time.time;
            while (!done() && Time.time - start < max) EngineLoop.Step(0.05f);
            return Time.time - start;
        }

        Until(() => fairy.Pose == MonsterPose.Prepare, 20f);
        // The loot's position is recorded when the fairy starts preparing, so the carry distance
        // below is measured from where it was lifted.
        Vector3 takenAt = light.transform.position;
        // From Prepare to Hold must take 0.78–0.9 s, which is about 16 to 18 ticks of 0.05 s.
        Assert.InRange(Until(() => fairy.Pose == MonsterPose.Hold, 3f), 0.78f, 0.9f);
        // Cleared so that the giggle check only sees sounds played during the carry.
        Sound.Played.Clear();
        Assert.InRange(Until(() => fairy.Pose == MonsterPose.Special, 15f), 1.5f, 12f);
        Assert.Contains(Sound.Played, p => p.Sound.Sounds[0].name == "giggle");
        // The loot must end up between 6 and 23 m from where it was taken.
        Assert.InRange(Vector3.Distance(light.transform.position, takenAt), 6f, 23f);
        // 14 s before the next theft, then a player grabbing the loot mid-carry makes it flee.
        Assert.True(Until(() => fairy.Pose == MonsterPose.Prepare, 13.5f) >= 13.5f);
        Until(() => fairy.Pose == MonsterPose.Hold, 20f);
        // Lets it carry for 0.3 s so that the grab lands mid-carry rather than at the lift.
        EngineLoop.Run(0.3f);
        light.playerGrabbing.Add(player.physGrabber);
        EngineLoop.Step();
        Assert.Equal(MonsterPose.Flee, fairy.Pose);
        // The player lets go; it slides to a stop.
        light.playerGrabbing.Clear();
        // Stunned mid-carry, it lets go and flees.
        Until(() => fairy.Pose == MonsterPose.Hold, 30f);
        fairy.GetComponent<Enemy>().StateStunned.Set(2f);
        EngineLoop.Step();
        Assert.Equal(MonsterPose.Flee, fairy.Pose);
        // Decoys start at y 0.2 or 0.5, so staying below 0.6 shows none was ever lifted. The
        // decoy's name is the failure message.
        Assert.All(decoys, d => Assert.True(d.transform.position.y < 0.6f, d.name));
        // The medium-cart decoy must still count as sitting in its cart.
        Assert.True(decoys[4].impactDetector.inCart);
    }

    [Theory]
    [InlineData(2.5f, false, true)] // held, carted and trucked loot: see above
    [InlineData(2.6f, false, false)]
    [InlineData(1f, true, false)]
    public void FairyMayLiftOnlyLightLootOutsideExtraction(float mass, bool inExtraction, bool lifts)
        => Assert.Equal(lifts, MonsterRules.FairyMayLift(mass, false, false, inExtraction, false));

    [Theory]
    [InlineData(12f, 25f, false, false)] // grabbed: see above
    [InlineData(0f, 0f, true, true)]
    [InlineData(12.1f, 0f, false, true)]
    [InlineData(0f, 25.1f, false, true)]
    public void FairyDropsWhenWatchedOrAfterALongCarry(float carried, float moved, bool watched, bool drops)
        => Assert.Equal(drops, MonsterRules.FairyDrops(carried, moved, false, watched));
}
