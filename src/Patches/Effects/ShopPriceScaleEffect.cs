using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace IncreaseHardMod.Patches.Effects;

/// <summary>
/// Scales a shop item's price from how many players are in the run
/// (GameDirector.PlayerList) and from the shop economy's item factor.
///
/// The host computes the price and sends it to the other clients via
/// GetValueRPC, so every player sees the same figure.
/// </summary>
[HarmonyPatch(typeof(ItemAttributes), "GetValue")]
internal static class ShopPriceScaleEffect
{
    [HarmonyPostfix]
    private static void Postfix(ItemAttributes __instance)
    {
        // Only shop items are repriced; other valuables keep their value.
        if (!__instance.shopItem)
        {
            return;
        }

        // Only the host prices items; clients receive the value via RPC.
        if (GameManager.Multiplayer() && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        float mult = 1f;

        if (ModConfig.ShopPriceScaleEnabled.Value)
        {
            // All players (local + remote), not the master's lobby size.
            GameDirector director = GameDirector.instance;
            if (director != null && director.PlayerList != null)
            {
                // Example: 6 players, baseline 4, 0.25 per extra player gives mult 1.5; at or
                // below the baseline mult stays 1.
                int extraPlayers = director.PlayerList.Count -
                    ModConfig.ShopPriceBaselinePlayers.Value;
                if (extraPlayers > 0)
                {
                    mult += ModConfig.ShopPricePerExtraPlayer.Value * extraPlayers;
                }
            }
        }

        // Upgrades, health packs and crystals skip the shop economy factor.
        SemiFunc.itemType itemType = __instance.item != null
            ? __instance.item.itemType
            : SemiFunc.itemType.gun;

        if (itemType != SemiFunc.itemType.item_upgrade &&
            itemType != SemiFunc.itemType.player_upgrade &&
            itemType != SemiFunc.itemType.healthPack &&
            itemType != SemiFunc.itemType.power_crystal)
        {
            mult *= Economy.ShopEconomy.ItemMult;
        }

        // When no scaling applies the value and network state are left untouched and no RPC is
        // sent.
        if (Mathf.Approximately(mult, 1f))
        {
            return;
        }

        // Rounded up and clamped to at least 1. Example: value 7 at mult 1.5 becomes 11.
        __instance.value = Mathf.Max(1, Mathf.CeilToInt(__instance.value * mult));

        // Send the scaled price to the other clients.
        if (GameManager.Multiplayer() &&
            __instance.photonView != null &&
            __instance.photonView.ViewID != 0)
        {
            __instance.photonView.RPC("GetValueRPC", RpcTarget.Others, __instance.value);
        }
    }
}
