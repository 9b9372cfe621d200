using System;
using IncreaseHardMod.Networking;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IncreaseHardMod.Gear
{
    // The host decides a player freeze; the frozen player's own client holds its controller still.
    internal static class PlayerFreezeEffect
    {
        /// <summary>How long an Ice Pistol hit freezes a player.</summary>
        internal const float PlayerSeconds = 2f;
        private const float MaxSeconds = 10f, MaxEarly = -1f, MaxAge = 5f;
        // PhotonNetwork.Time wraps at 2^32 ms.
        private const double Wrap = 4294967.296;

        /// <summary>Payload: object[4] { int viewId, float seconds, double sentAt, string levelKey }.</summary>
        internal static bool ReadSnapshot(object data, double now, string levelKey, out int viewId, out float seconds)
        {
            viewId = 0;
            seconds = 0f;
            if (data is not object[] { Length: 4 } a) return false;
            if (a[0] is not int id || id <= 0) return false;
            if (a[1] is not float s || float.IsNaN(s) || float.IsInfinity(s) || s <= 0f || s > MaxSeconds) return false;
            if (a[2] is not double sent || double.IsNaN(sent) || double.IsInfinity(sent)) return false;
            if (a[3] is not string key || key != levelKey) return false;
            double age = now - sent;
            // A send just before the clock wrapped looks hugely negative (or positive) otherwise.
            if (age < -Wrap / 2) age += Wrap;
            else if (age > Wrap / 2) age -= Wrap;
            if (age < MaxEarly || age > Math.Min(s, MaxAge)) return false;
            viewId = id;
            seconds = s - (float)Math.Max(0d, age);
            return true;
        }

        /// <summary>Host only: freezes the player here and on the player's own client.</summary>
        internal static void Freeze(PlayerAvatar player, float seconds)
        {
            if (player == null || !SemiFunc.IsMasterClientOrSingleplayer()) return;
            Apply(player, seconds);
            PhotonView view = player.photonView;
            if (view == null || view.ViewID <= 0) return;
            ModNetwork.SendOthers(ModNetwork.PlayerFreezeCode,
                new object[] { view.ViewID, seconds, PhotonNetwork.Time, ModNetwork.FreezeLevelKey() });
        }

        /// <summary>ModNetwork has already checked that the master sent it.</summary>
        internal static void Receive(object data)
        {
            if (!ReadSnapshot(data, PhotonNetwork.Time, ModNetwork.FreezeLevelKey(), out int id, out float seconds)) return;
            PlayerAvatar player = PhotonView.Find(id)?.GetComponent<PlayerAvatar>();
            if (player != null) Apply(player, seconds);
        }

        private static void Apply(PlayerAvatar player, float seconds)
        {
            if (player.deadSet || player.isDisabled) return;
            PlayerFrozen frozen = player.GetComponent<PlayerFrozen>() ?? player.gameObject.AddComponent<PlayerFrozen>();
            // A repeat hit refreshes rather than stacks, within the shared status cap.
            frozen.Until = Mathf.Max(frozen.enabled ? frozen.Until : 0f, Time.time + Mathf.Min(seconds, Skills.SkillCatalog.StatusCapSeconds));
            frozen.Scene = SceneManager.GetActiveScene();
            frozen.enabled = true;
        }
    }

    /// <summary>Holds a frozen player's controller still; only the owning client drives it.</summary>
    internal sealed class PlayerFrozen : MonoBehaviour
    {
        internal float Until;
        internal Scene Scene;
        private PlayerAvatar _player;

        private void Awake() => _player = GetComponent<PlayerAvatar>();

        private void FixedUpdate()
        {
            if (Time.time >= Until || Scene != SceneManager.GetActiveScene() || _player == null || _player.deadSet) { enabled = false; return; }
            PlayerController controller = PlayerController.instance;
            if (controller == null || controller.playerAvatarScript != _player) return;
            controller.OverrideSpeed(0f, 0.12f, -1f);
            controller.OverrideJumpCooldown(0.2f);
            controller.JumpImpulse = false;
            controller.VelocityImpulse = Vector3.zero;
        }
    }
}
