/*
 * Checks the mod's gear against a booted game. Each new shop item gets its display name, rounded
 * price range and stock limits, and each new gun has battery drain settings plus a matching log
 * line. The flame cart must lift the camera and burn enemies only while pushed by its handle, and
 * the armoured cart must keep its load's value. Rebuild reruns the one-time gear build with chosen
 * vanilla donors removed, showing which donor each clone copies and that a missing donor drops
 * only its own items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using IncreaseHardMod.Gear;
using REPOLib.Modules;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class GearShopTests
{
    [Fact]
    public void EveryItemIsListedAtHalfPriceWithItsLimits()
    {
        Boot.Game();
        var items = StatsManager.instance.itemDictionary;
        // Each tuple holds the item key suffix, the expected display name, and the rounded minimum
        // and maximum value. Every item must also allow 3 owned and 1 in the shop, except health
        // packs, which allow 2 in the shop.
        foreach (var (name, display, min, max) in new (string, string, float, float)[]
        {
            ("Orb Defence", "Defence Orb", 9500, 12000), ("Orb Protection", "Protection Orb", 5500, 7500),
            ("Drone Defence", "Defence Drone", 5500, 7500), ("Gun Poison Crossbow", "Poison Crossbow", 9500, 12000),
            ("Gun Ice Pulse", "Pulse Ice Pistol", 5500, 7500), ("Gun Net Launcher", "Net Launcher", 7000, 9000),
            ("Gun Sticky", "Sticky Pistol", 4500, 5000), ("Gun Wizard Staff", "Wizard Staff", 10000, 13000),
            ("Grenade Decoy", "Decoy Grenade", 500, 650), ("Grenade Smoke", "Smoke Grenade", 750, 950),
            ("Grenade Cryo", "Cryo Grenade", 1200, 1500), ("Grenade Glue", "Glue Grenade", 800, 1000),
            ("Health Pack Antidote", "Antidote", 1000, 1500), ("Health Pack Adrenaline", "Adrenaline Shot", 1300, 1950),
            ("Health Pack Repair Kit", "Repair Kit", 1500, 2250), ("Cart Flamethrower", "Flamethrower C.A.R.T.", 15000, 18750),
            ("Cart Armored", "Armored C.A.R.T.", 6000, 7500), ("Melee Katana", "Katana", 6750, 8100),
            ("Melee Boomerang Sickle", "Boomerang Sickle", 5500, 6600),
        })
        {
            Item item = items["Item " + name];
            // Rounding the floats before comparing keeps tiny float drift in valueMin or valueMax
            // from failing an exact equality.
            Assert.Equal((display, min, max, 3, name.StartsWith("Health") ? 2 : 1), (item.itemName, System.MathF.Round(item.value.valueMin),
                System.MathF.Round(item.value.valueMax), item.maxAmount, item.maxAmountInShop));
        }
        foreach (string gun in new[] { "Poison Crossbow", "Ice Pulse", "Net Launcher", "Sticky" })
        {
            GameObject prefab = items["Item Gun " + gun].prefab.Prefab;
            var (g, bars) = (prefab.GetComponent<ItemGun>(), prefab.GetComponent<ItemBattery>().batteryBars);
            // Each gun drains one whole bar per shot. Its build must also have logged a line
            // naming the gun and its prefab's bar count followed by "shot(s) per".
            Assert.True(g.batteryDrainFullBar && g.batteryDrainFullBars == 1);
            Assert.Contains(ManualLogSource.History, l => l.Contains($"{gun}: {bars} shot(s) per"));
        }
    }

    [Fact]
    public void PushingTheFlameCartByItsHandleLiftsTheView()
    {
        PlayerAvatar player = Boot.Level();
        GameObject cart = Boot.Spawn(FlameCartItem.AssetName, player.transform.position + Vector3.forward * 2f, still: true);
        EnemyHealth front = Host.SpawnEnemy(new Vector3(0f, 0f, -0.4f)).Enemy.Health, beside = Host.SpawnEnemy(new Vector3(2f, 0f, -2f)).Enemy.Health;
        StatsManager.instance.playerUpgrades["IHM_ST_FlameCartDamage"] = new Dictionary<string, int> { [player.steamID] = 2 };
        Transform camera = CameraPosition.instance.transform;
        float rest = camera.localPosition.y;
        // Runs the engine for the given seconds and returns the camera's height above its resting
        // height, so each call measures the lift after that run.
        float Lift(float seconds) { EngineLoop.Run(seconds); return camera.localPosition.y - rest; }
        PhysGrabber grabber = player.physGrabber;
        (grabber.grabbed, grabber.grabbedPhysGrabObject, grabber.physGrabPoint) = (true, cart.GetComponent<PhysGrabObject>(), cart.transform);
        Assert.Equal(0f, Lift(0.4f)); // held, but not by the handle
        grabber.physGrabPoint = cart.transform.Find("Handle");
        Assert.InRange(Lift(0.1f), 0.1f, 0.5f);
        // After 0.4 s on the handle the lift has settled at 0.6, to three decimals.
        Assert.Equal(0.6f, Lift(0.3f), 3);
        player.isCrouching = true;
        // Crouching brings the settled lift down to 0.36.
        Assert.Equal(0.36f, Lift(0.3f), 3);
        player.isCrouching = false; // a ceiling just above the camera:
        Content.Cube(null, "Ceiling", camera.position + Vector3.up * 0.14f, new Vector3(2f, 0.2f, 2f), Content.Lit(Color.gray), true);
        // With a ceiling cube placed just above the camera, the lift stays between 0.1 and 0.3
        // instead of 0.6.
        Assert.InRange(Lift(0.4f), 0.1f, 0.3f);
        grabber.grabbed = false;
        // Letting go lowers the view gradually: it is still partly up after 0.06 s and back at
        // rest after another 0.3 s.
        Assert.InRange(Lift(0.06f), 0.01f, 0.25f);
        Assert.Equal(0f, Lift(0.3f), 3);
        ItemBattery battery = cart.GetComponent<ItemBattery>();
        // Burnt while pushed by the handle: 6 ticks of 4 + rank 2, each taking 1% charge; none beside, none after.
        Assert.Equal((64, 100, 94f), (front.healthCurrent, beside.healthCurrent, battery.batteryLife));
        (battery.batteryLife, grabber.grabbed) = (0f, true);
        EngineLoop.Run(0.3f);
        Assert.Equal(64, front.healthCurrent); // no charge, no flame
        // The upgrade rank is removed so later tests do not see rank 2 for this player.
        StatsManager.instance.playerUpgrades.Remove("IHM_ST_FlameCartDamage");
    }

    [Fact]
    public void ArmouredCartKeepsItsLoadsValue()
    {
        Boot.Level();
        // Two carts, each with its own load.
        ValuableObject Loaded(float x) { Boot.Spawn(CustomCarts.ArmoredAssetName, new Vector3(x, 0f, 5f)); return Host.SpawnValuable(new Vector3(x, 0.35f, 5f), 1000f); }
        ValuableObject inside = Loaded(5f), other = Loaded(-5f), outside = Host.SpawnValuable(new Vector3(8f, 0.2f, 5f), 1000f);
        // A 0.3 s run lets the loads settle into their carts before any value changes.
        EngineLoop.Run(0.3f);
        inside.dollarValueCurrent = other.dollarValueCurrent = outside.dollarValueCurrent = 600f;
        EngineLoop.Step();
        // In one step, both carted loads return to their 1000 while the loose valuable keeps the
        // lowered 600.
        Assert.Equal((1000f, 1000f, 600f), (inside.dollarValueCurrent, other.dollarValueCurrent, outside.dollarValueCurrent));
        // InArmoredCart must be true only for a detector in an armoured cart, and false for null.
        Assert.Equal((true, false, false), (CustomCarts.InArmoredCart(inside.GetComponent<PhysGrabObjectImpactDetector>()),
            CustomCarts.InArmoredCart(outside.GetComponent<PhysGrabObjectImpactDetector>()), CustomCarts.InArmoredCart(null)));
    }

    // BuildOnce again, as the loaded plug-in would, over the game's items less the removed ones.
    private static Dictionary<string, Item> Rebuild(string removed, bool gear = true)
    {
        Boot.Game();
        var items = StatsManager.instance.itemDictionary;
        // A copy of the item dictionary taken before anything is removed; the finally block writes
        // every entry back.
        var saved = new Dictionary<string, Item>(items);
        var registered = Items.RegisteredItems.ToList();
        // The private static _built flag guards BuildOnce. Setting it false lets the build run
        // again here, and the finally block sets it back to true.
        FieldInfo built = typeof(GearItems).GetField("_built", BindingFlags.Static | BindingFlags.NonPublic)!;
        try
        {
            // Removes every clone from the earlier build plus the named donors. With removed = ""
            // the split gives one empty name, whose Remove just finds nothing.
            foreach (string name in registered.Select(i => i.name).Concat(removed.Split(','))) items.Remove(name);
            Items.RegisteredItems.Clear();
            ModConfig.GearEnabled.Value = gear;
            built.SetValue(null, false);
            GearItems.BuildOnce();
            // Only items registered by this build are returned, keyed by name; ToDictionary would
            // throw on two items with one name.
            return Items.RegisteredItems.ToDictionary(i => i.name);
        }
        finally
        {
            // Runs even when the build throws, restoring the config value, the flag, the
            // registered list and the item dictionary so later tests see the booted game.
            ModConfig.GearEnabled.Value = true;
            built.SetValue(null, true);
            Items.RegisteredItems.Clear();
            Items.RegisteredItems.AddRange(registered);
            foreach (var kv in saved) items[kv.Key] = kv.Value;
        }
    }

    [Theory]
    [InlineData("", "Handgun")]
    [InlineData("Item Gun Handgun", "Shockwave")] // the revolver is passed over
    [InlineData("Item Gun Handgun,Item Gun Shockwave", "Revolver")] // a passed-over gun beats none
    public void GunsCloneThePreferredOrFirstPlainGun(string removed, string donor)
    {
        // The bullet's line material keeps the donor gun's name, which shows which vanilla gun the
        // crossbow was cloned from.
        GameObject bullet = Rebuild(removed)["Item Gun Poison Crossbow"].prefab.Prefab.GetComponent<ItemGun>().bulletPrefab;
        Assert.Equal($"Item Gun {donor} Bullet Line", bullet.GetComponent<LineRenderer>().sharedMaterial.name);
    }

    [Theory]
    [InlineData("Item Orb Indestructible,Item Orb Zero Gravity", "Item Orb Defence,Item Orb Protection", "No vanilla orb found")]
    [InlineData("Item Drone Battery", "Item Drone Defence", "No vanilla drone found")]
    [InlineData("Item Melee Sword", "Item Melee Katana,Item Melee Boomerang Sickle", "Katana disabled")]
    [InlineData("Item Gun Revolver", "", "Wizard Staff uses a fallback price")]
    public void AMissingDonorWarnsAndDropsOnlyItsItems(string removed, string missing, string warning)
    {
        // A full build first collects every clone name. The rebuild with donors removed must then
        // hold exactly those names minus the listed missing items, and "" splits to one empty name
        // that removes nothing.
        var all = Rebuild("").Keys;
        var built = Rebuild(removed);
        Assert.Contains(ManualLogSource.History, l => l.Contains(warning));
        Assert.Equal(all.Except(missing.Split(',')).Order(), built.Keys.Order());
        // With the revolver removed, the staff still builds, with a fallback minimum of 4500.
        if (missing == "") Assert.Equal(4500f, built["Item Gun Wizard Staff"].value.valueMin);
    }

    [Fact]
    public void GearDisabledBuildsNothing() => Assert.Empty(Rebuild("", gear: false));
}
