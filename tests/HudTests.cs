using System.Linq;
using BepInEx.Logging;
using IncreaseHardMod.Hud;
using Photon.Pun;
using Photon.Realtime;
using StandIn;
using TMPro;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class HudTests
{
    // The host's HUD canvas for one test; removed after, so other tests see the canvas-less game.
    private static void WithHud(System.Action body)
    {
        Host.BuildHud();
        try { EngineLoop.Step(); body(); }
        finally { Object.DestroyImmediate(Host.Hud); Host.Hud = null; }
    }

    // Shown texts, top line first.
    private static string Texts(string panel) => string.Join("|", Host.Hud.transform.Find(panel).GetComponentsInChildren<TextMeshProUGUI>()
        .OrderBy(t => -((RectTransform)t.transform.parent).anchoredPosition.y).Select(t => t.text));

    [Fact]
    public void ShoppingListMergesByNameAndComparesTotalWithMoney() { Boot.Level(shop: true); WithHud(() =>
    {
        ShopManager shop = ShopManager.instance;
        void Add(string asset, int value)
        {
            var a = new GameObject(asset).AddComponent<ItemAttributes>();
            a.item = StatsManager.instance.itemDictionary[asset];
            EngineLoop.Step(); // the shop prices it on Start
            a.value = value;
            shop.shoppingList.Add(a);
        }
        Add("Item Gun Handgun", 10); Add("Item Health Pack Small", 3); Add("Item Gun Handgun", 12);
        shop.totalCurrency = 20;
        EngineLoop.Step();
        GameObject panel = Host.Hud.transform.Find("IHM List shopping").gameObject;
        TextMeshProUGUI footer = panel.transform.Find("Footer").GetComponentInChildren<TextMeshProUGUI>();
        Assert.Equal(Vector2.one, ((RectTransform)panel.transform).anchorMin);
        Assert.Equal("SHOPPING LIST|2x Handgun|$22K|1x Small Health Pack|$3K|TOTAL  $25K / $20K", Texts(panel.name));
        Color low = footer.color;
        shop.totalCurrency = 30;
        EngineLoop.Step();
        Assert.Equal((HudStyle.Bad, HudStyle.Good), (low, footer.color));

        // Hidden with the menu open, with an empty list, and outside the shop.
        var menu = new GameObject("Menu").AddComponent<MenuManager>();
        menu.currentMenuPage = menu.gameObject.AddComponent<MenuPage>();
        EngineLoop.Step();
        Assert.False(panel.activeSelf);
        Object.DestroyImmediate(menu.gameObject);
        EngineLoop.Step();
        Assert.True(panel.activeSelf);
        shop.shoppingList.RemoveAt(0);
        Host.StartLevel();
        EngineLoop.Step();
        Assert.False(panel.activeSelf);
        shop.shoppingList.Clear();
        Host.StartLevel(shop: true);
        EngineLoop.Step();
        Assert.False(panel.activeSelf);
    }); }

    [Fact]
    public void ServerInfoReadsTheConnectionOnTheCanvasOrTheGuiCard()
    {
        Boot.Level();
        PhotonNetwork.InRoom = PhotonNetwork.IsConnected = true;
        PhotonNetwork.IsMasterClient = false;
        (PhotonNetwork.CloudRegion, PhotonNetwork.Ping, PhotonNetwork.NetworkClientState) = ("eu", 42, ClientState.Joined);
        PhotonNetwork.CurrentRoom = new Room { Name = "Den", PlayerCount = 3, MaxPlayers = 6 };
        try
        {
            EngineLoop.Step();
            Assert.Contains("SERVER|State: Joined|Region: eu|Ping: 42 ms|Room: Den|Players: 3/6|You are: CLIENT",
                string.Join("|", GUI.Drawn.Select(l => l.text).Distinct()));
            WithHud(() =>
            {
                Assert.DoesNotContain(GUI.Drawn, l => l.text == "SERVER");
                Assert.Equal("SERVER: Joined | CLIENT\neu | 42 ms | 3/6 players\nROOM: Den", Texts("IHM_ServerInfo"));
            });
        }
        finally { PhotonNetwork.Reset(); }
    }

    private static string? _a, _b;
    private static bool _throw;
    private static VitalsReading Read(string? v) => v == null ? VitalsReading.Hidden : new VitalsReading(v, "9");

    [Fact]
    public void VitalsRowsCloneEnergyStackByOrderAndCloseGaps() { Boot.Level(); WithHud(() =>
    {
        HudVitals.Register(new VitalsRowSpec { Id = "test.b", Order = 2, Read = () => Read(_b) });
        HudVitals.Register(new VitalsRowSpec { Id = "test.a", Order = 1, Read = () => Read(_a) });
        HudVitals.Register(new VitalsRowSpec { Id = "test.bad", Read = () => _throw ? throw new System.Exception("boom") : default });
        try
        {
            Transform energy = EnergyUI.instance.transform;
            Transform Row(string id) => energy.Find("IHM Vitals " + id);
            (float, float) Ys() => (Row("test.a").localPosition.y, Row("test.b").localPosition.y);
            (_a, _b, _throw) = ("5", "7", true);
            EngineLoop.Run(0.1f);
            Assert.Equal((-40f, -80f), Ys());
            Assert.Equal(("5", "<b><color=#FFFFFF>/</color></b>9"), (Row("test.a").GetComponent<TextMeshProUGUI>().text,
                Row("test.a").Find("EnergyMax").GetComponent<TextMeshProUGUI>().text));
            Assert.Single(ManualLogSource.History, l => l.Contains("'test.bad' failed to read: boom"));

            _a = null;
            EngineLoop.Step();
            Assert.Equal((false, -40f), (Row("test.a").gameObject.activeSelf, Row("test.b").localPosition.y));
            _a = "6";
            EngineLoop.Step();
            Assert.Equal((-40f, -80f), Ys());
            _a = "11"; // re-registered, the row replaces the one reading 6 on screen
            HudVitals.Register(new VitalsRowSpec { Id = "test.a", Order = 1, Read = () => Read(_a) });
            EngineLoop.Step();
            Assert.Equal("11", Assert.Single(energy.Cast<Transform>(), t => t.name == "IHM Vitals test.a").GetComponent<TextMeshProUGUI>().text);
        }
        finally { (_a, _b, _throw) = (null, null, false); }
    }); }
}
