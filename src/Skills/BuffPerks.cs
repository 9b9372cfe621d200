using IncreaseHardMod.Monsters;
using IncreaseHardMod.Networking;
using Photon.Pun;
using UnityEngine;

namespace IncreaseHardMod.Skills
{
    /// <summary>Timed buffs the host grants; the player's own client drives its controller.</summary>
    internal static class BuffPerks
    {
        internal const float AdrenalineSpeed = 1.3f;

        /// <summary>+30% move speed and a full stamina bar for <paramref name="seconds"/>.</summary>
        internal static void GrantAdrenalineShot(PlayerAvatar player, float seconds)
        {
            if (player == null) return;
            if (MonsterAfflictions.IsLocal(player)) { Apply(player, seconds); return; }
            if (player.photonView != null && player.photonView.ViewID > 0)
                ModNetwork.SendOthers(ModNetwork.AdrenalineCode, new object[] { player.photonView.ViewID, seconds });
        }

        /// <summary>ModNetwork has already checked that the master sent it.</summary>
        internal static void Receive(object[] data)
        {
            if (data is not { Length: 2 } || data[0] is not int id || data[1] is not float seconds) return;
            PlayerAvatar player = PhotonView.Find(id)?.GetComponent<PlayerAvatar>();
            if (player != null && MonsterAfflictions.IsLocal(player)) Apply(player, seconds);
        }

        private static void Apply(PlayerAvatar player, float seconds)
        {
            AdrenalineBuff buff = player.GetComponent<AdrenalineBuff>() ?? player.gameObject.AddComponent<AdrenalineBuff>();
            buff.Until = Time.time + seconds;
            buff.enabled = true;
        }
    }

    /// <summary>Keeps the speed override and the full stamina bar up while the shot lasts.</summary>
    internal sealed class AdrenalineBuff : MonoBehaviour
    {
        internal float Until;

        private void Update()
        {
            if (Time.time >= Until) { enabled = false; return; }
            PlayerController controller = PlayerController.instance;
            if (controller == null || controller.playerAvatarScript != GetComponent<PlayerAvatar>()) return;
            controller.OverrideSpeed(BuffPerks.AdrenalineSpeed, 0.1f, -1f);
            controller.EnergyCurrent = controller.EnergyStart;
        }
    }
}
