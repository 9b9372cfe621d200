/*
 * Tests the skill catalog's lookups and cost sums, then each test shortcut in a booted game. Every
 * shortcut test goes through With, which loads a level, sets one config entry and runs the body.
 * In a finally block it restores that entry, the run currency and the Photon state, so no test
 * leaks its settings into the next. FromLobby and ShopMoney drive the run from the lobby or
 * through a shop start so each test can read back the effect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using IncreaseHardMod.Skills;
using IncreaseHardMod.Testing;
using Photon.Pun;
using StandIn;
using UnityEngine;

namespace IncreaseHardMod.Tests;

public class SkillShortcutTests
{
    [Fact]
    public void CatalogFindsNodesCountsTradeOffTiersOnceAndScalesStatusTimes()
    {
        // Every constant field of SkillCatalog must be found by Find under its own value as the
        // Id.
        foreach (FieldInfo f in typeof(SkillCatalog).GetFields().Where(f => f.IsLiteral))
            Assert.Equal(f.GetValue(null), SkillCatalog.Find((string)f.GetValue(null)!).Id);
        // Find returns null for a null id, a retired id and a lowercased id, so the lookup is
        // case-sensitive.
        Assert.All(new[] { null, SkillCatalog.Retired[0], SkillCatalog.Toughness.ToLower() }, id => Assert.Null(SkillCatalog.Find(id!)));
        // Trade-off tiers 1+2+3 count once each per page, however many trade-offs share a tier.
        int TradeOffs(SkillPage p) => SkillCatalog.PageCost(p) - SkillCatalog.NormalPageCost(p);
        Assert.Equal((6, 6, 0), (TradeOffs(SkillPage.Utility), TradeOffs(SkillPage.Survival), TradeOffs(SkillPage.Gear)));
        // QuestPerkIndex gives -1 for a skill that is not a quest perk.
        Assert.Equal(("Cart Handling", "Mending Surge", -1), (SkillCatalog.QuestPerk(0).Name, SkillCatalog.QuestPerk(9).Name, SkillCatalog.QuestPerkIndex(SkillCatalog.Toughness)));
        Assert.Equal((6f, 8f), (SkillCatalog.StatusSeconds(4f, 1, 2), SkillCatalog.StatusSeconds(12f, 2, 2, compress: true)));
    }

    /// <summary>
    /// The static constructor boots the game once, before any test in this class runs.
    /// </summary>
    static SkillShortcutTests() => Boot.Game(); // the shortcuts are bound by the plug-in

    // Runs the body with one shortcut set, then restores it, the money and Photon.
    private static void With<T>(ConfigEntry<T> entry, T value, System.Action body)
    {
        Boot.Level();
        (T old, int money) = (entry.Value, SemiFunc.StatGetRunCurrency());
        entry.Value = value;
        try { body(); }
        finally { entry.Value = old; SemiFunc.StatSetRunCurrency(money); PhotonNetwork.Reset(); }
    }

    private static PlayerHealth Me => PlayerAvatar.instance.playerHealth;

    private static void FromLobby() { RunManager run = RunManager.instance; run.LoadLevel(run.levelLobby); run.ChangeLevel(true, false); }

    /// <summary>
    /// Sets the money, starts a shop level and returns the money the shop start left behind.
    /// </summary>
    private static int ShopMoney(int before) { SemiFunc.StatSetRunCurrency(before); Host.StartLevel(shop: true); return SemiFunc.StatGetRunCurrency(); }

    [Fact]
    public void ShortcutsAreOffByDefaultAndChangeNothing() => With(TestShortcuts.ForceMysteryBoxes, false, () =>
    {
        Assert.False(TestShortcuts.Any || TestShortcuts.FullInvulnerability.Value);
        Me.Hurt(10, false);
        // Health starts at 100 and the 10 points of damage land in full.
        Assert.Equal(90, Me.health);
        FromLobby();
        Assert.True(SemiFunc.RunIsLevel());
        // Without the currency shortcut, a shop start leaves the money unchanged.
        Assert.Equal(5, ShopMoney(5));
    });

    [Fact]
    public void FullInvulnerabilityGuardsOnlyYourOwnAvatar() => With(TestShortcuts.FullInvulnerability, true, () =>
    {
        Me.Hurt(500, false);
        Me.playerAvatar.PlayerDeath(0);
        // Neither the 500 damage nor the direct death call changes your own health or death state.
        Assert.Equal((100, false), (Me.health, Me.playerAvatar.deadSet));
        Assert.Contains(ManualLogSource.History, l => l.Contains("FullInvulnerability: a death was blocked"));
        // In a room, a non-local avatar counts as another player, and only that avatar still takes
        // damage.
        PhotonNetwork.InRoom = true;
        PlayerHealth other = Host.SpawnPlayer(Vector3.one, local: false).playerHealth;
        other.Hurt(10, false);
        Me.Hurt(10, false);
        Assert.Equal((100, 90), (Me.health, other.health));
    });

    [Fact]
    public void SkipLevelsToShopSendsTheLobbyTruckToTheShop() => With(TestShortcuts.SkipLevelsToShop, true, () =>
    { FromLobby(); Assert.True(SemiFunc.RunIsShop()); });

    [Fact]
    public void ShopCurrencyRaisesButNeverLowersTheMoney() => With(TestShortcuts.ShopCurrency, 50, () =>
        Assert.Equal((50, 80), (ShopMoney(10), ShopMoney(80))));

    [Fact]
    public void ForceFlameCartPutsTheCartOnItsPadOrAnother() => With(TestShortcuts.ForceFlameCart, true, () =>
    {
        Item flame = StatsManager.instance.itemDictionary["Item Cart Flamethrower"];
        Host.StartLevel(shop: true);
        Assert.Contains(Object.FindObjectsByType<ItemAttributes>(FindObjectsSortMode.None), a => a.item == flame);
        // Without a pad of its size it is spawned on another pad.
        foreach (ItemVolume pad in ShopManager.instance.itemVolumes.Where(v => v.itemVolume == flame.itemVolume))
            Object.DestroyImmediate(pad.gameObject);
        var spawns = new List<PunManager.ItemSpawn>();
        // ShopInitialize fills the list it is given, and the flame cart must appear in it exactly
        // once.
        ShopManager.instance.ShopInitialize(spawns);
        Assert.Single(spawns, s => s.prefab == flame.prefab);
    });
}
