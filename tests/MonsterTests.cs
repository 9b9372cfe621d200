/*
 * Tests elite monster traits, the dodge skill and the basilisk's crawl under low ceilings.
 * EliteRules.Roll is a fixed function of a view id and a level count, so the first test searches
 * view ids for one that rolls the wanted trait and gives it to a spawned enemy.
 * EliteMonsters.Trait then decides against the run's levelsCompleted. The dodge test presses keys
 * through Input, steps one frame per dodge, and reads the player's rigidbody velocity and the HUD
 * toast. Level counters, ModConfig, upgrade ranks and afflictions are shared state restored in
 * finally blocks.
 */
using System.Linq;
using IncreaseHardMod.Monsters;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class MonsterTests
{
    [Fact]
    public void ElitesRollLateArmourBreaksOnStunAndRegenStopsAtFull()
    {
        Boot.Level();
        RunManager run = RunManager.instance;
        int level = run.levelsCompleted;
        EnemyHealth Elite(EliteTrait trait)
        {
            Enemy e = Host.SpawnEnemy(new Vector3(15f, 0f, 15f), 1000).Enemy;
            // Takes the first of 1000 ids from 1,000,000 whose roll at level 26 is the wanted
            // trait. First throws if none of them matches.
            e.PhotonView.ViewID = Enumerable.Range(1_000_000, 1000).First(id => EliteRules.Roll(id, 26) == trait);
            return e.Health;
        }
        // Hurts for 100 and returns how much health was actually taken.
        int Landed(EnemyHealth h) { int was = h.healthCurrent; h.Hurt(100, default); return was - h.healthCurrent; }
        EnemyHealth armored = Elite(EliteTrait.Armored), regen = Elite(EliteTrait.Regenerating);
        try
        {
            // At 15 levels completed no trait applies; at 26 the rolled trait does.
            run.levelsCompleted = 15;
            Assert.Equal(EliteTrait.None, EliteMonsters.Trait(armored.enemy));
            run.levelsCompleted = 26;
            Assert.Equal(EliteTrait.Armored, EliteMonsters.Trait(armored.enemy));
            // With elites disabled the full 100 lands. Enabled, the armour cuts it to 70.
            ModConfig.EliteMonstersEnabled.Value = false;
            Assert.Equal(100, Landed(armored));
            ModConfig.EliteMonstersEnabled.Value = true;
            Assert.Equal(70, Landed(armored));
            // A 0.1 s stun leaves the armour in place; a 0.2 s stun breaks it, and the next hit
            // lands in full.
            armored.enemy.StateStunned.Set(0.1f);
            Assert.Equal(70, Landed(armored));
            armored.enemy.StateStunned.Set(0.2f);
            Assert.Equal(100, Landed(armored));

            // After losing 100, the monster regains nothing for 4.9 s and a few points by 5.4 s.
            // After 8 s more it is at 1000 and goes no higher.
            Landed(regen);
            EngineLoop.Run(4.9f);
            Assert.Equal(900, regen.healthCurrent);
            EngineLoop.Run(0.5f);
            Assert.InRange(regen.healthCurrent, 901, 910);
            EngineLoop.Run(8f);
            Assert.Equal(1000, regen.healthCurrent);
        }
        finally { run.levelsCompleted = level; ModConfig.EliteMonstersEnabled.Value = true; }
    }

    [Fact]
    public void EliteRollIsAboutFortyPercentAtTwentySixAndRerollsPerLevel()
    {
        var ids = Enumerable.Range(1, 20000);
        var rolls = ids.Select(id => EliteRules.Roll(id, 26)).ToArray();
        // Over 20000 ids at level 26, between 38% and 42% roll a trait. The rolls take four
        // distinct values, None among them.
        Assert.InRange(rolls.Count(t => t != EliteTrait.None), 7600, 8400);
        Assert.Equal(4, rolls.Distinct().Count());
        // The same ids at level 27 give a different set of rolls.
        Assert.NotEqual(rolls, ids.Select(id => EliteRules.Roll(id, 27)));
        // View id 0 rolls None at level 26.
        Assert.Equal(EliteTrait.None, EliteRules.Roll(0, 26));
    }

    /// <summary>
    /// The chance is 0.10 at 16 levels and 0.40 at 40, compared to four decimals.
    /// </summary>
    [Theory]
    [InlineData(16, 0.10f)]
    [InlineData(40, 0.40f)]
    public void EliteChanceStartsAtSixteenAndCapsAtForty(int levels, float chance)
        => Assert.Equal(chance, EliteRules.Chance(levels), 4);

    [Fact]
    public void DodgeKeyPushesSidewaysAndToastsTheCooldown()
    {
        PlayerAvatar player = Boot.Level();
        Rigidbody rb = PlayerController.instance.rb;
        var afflicted = Boot.Afflictions;
        // Clears input, presses the given keys plus LeftAlt, zeroes the velocity and steps once,
        // so the returned velocity is only what the dodge added.
        Vector3 Dodge(params KeyCode[] held)
        {
            Input.Reset();
            foreach (KeyCode k in held.Append(KeyCode.LeftAlt)) Input.Press(k);
            rb.velocity = Vector3.zero;
            EngineLoop.Step();
            return rb.velocity;
        }
        string Toast() { EngineLoop.Step(); return string.Join("|", HUDCanvas.instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(l => l.text).Where(t => t.StartsWith("DODGE"))); }
        // Without a DodgeRoll rank, LeftAlt does nothing.
        Assert.Equal(0f, Dodge().x, 3);
        var ranks = StatsManager.instance.playerUpgrades;
        ranks[Skills.SkillCatalog.DodgeRoll] = new() { [player.steamID] = 1 };
        try
        {
            // Active text input blocks the dodge.
            SemiFunc.textInputActive = true;
            Assert.Equal(0f, Dodge().x, 3);
            SemiFunc.textInputActive = false;
            // A Petrified entry expiring a second from now also blocks it.
            afflicted[Affliction.Petrified] = Time.time + 1f;
            Assert.Equal(0f, Dodge().x, 3);
            afflicted.Clear();

            Vector3 push = Dodge(KeyCode.A);
            // Holding A dodges to the left at 7.5, with a lift of 1.2 to 1.5.
            Assert.Equal(-7.5f, push.x, 2);
            Assert.InRange(push.y, 1.2f, 1.5f);
            Assert.Equal("DODGE", Toast());
            EngineLoop.Run(5.7f);
            Assert.Equal(0f, rb.velocity.x, 3); // the slide has stopped
            Assert.Equal(0f, Dodge().x, 3);
            // At rank 1, the cooldown still has a fraction of a second left after 5.7 s. The toast
            // rounds it up to one second, and 0.3 s more lets the next dodge fire.
            Assert.Equal("DODGE: 1 S", Toast());
            EngineLoop.Run(0.3f);
            // With no direction key held, the dodge goes right at +7.5.
            Assert.Equal(7.5f, Dodge().x, 2);
        }
        finally { ranks.Remove(Skills.SkillCatalog.DodgeRoll); SemiFunc.textInputActive = false; afflicted.Clear(); }
    }

    /// <summary>
    /// Rank 2 waits 4.5 s and rank 3 waits 3 s, 1.5 s less per rank.
    /// </summary>
    [Theory]
    [InlineData(2, 4.5f)]
    [InlineData(3, 3f)]
    public void DodgeCooldownShortensWithRank(int rank, float seconds) => Assert.Equal(seconds, MonsterRules.DodgeCooldown(rank));

    [Theory]
    [InlineData("wait")]
    [InlineData("open")]
    [InlineData("blocked")]
    [InlineData("step")]
    public void BasiliskSteersUnderALowCeilingAndReleases(string release)
    {
        Boot.Level();
        GameObject Cube(float y, float z, Vector3 size) => Content.Cube(null, "Block", new Vector3(20f, y, z), size, null, true);
        // The ledge's top is at 0.16, spanning z 18 to 26. The ceiling's underside is at 2.2,
        // spanning z 19 to 25. Together they form the low passage the enemy stands in.
        GameObject ledge = Cube(0.08f, 22f, new Vector3(2f, 0.16f, 8f)), ceiling = Cube(2.3f, 22f, new Vector3(3f, 0.2f, 6f));
        Enemy enemy = Host.SpawnEnemy(new Vector3(20f, 0.16f, 20f)).Enemy;
        EngineLoop.Step();
        Transform original = enemy.Rigidbody.followTarget;
        var goal = new Vector3(20f, 0f, 30f);
        // TryMove toward a goal further along z steers by moving the rigidbody's follow target,
        // here to z 20.6, 0.6 ahead of the enemy.
        Assert.True(BasiliskCrawl.TryMove(enemy, goal, 2f));
        Assert.Equal(20.6f, enemy.Rigidbody.followTarget.position.z, 1);
        // The passage ends in four ways: waiting 0.2 s, removing the ceiling, walling off the way
        // ahead, or moving the ledge 5 m back. In the last three cases TryMove itself returns
        // false.
        if (release == "wait") EngineLoop.Run(0.2f);
        else
        {
            if (release == "open") Object.DestroyImmediate(ceiling);
            if (release == "blocked") Cube(1f, 22f, new Vector3(2f, 1.2f, 0.2f));
            if (release == "step") ledge.transform.position += Vector3.back * 5f;
            Assert.False(BasiliskCrawl.TryMove(enemy, goal, 2f));
        }
        // Every way out hands back the follow target the enemy had before steering began.
        Assert.Same(original, enemy.Rigidbody.followTarget);
        if (release != "wait") return;
        EngineLoop.Run(0.5f); // settled on the floor after the release, it crawls again
        Transform chased = new GameObject("Chased").transform;
        enemy.Rigidbody.followTarget = chased;
        Assert.True(BasiliskCrawl.TryMove(enemy, goal, 2f));
        EngineLoop.Run(0.2f); // and hands back the target it had then
        // After a later crawl, the target restored is the one set just before it, not the one
        // captured at the start.
        Assert.Same(chased, enemy.Rigidbody.followTarget);
    }
}
