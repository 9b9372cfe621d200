using System.Collections.Generic;
using IncreaseHardMod.Networking;
using Photon.Pun;
using UnityEngine;

namespace IncreaseHardMod.Monsters;

/// <summary>The status effects monsters put on players.</summary>
internal enum Affliction { Burning, Bleeding, Venom, Slowed, Electrified, Constricted, Petrified, Dragged, Levitated, Gripped }

/// <summary>
/// The local player's monster afflictions. Each client tracks only its own avatar; the host's
/// Cure and BreakFree reach a remote player's client through ModNetwork.
/// </summary>
internal static class MonsterAfflictions
{
    private static readonly Affliction[] Ailments = { Affliction.Burning, Affliction.Bleeding, Affliction.Venom, Affliction.Slowed };
    private static readonly Affliction[] Holds = { Affliction.Constricted, Affliction.Petrified, Affliction.Dragged, Affliction.Levitated, Affliction.Gripped };

    private static readonly Dictionary<Affliction, float> Until = new Dictionary<Affliction, float>();
    private static readonly Dictionary<Affliction, float> ImmuneUntil = new Dictionary<Affliction, float>();

    // An affliction that lands while the player is immune to it has no effect.
    internal static bool LocalActive(Affliction affliction) => Until.TryGetValue(affliction, out float until) && Time.time < until
        && !(ImmuneUntil.TryGetValue(affliction, out float immune) && Time.time < immune);

    /// <summary>Ends burning, bleeding, venom and slowness, and keeps the first three away for the given seconds.</summary>
    internal static void Cure(PlayerAvatar player, float immunitySeconds) => Route(player, true, immunitySeconds);

    /// <summary>Ends every monster hold on the player; ReleaseNativeHolds stuns the game's holders.</summary>
    internal static void BreakFree(PlayerAvatar player) => Route(player, false, 0f);

    private static void Route(PlayerAvatar player, bool cure, float seconds)
    {
        if (player == null) return;
        if (IsLocal(player)) { Apply(cure, seconds); return; }
        if (player.photonView != null && player.photonView.ViewID > 0)
            ModNetwork.SendOthers(ModNetwork.AfflictionCode, new object[] { player.photonView.ViewID, cure, seconds });
    }

    /// <summary>ModNetwork has already checked that the master sent it.</summary>
    internal static void Receive(object[] data)
    {
        if (data is not { Length: 3 } || data[0] is not int id || data[1] is not bool cure || data[2] is not float seconds) return;
        PlayerAvatar player = PhotonView.Find(id)?.GetComponent<PlayerAvatar>();
        if (player != null && IsLocal(player)) Apply(cure, seconds);
    }

    private static void Apply(bool cure, float seconds)
    {
        foreach (Affliction a in cure ? Ailments : Holds) Until.Remove(a);
        if (cure)
            for (int i = 0; i < 3; i++) ImmuneUntil[Ailments[i]] = Time.time + seconds;
    }

    internal static bool IsLocal(PlayerAvatar player)
        => player.isLocal || PlayerController.instance != null && PlayerController.instance.playerAvatarScript == player;
}
