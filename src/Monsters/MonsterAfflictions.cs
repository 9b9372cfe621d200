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
    private const int CureKind = 0, BreakFreeKind = 1;
    private static readonly Affliction[] Ailments = { Affliction.Burning, Affliction.Bleeding, Affliction.Venom, Affliction.Slowed };
    private static readonly Affliction[] Holds = { Affliction.Constricted, Affliction.Petrified, Affliction.Dragged, Affliction.Levitated, Affliction.Gripped };
    private static readonly Affliction[] Immune = { Affliction.Burning, Affliction.Bleeding, Affliction.Venom };

    private static readonly Dictionary<Affliction, float> Until = new Dictionary<Affliction, float>();
    private static readonly Dictionary<Affliction, float> ImmuneUntil = new Dictionary<Affliction, float>();

    internal static bool LocalActive(Affliction affliction) => Until.TryGetValue(affliction, out float until) && Time.time < until;

    /// <summary>Ends burning, bleeding, venom and slowness, then grants immunity to the first three.</summary>
    internal static void Cure(PlayerAvatar player, float immunitySeconds) => Route(player, CureKind, immunitySeconds);

    /// <summary>Ends every monster hold on the player.</summary>
    internal static void BreakFree(PlayerAvatar player) => Route(player, BreakFreeKind, 0f);

    private static void Route(PlayerAvatar player, int kind, float seconds)
    {
        if (player == null) return;
        if (IsLocal(player)) { Apply(kind, seconds); return; }
        if (player.photonView != null && player.photonView.ViewID > 0)
            ModNetwork.SendOthers(ModNetwork.AfflictionCode, new object[] { player.photonView.ViewID, kind, seconds });
    }

    /// <summary>ModNetwork has already checked that the master sent it.</summary>
    internal static void Receive(object[] data)
    {
        if (data is not { Length: 3 } || data[0] is not int id || data[1] is not int kind || data[2] is not float seconds) return;
        PlayerAvatar player = PhotonView.Find(id)?.GetComponent<PlayerAvatar>();
        if (player != null && IsLocal(player)) Apply(kind, Mathf.Clamp(seconds, 0f, 60f));
    }

    private static void Apply(int kind, float seconds)
    {
        if (kind == CureKind)
        {
            foreach (Affliction a in Ailments) Until.Remove(a);
            foreach (Affliction a in Immune) ImmuneUntil[a] = Time.time + seconds;
        }
        else
            // No mod monster holds a player yet, so there is no holder to stun for
            // ConsumableRules.AdrenalineStunSeconds.
            foreach (Affliction a in Holds) Until.Remove(a);
    }

    internal static bool IsLocal(PlayerAvatar player)
        => player.isLocal || PlayerController.instance != null && PlayerController.instance.playerAvatarScript == player;
}
