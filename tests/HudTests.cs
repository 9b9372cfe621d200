/*
 * Checks the mod's HUD panels after Boot.Level. These are the shopping list built from items in
 * the shop's extraction area, a server info block shown on the HUD canvas or drawn through
 * immediate-mode GUI, and vitals rows registered through HudVitals and placed under the game's
 * energy widget. Each test changes shared state (item values, Photon flags, the statics read by
 * the vitals callbacks), steps EngineLoop so the HUD refreshes, then reads the rendered text.
 * Texts flattens a panel's labels, ordered by the anchored y of each label's parent, into one
 * pipe-joined string so a whole layout is compared at once.
 */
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
    // Shown texts, top line first.
    private static string Texts(string panel) => string.Join("|", Host.Hud.transform.Find(panel).GetComponentsInChildren<TextMeshProUGUI>()
        .OrderBy(t => -((RectTransform)t.transform.parent).anchoredPosition.y).Select(t => t.text));

    [Fact]
    public void ShoppingListMergesByNameAndComparesTotalWithMoney()
    {
        Boot.Level(shop: true);
        ItemAttributes Bring(string asset, float x, int value)
        {
            var a = Boot.Spawn(asset, new Vector3(x, 0.5f, -6f), still: true).GetComponent<ItemAttributes>(); // the extraction area
            // Setting value after this step overrides the price the shop gave the item on Start.
            EngineLoop.Step(); // the shop prices it on Start
            a.value = value;
            return a;
        }
        // The two small health packs, worth 3 and 4, merge into one "2x" line showing $7K.
        var items = new[] { Bring("Item Health Pack Small", -1f, 3), Bring("Item Gun Wizard Staff", 0f, 10), Bring("Item Health Pack Small", 1f, 4) };
        // Money of 16 against a total of 3 + 10 + 4 = 17 makes the footer take the Bad colour.
        ShopManager.instance.totalCurrency = 16;
        EngineLoop.Step();
        GameObject panel = Host.Hud.transform.Find("IHM List shopping").gameObject;
        TextMeshProUGUI footer = panel.transform.Find("Footer").GetComponentInChildren<TextMeshProUGUI>();
        // An anchorMin of (1, 1) pins the panel to the canvas's top-right corner.
        Assert.Equal(Vector2.one, ((RectTransform)panel.transform).anchorMin);
        Assert.Equal("SHOPPING LIST|2x Small Health Pack|$7K|1x Wizard Staff|$10K|TOTAL  $17K / $16K", Texts(panel.name));
        Color low = footer.color;
        Vector3 away = new Vector3(3f, 0.5f, -3f);
        // Moving the 4-value pack out of the area drops the total to 13, under 16, so the footer
        // turns Good.
        items[2].transform.position = away;
        EngineLoop.Step();
        Assert.Equal("SHOPPING LIST|1x Small Health Pack|$3K|1x Wizard Staff|$10K|TOTAL  $13K / $16K", Texts(panel.name));
        Assert.Equal((HudStyle.Bad, HudStyle.Good), (low, footer.color));

        // Hidden with the menu open, with an empty list, and outside the shop.
        MenuManager.instance.currentMenuPage = new GameObject("Menu Page").AddComponent<MenuPage>();
        EngineLoop.Step();
        Assert.False(panel.activeSelf);
        MenuManager.instance.currentMenuPage = null;
        EngineLoop.Step();
        Assert.True(panel.activeSelf);
        // With every item moved out, the list is empty and the panel hides.
        foreach (ItemAttributes a in items) a.transform.position = away;
        EngineLoop.Step();
        Assert.False(panel.activeSelf);
        // Starting a non-shop level removes the panel from the HUD altogether.
        Host.StartLevel();
        EngineLoop.Step();
        Assert.Null(Host.Hud.transform.Find(panel.name));
    }

    [Fact]
    public void ServerInfoReadsTheConnectionOnTheCanvasOrTheGuiCard()
    {
        Boot.Level();
        // Fakes a joined, non-master connection in region eu with 42 ms ping, in a room holding 3
        // of 6 players.
        PhotonNetwork.InRoom = PhotonNetwork.IsConnected = true;
        PhotonNetwork.IsMasterClient = false;
        (PhotonNetwork.CloudRegion, PhotonNetwork.Ping, PhotonNetwork.NetworkClientState) = ("eu", 42, ClientState.Joined);
        PhotonNetwork.CurrentRoom = new Room { Name = "Den", PlayerCount = 3, MaxPlayers = 6 };
        try
        {
            EngineLoop.Step();
            // While a HUD canvas exists, nothing is drawn through GUI and the info appears as
            // canvas text instead.
            Assert.DoesNotContain(GUI.Drawn, l => l.text == "SERVER");
            Assert.Equal("SERVER: Joined | CLIENT\neu | 42 ms | 3/6 players\nROOM: Den", Texts("IHM_ServerInfo"));
            RunManager.instance.LoadLevel(RunManager.instance.levelMainMenu); // no HUD canvas there
            EngineLoop.Step();
            // On the main menu the same fields arrive as GUI labels. Distinct drops any label
            // drawn more than once before they are joined.
            Assert.Contains("SERVER|State: Joined|Region: eu|Ping: 42 ms|Room: Den|Players: 3/6|You are: CLIENT",
                string.Join("|", GUI.Drawn.Select(l => l.text).Distinct()));
        }
        finally { PhotonNetwork.Reset(); }
    }

    /// <summary>
    /// The registered Read callbacks read these statics, so the test drives the rows by assigning
    /// them and stepping. The finally block clears them for later tests.
    /// </summary>
    private static string? _a, _b;
    private static bool _throw;
    /// <summary>
    /// A null value maps to VitalsReading.Hidden; any other value shows with a maximum of "9".
    /// </summary>
    private static VitalsReading Read(string? v) => v == null ? VitalsReading.Hidden : new VitalsReading(v, "9");

    [Fact]
    public void VitalsRowsCloneEnergyStackByOrderAndCloseGaps()
    {
        Boot.Level();
        // Registered in reverse order: rows are placed by Order, so test.a (Order 1) ends up above
        // test.b (Order 2).
        HudVitals.Register(new VitalsRowSpec { Id = "test.b", Order = 2, Read = () => Read(_b) });
        HudVitals.Register(new VitalsRowSpec { Id = "test.a", Order = 1, Read = () => Read(_a) });
        // This row throws on every read once _throw is set. The other rows must still update, and
        // the failure is logged exactly once with its id and message.
        HudVitals.Register(new VitalsRowSpec { Id = "test.bad", Read = () => _throw ? throw new System.Exception("boom") : default });
        try
        {
            Transform energy = EnergyUI.instance.transform;
            Transform Row(string id) => energy.Find("IHM Vitals " + id);
            (float, float) Ys() => (Row("test.a").localPosition.y, Row("test.b").localPosition.y);
            (_a, _b, _throw) = ("5", "7", true);
            EngineLoop.Run(0.1f);
            // Rows step down 40 units each below the energy widget: -40, then -80.
            Assert.Equal((-40f, -80f), Ys());
            // Each row is a copy of the energy widget, including its EnergyMax child, which shows
            // the max after a bold white slash.
            Assert.Equal(("5", "<b><color=#FFFFFF>/</color></b>9"), (Row("test.a").GetComponent<TextMeshProUGUI>().text,
                Row("test.a").Find("EnergyMax").GetComponent<TextMeshProUGUI>().text));
            Assert.Single(ManualLogSource.History, l => l.Contains("'test.bad' failed to read: boom"));

            _a = null;
            EngineLoop.Step();
            // Hiding test.a deactivates its row and closes the gap, so test.b moves up to -40.
            Assert.Equal((false, -40f), (Row("test.a").gameObject.activeSelf, Row("test.b").localPosition.y));
            _a = "6";
            EngineLoop.Step();
            // Reading a value again brings test.a back at -40 and pushes test.b back to -80.
            Assert.Equal((-40f, -80f), Ys());
            _a = "11"; // re-registered, the row replaces the one reading 6 on screen
            HudVitals.Register(new VitalsRowSpec { Id = "test.a", Order = 1, Read = () => Read(_a) });
            EngineLoop.Step();
            // After re-registration, exactly one child named for test.a remains under the widget.
            Assert.Equal("11", Assert.Single(energy.Cast<Transform>(), t => t.name == "IHM Vitals test.a").GetComponent<TextMeshProUGUI>().text);
            Host.StartLevel(); // a new level, a new HUD: the rows move to its energy widget
            EngineLoop.Step();
            // EnergyUI.instance now refers to the new level's widget, so Row has to search under
            // the new transform.
            energy = EnergyUI.instance.transform;
            Assert.Equal((-40f, -80f), Ys());
        }
        finally { (_a, _b, _throw) = (null, null, false); }
    }
}
