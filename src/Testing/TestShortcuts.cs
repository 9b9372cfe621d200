/*
 * Adds testing switches to the mod's config and uses Harmony prefixes on game methods to block,
 * redirect or extend them while those switches are on. Two prefixes skip PlayerHealth.Hurt and
 * PlayerAvatar.PlayerDeath for the local avatar. The level-change prefix rewrites the change type
 * to Shop. The shop prefixes raise the run money and push the Flamethrower C.A.R.T. into the
 * shop's lists before pads are filled. Bind must run before any shop or level-change prefix fires,
 * because those read .Value with no null check.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace IncreaseHardMod.Testing;

// Shortcuts for testing shop features without playing: they change the run
// and never belong in a real run, hence disabled by default. Each one shows
// a warning in the BepInEx log when it does something.
internal static class TestShortcuts
{
    /// <summary>
    /// Each entry stays null until Bind assigns it.
    /// </summary>
    internal static ConfigEntry<bool> SkipLevelsToShop;
    internal static ConfigEntry<bool> ForceFlameCart;
    internal static ConfigEntry<bool> ForceMysteryBoxes;
    internal static ConfigEntry<bool> FullInvulnerability;
    /// <summary>
    /// Counted in K: the value is compared and stored as is through StatGetRunCurrency and
    /// StatSetRunCurrency. Bind limits it to 0 to 100000.
    /// </summary>
    internal static ConfigEntry<int> ShopCurrency;

    internal static void Bind(ConfigFile cfg)
    {
        SkipLevelsToShop = cfg.Bind("Testing (do not use in real runs)", "SkipLevelsToShop", false,
            "TESTING ONLY. Host: leaving the truck goes straight to the shop instead of a level, so shop items can be tried without playing.");
        ForceFlameCart = cfg.Bind("Testing (do not use in real runs)", "ForceFlameCartInShop", false,
            "TESTING ONLY. Host: always put the Flamethrower C.A.R.T. in the shop (ignores price, rolls and purchase limits).");
        ForceMysteryBoxes = cfg.Bind("Testing (do not use in real runs)", "ForceMysteryBoxes", false,
            "TESTING ONLY. Host: every run level gets the Mystery Boxes surprise, on top of whatever else rolled.");
        FullInvulnerability = cfg.Bind("Testing (do not use in real runs)", "FullInvulnerability", false,
            "TESTING ONLY. Your own character takes no damage and cannot die (monsters, pits, explosions, everything). Works for each player on their own game; status effects, grabs and throws still happen.");
        ShopCurrency = cfg.Bind("Testing (do not use in real runs)", "ShopCurrencyK", 0,
            new ConfigDescription("TESTING ONLY. Host: when the shop opens, raise the team's money to at least this many K ($1000s). 0 = off.",
                new AcceptableValueRange<int>(0, 100000)));
    }

    /// <summary>
    /// True when any host-side shortcut is on. FullInvulnerability is not counted. Reads .Value, so
    /// only valid after Bind.
    /// </summary>
    internal static bool Any => SkipLevelsToShop.Value || ForceFlameCart.Value
        || ForceMysteryBoxes.Value || ShopCurrency.Value > 0;

    // Only your own avatar: in multiplayer, the one whose photon view is
    // yours.
    private static bool Invulnerable(PlayerAvatar avatar)
    {
        // The null check lets the Hurt and Death prefixes run before Bind without throwing. In
        // singleplayer every avatar passes, while in multiplayer only the locally owned one does.
        return FullInvulnerability != null && FullInvulnerability.Value && avatar != null
            && (!SemiFunc.IsMultiplayer()
                || (avatar.photonView != null && avatar.photonView.IsMine));
    }

    // Damage to a player goes through PlayerHealth.Hurt.
    [HarmonyPatch(typeof(PlayerHealth), "Hurt")]
    private static class NoHurt
    {
        /// <summary>
        /// Priority.First puts this ahead of other prefixes. Returning false skips the original
        /// Hurt.
        /// </summary>
        [HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static bool Prefix(PlayerHealth __instance)
        {
            // The avatar is looked for on the same object, then on parents. If neither has one,
            // Invulnerable gets null and the damage goes through.
            var avatar = __instance.GetComponent<PlayerAvatar>() ?? __instance.GetComponentInParent<PlayerAvatar>();
            return !Invulnerable(avatar);
        }
    }

    // Deaths go through PlayerAvatar.PlayerDeath.
    [HarmonyPatch(typeof(PlayerAvatar), "PlayerDeath")]
    private static class NoDeath
    {
        [HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static bool Prefix(PlayerAvatar __instance)
        {
            // Returning true lets the original death run untouched.
            if (!Invulnerable(__instance)) return true;
            Plugin.Log.LogWarning("[Testing] FullInvulnerability: a death was blocked.");
            return false;
        }
    }

    // Host: leaving the lobby level goes to the shop instead of a level.
    [HarmonyPatch(typeof(RunManager), "ChangeLevel")]
    private static class SkipToShop
    {
        [HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static void Prefix(RunManager __instance, bool _levelFailed, ref RunManager.ChangeLevelType _changeLevelType)
        {
            // Only a normal, non-failed, non-restart change made by the host while on the lobby
            // level is redirected. Anything else passes through unchanged.
            if (!SkipLevelsToShop.Value || _levelFailed || __instance.restarting
                || !SemiFunc.IsMasterClientOrSingleplayer()
                || _changeLevelType != RunManager.ChangeLevelType.Normal
                || __instance.levelCurrent != __instance.levelLobby)
                return;

            // The parameter is by ref, so the original ChangeLevel runs with Shop instead of
            // Normal.
            _changeLevelType = RunManager.ChangeLevelType.Shop;
            Plugin.Log.LogWarning("[Testing] SkipLevelsToShop: truck -> shop (no level played).");
        }
    }

    // Host: enough money for the run before the shop pads are populated.
    [HarmonyPatch(typeof(ShopManager), "ShopInitialize", typeof(List<PunManager.ItemSpawn>))]
    private static class Money
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            // The value never lowers money: with a target of 50, a team holding 80 keeps 80, and a
            // team holding 20 gets 50.
            int target = ShopCurrency.Value;
            if (target <= 0 || !SemiFunc.RunIsShop() || !SemiFunc.IsMasterClientOrSingleplayer())
                return;
            if (SemiFunc.StatGetRunCurrency() >= target) return;
            SemiFunc.StatSetRunCurrency(target);
            Plugin.Log.LogWarning($"[Testing] ShopCurrencyK: money set to {target}K.");
        }
    }

    // Host: put the Flamethrower C.A.R.T. in the shop.
    [HarmonyPatch(typeof(PunManager), "ShopPopulateItemVolumes", typeof(List<PunManager.ItemSpawn>))]
    private static class ForceFlame
    {
        [HarmonyPrefix, HarmonyPriority(Priority.First)]
        private static void Prefix(PunManager __instance, List<PunManager.ItemSpawn> _spawns)
        {
            // If the item key is not in the dictionary, nothing changes and nothing is logged.
            if (!ForceFlameCart.Value || !SemiFunc.IsMasterClientOrSingleplayer()
                || ShopManager.instance == null || StatsManager.instance == null
                || !StatsManager.instance.itemDictionary.TryGetValue("Item Cart Flamethrower", out var flame)
                || flame == null)
                return;

            // Make sure it is among the shop's potential items, once.
            var potential = ShopManager.instance.potentialItems;
            // Removing every entry first means the list ends with exactly one copy of the item,
            // even if it was already listed several times.
            potential.RemoveAll(i => i == flame);
            potential.Add(flame);

            var volumes = ShopManager.instance.itemVolumes;
            // Looks for a vanilla pad whose volume type matches the item's.
            int slot = volumes.FindIndex(v => v != null && v.itemVolume == flame.itemVolume);
            // The first matching pad moves to index 0 of itemVolumes, and the item stays in
            // potentialItems. The placement itself is left to the original method.
            if (slot >= 0)
            {
                var pad = volumes[slot];
                volumes.RemoveAt(slot);
                volumes.Insert(0, pad);
                Plugin.Log.LogWarning("[Testing] ForceFlameCartInShop: Flamethrower C.A.R.T. placed on a shop pad.");
                return;
            }

            // No vanilla pad of this item volume in the map: borrow any pad.
            potential.Remove(flame);
            var anywhere = volumes.Find(v => v != null);
            if (anywhere == null) return;
            var spawn = new PunManager.ItemSpawn
            {
                prefab = flame.prefab,
                position = anywhere.transform.position + Vector3.up * 0.6f,
                rotation = anywhere.transform.rotation,
            };
            // When the caller passes a spawn list, the spawn is appended to it. Otherwise it is
            // applied at once.
            if (_spawns != null) _spawns.Add(spawn);
            else __instance.ItemSpawnApply(spawn);
            Plugin.Log.LogWarning($"[Testing] ForceFlameCartInShop: no '{flame.itemVolume}' pad; spawned on another pad.");
        }
    }
}
