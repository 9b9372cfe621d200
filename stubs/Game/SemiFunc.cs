// Stand-in for the game's assembly (SemiFunc helpers and item enums), written from the mod's calls.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class SemiFunc
{
    public enum itemType { drone, orb, cart, item_upgrade, player_upgrade, power_crystal, grenade, melee, healthPack, gun, tracker, mine, pocket_cart, tool, cart_weapon, misc }

    public enum itemVolume { small, medium, large, large_wide, power_crystal, large_high, upgrade, healthPack, large_plus }

    public enum itemSecretShopType { none, shop_attic }

    // True while a chat or other text box has focus; tests may set it.
    public static bool textInputActive;

    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;

    public static bool IsNotMasterClient() => PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient;

    public static bool RunIsShop() => RunManager.instance != null && RunManager.instance.levelIsShop;

    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.levels.Contains(RunManager.instance.levelCurrent);

    public static bool MenuLevel() => RunManager.instance != null && RunManager.instance.levelCurrent == RunManager.instance.levelMainMenu;

    public static bool NoTextInputsActive() => !textInputActive;

    public static bool MasterOnlyRPC(PhotonMessageInfo info) =>
        !PhotonNetwork.InRoom || (info.Sender != null && info.Sender.IsMasterClient);

    public static PlayerAvatar PlayerAvatarGetFromPhotonID(int photonID)
    {
        if (GameDirector.instance == null) return null;
        foreach (PlayerAvatar player in GameDirector.instance.PlayerList)
            if (player != null && player.photonView != null && player.photonView.ViewID == photonID) return player;
        return null;
    }

    public static string PlayerGetName(PlayerAvatar player) => player != null ? player.playerName : null;

    public static int StatGetRunCurrency() => StatsManager.instance.runStats["currency"];

    public static int StatSetRunCurrency(int value) => StatsManager.instance.runStats["currency"] = value;

    public static LayerMask LayerMaskGetVisionObstruct() =>
        LayerMask.GetMask("Default", "Wall", "PhysGrabObject", "PhysGrabObjectCart", "PhysGrabObjectHinge", "StaticGrabObject");

    public static List<LevelPoint> LevelPointsGetAll() =>
        new List<LevelPoint>(Object.FindObjectsByType<LevelPoint>(FindObjectsSortMode.None));
}
