/*
 * Tests shop stocking: prices scaled by player count, extra shelf racks and the items placed on
 * them by the host, the layout event a client uses to build the same racks, the fallback when
 * stocking throws, and which item volumes fit which pads. OpenShop fakes a two-player room with
 * this process as host or client, starts the shop level, and returns only the log lines written
 * during it, so tests can assert on the stocking summary. Layout delivers a rack layout event from
 * a given sender and steps once. Racks finds rack transforms by their "IHM Shop" name prefix,
 * sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using IncreaseHardMod.Patches.Effects;
using IncreaseHardMod.Upgrades;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using UnityEngine;
using static SemiFunc.itemVolume;
using Object = UnityEngine.Object;

namespace IncreaseHardMod.Tests;

public class ShopTests
{
    static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    static Transform[] Racks => All<Transform>().Where(t => t.name.StartsWith("IHM Shop")).OrderBy(t => t.name).ToArray();
    static Dictionary<string, Item> Items => StatsManager.instance.itemDictionary;

    static string OpenShop(bool client = false)
    {
        // Remembers the log length so only the lines from this shop start are returned.
        int logs = ManualLogSource.History.Count;
        (PhotonNetwork.InRoom, PhotonNetwork.IsMasterClient) = (true, !client);
        PhotonNetwork.CurrentRoom = new Room { PlayerCount = 2 };
        PhotonNetwork.MasterClient = new Player(client ? 2 : 1);
        Host.StartLevel(true);
        EngineLoop.Step();
        return string.Join("\n", ManualLogSource.History.Skip(logs));
    }

    static void Layout(object data, int sender = 2)
    {
        PhotonNetwork.Deliver(new EventData { Code = UpgradeShelfRack.EventCode, Sender = sender, CustomData = data });
        EngineLoop.Step();
    }

    /// <summary>
    /// A 7000 item is priced 11 with 6 players. With 4 players it stays at 7 and only the game's
    /// own RPC is sent. Either way, the last RPC goes to Others carrying the final price.
    /// </summary>
    [Theory]
    [InlineData(6, "Item Gun Handgun", 11, 2)]
    [InlineData(4, "Item Gun Handgun", 7, 1)] // the game's own GetValueRPC only
    public void ShopPriceScalesWithPlayersAndGoesToClients(int players, string asset, int price, int rpcs)
    {
        Boot.Game();
        OpenShop();
        for (int i = 1; i < players; i++) Host.SpawnPlayer(new Vector3(i, 0f, -6f), false);
        Item item = Object.Instantiate(Items[asset]);
        // A fresh Value with equal min and max removes any randomness from the base price.
        item.value = ScriptableObject.CreateInstance<Value>();
        item.value.valueMin = item.value.valueMax = 7000f;
        var attr = Object.Instantiate(item.prefab.Prefab).GetComponent<ItemAttributes>();
        attr.item = item;
        EngineLoop.Step();
        var sent = PhotonView.SentRpcs.Where(r => r.Method == "GetValueRPC" && r.View == attr.photonView).ToList();
        Assert.Equal((price, rpcs, RpcTarget.Others, price), (attr.value, sent.Count, sent[^1].Target, (int)sent[^1].Args[0]));
    }

    [Fact]
    public void HostStocksTheShopAndAClientBuildsTheSameCopies()
    {
        Boot.Game();
        // Run stats of 2 extra racks and 5 crystal stock feed the stocking. They are removed
        // afterwards so other tests start without them.
        var (stats, crystal) = (StatsManager.instance.runStats, Items["Item Power Crystal"]);
        (stats["IHM_ShelfRack"], stats["IHM_CrystalStock"]) = (2, 5);
        Random.InitState(8); // the attic pad rolls its one in three
        string log;
        try { log = OpenShop(); }
        finally { stats.Remove("IHM_ShelfRack"); stats.Remove("IHM_CrystalStock"); }
        Assert.Contains("2/6 placed (2 stand", log);
        Assert.Contains("10/10 items, 2/5 consumables, 5/5 upgrades, 2/2 health packs on 20 slot(s) (2 on a bigger", log);
        // On the north wall, clear of its source, with an upgrade on its pads.
        Assert.True(Mathf.Abs(Racks[1].position.z - 7.9f) < 0.05f && Mathf.Abs(Racks[1].position.x) >= 2f);
        var spawned = All<ItemAttributes>();
        Assert.Contains(spawned, a => a.item.itemType == SemiFunc.itemType.item_upgrade && Mathf.Abs(a.transform.position.x - Racks[1].position.x) < 1f);
        // Both crystal pads filled, where the game's own pool holds one crystal.
        Assert.Equal(crystal.maxAmountInShop + 1, spawned.Count(a => a.item == crystal));
        Assert.Contains(spawned, a => a.item.itemType == SemiFunc.itemType.orb && a.transform.position.x < -6f); // the attic's secret
        // No ItemVolume pads are left in the scene after stocking.
        Assert.Empty(All<ItemVolume>());

        // Replays the host's last raised layout to a new shop opened as a client.
        object layout = PhotonNetwork.RaisedEvents.Last(e => e.Code == UpgradeShelfRack.EventCode).Content;
        var built = Racks.Select(r => r.position).ToList();
        UpgradeShelfRack.HostBegin();
        OpenShop(client: true);
        // While the level is not yet generated, the client holds the layout and builds nothing.
        // Setting Generated builds racks at the host's exact positions.
        LevelGenerator.Instance.Generated = false;
        Layout(layout);
        Assert.Empty(Racks);
        LevelGenerator.Instance.Generated = true;
        EngineLoop.Step();
        Assert.Equal(built, Racks.Select(r => r.position));
    }

    [Fact]
    public void StockingErrorFallsBackToTheNativePopulationAlone()
    {
        Boot.Game();
        var shop = ShopManager.instance;
        Transform helper = shop.itemRotateHelper;
        shop.itemRotateHelper = null; // placing the first leftover throws
        try { Assert.Contains("Stocking fell back to native", OpenShop()); }
        finally { shop.itemRotateHelper = helper; }
        // One item a pad: nothing the failed pass queued is spawned too.
        foreach (var v in All<ItemVolume>())
            Assert.True(All<ItemAttributes>().Count(a => (a.transform.position - v.transform.position).magnitude < 0.25f) <= 1);
    }

    /// <summary>
    /// Fits compares an item's volume with a pad's: large fits large_high but not medium, and
    /// large_plus does not fit large_wide.
    /// </summary>
    [Theory]
    [InlineData(large, medium, false)]
    [InlineData(large, large_high, true)]
    [InlineData(large_plus, large_wide, false)]
    public void Fits(SemiFunc.itemVolume item, SemiFunc.itemVolume slot, bool fits) =>
        Assert.Equal(fits, TruckItemSlotsPatch.Fits(item, slot));

    [Fact]
    public void StockingFillsExactPadsFirstThenLeftoversOnBiggerOnes()
    {
        Boot.Level(true);
        var shop = ShopManager.instance;
        string[] names = { "Item Grenade Stun", "Item Gun Handgun", "Item Health Pack Small" };
        shop.potentialItems = names.Take(2).Select(n => Items[n]).ToList();
        shop.potentialItemHealthPacks = new List<Item> { Items[names[2]] };
        // Three pads: large at x 0, medium at x 1 and large_plus at x 2.
        foreach (var (kind, x) in new[] { (large, 0f), (medium, 1f), (large_plus, 2f) })
        {
            var pad = new GameObject("Pad").AddComponent<ItemVolume>();
            (pad.itemVolume, pad.transform.position) = (kind, new Vector3(x, 0f, 0f));
            shop.itemVolumes.Add(pad);
        }
        var spawns = new List<PunManager.ItemSpawn>();
        // ShopPopulateItemVolumes fills the given list with spawns. The result is sorted before
        // the comparison, so placement order does not matter.
        PunManager.instance.ShopPopulateItemVolumes(spawns);
        // The gun on its pad, then the grenade on the first bigger free one; the health pack on none.
        Assert.Equal(new[] { (0f, names[0]), (1f, names[1]) }, spawns.Select(s => (s.position.x, s.prefab.Prefab.name)).Order());
    }

    [Theory]
    [InlineData("ok", 2)]
    [InlineData("sender", 1)]
    [InlineData("shape", 1)]
    [InlineData("nan", 1)]
    public void ClientIgnoresForeignOrMalformedLayouts(string change, int racks)
    {
        Boot.Game();
        UpgradeShelfRack.HostBegin();
        OpenShop(client: true);
        // A layout is a names array plus seven floats per rack. Here rack i differs only in its
        // fourth float, 2.5 × i.
        object[] Copies(int n) => new object[] { Enumerable.Repeat("Upgrade Shelf", n).ToArray(),
            Enumerable.Range(1, n).SelectMany(i => new[] { 0f, 0f, 7.9f, 2.5f * i, 0f, 7.9f, 0f }).ToArray() };
        // A valid one-rack layout arrives first, so a rejected second message leaves one rack and
        // an accepted one leaves two.
        Layout(Copies(1));
        object[] two = Copies(2);
        // The NaN goes into the fifth float of the first rack.
        if (change == "nan") ((float[])two[1])[4] = float.NaN;
        // "shape" drops the float array, and "sender" sends from actor 3 instead of the master,
        // actor 2.
        Layout(change == "shape" ? two[..1] : two, change == "sender" ? 3 : 2);
        Assert.Equal(racks, Racks.Length);
    }
}
