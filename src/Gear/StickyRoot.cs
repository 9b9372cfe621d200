/*
 * Roots a player or monster for a few seconds. The host calls Send, which applies the root locally
 * and broadcasts the target's view ID, duration and send time, and other clients apply the same
 * root in Receive. The root lives in a reused StickyRoot component on the target, which switches
 * itself off when time runs out, the scene changes or the target dies. FixedUpdate pins the local
 * player's controller on each client, the host alone holds tumbling bodies and monsters, and
 * LateUpdate attaches glue once per activation.
 */
using ExitGames.Client.Photon;
using IncreaseHardMod.Networking;
using IncreaseHardMod.Visuals;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IncreaseHardMod.Gear
{
    /// <summary>
    /// Holds a player or monster in place for a few seconds, started by the host
    /// and mirrored on the other clients.
    /// </summary>
    internal sealed class StickyRoot : MonoBehaviour
    {
        internal const byte EventCode = 157;
        internal const float PlayerSeconds = 2f, MonsterSeconds = 3f;
        /// <summary>
        /// _anchor is the point Hold pulls toward, _until the Time.time at which the root ends, and
        /// _scene lets a scene change end it.
        /// </summary>
        private PlayerAvatar _player; private Enemy _enemy; private float _until, _began; private Scene _scene; private Vector3 _anchor;
        private GlueBlob _blob;
        private bool _noGlue;

        internal static void Send(PlayerAvatar player, Enemy enemy)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            PhotonView view = player != null ? player.photonView :
                enemy?.GetComponentInParent<EnemyParent>()?.GetComponent<PhotonView>();
            float seconds = player != null ? PlayerSeconds : MonsterSeconds;
            Apply(player, enemy, seconds);
            // The root is applied locally before this check, so singleplayer and targets without a
            // valid view are still rooted; only the broadcast is skipped.
            if (view == null || view.ViewID <= 0 || !PhotonNetwork.InRoom) return;
            PhotonNetwork.RaiseEvent(EventCode, new object[] { view.ViewID, seconds, PhotonNetwork.Time, ModNetwork.FreezeLevelKey() },
                new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
        }

        internal static void Receive(EventData message)
        {
            // Events are accepted only from the current master client; a snapshot that fails
            // ReadSnapshot or asks for more than the 3-second monster time is dropped.
            if (!PhotonNetwork.InRoom || PhotonNetwork.MasterClient == null || message.Sender != PhotonNetwork.MasterClient.ActorNumber
                || !PlayerFreezeEffect.ReadSnapshot(message.CustomData, PhotonNetwork.Time, ModNetwork.FreezeLevelKey(), out int id, out float seconds)
                || seconds > MonsterSeconds) return;
            PhotonView view = PhotonView.Find(id);
            if (view != null) Apply(view.GetComponent<PlayerAvatar>(), view.GetComponentInChildren<Enemy>(true), seconds);
        }

        private static void Apply(PlayerAvatar player, Enemy enemy, float seconds)
        {
            if (player == null && enemy == null) return;
            if (player != null && (player.deadSet || player.isDisabled)) return;
            GameObject target = player != null ? player.gameObject : enemy.gameObject;
            // Reusing one component per target means a new contact re-arms the existing root
            // instead of adding a second one.
            StickyRoot sticky = target.GetComponent<StickyRoot>() ?? target.AddComponent<StickyRoot>();
            sticky._player = player; sticky._enemy = enemy;
            sticky._anchor = enemy != null && enemy.HasRigidbody ? enemy.Rigidbody.rb.position : target.transform.position;
            // For monsters the anchor is lowered to at most 0.7 above ground found within 8 units
            // below: an anchor at y 5 over ground at y 2 becomes 2.7.
            if (enemy != null && Physics.Raycast(sticky._anchor + Vector3.up * 0.1f, Vector3.down, out RaycastHit ground, 8f, SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
                sticky._anchor.y = Mathf.Min(sticky._anchor.y, ground.point.y + 0.7f);
            sticky._began = Time.time;
            // Repeated contact must extend the existing root instead of pausing it.
            if (sticky._blob != null) sticky._blob.Refresh();
            // The timer restarts from now rather than adding: a 2-second root hit again after 1.5
            // seconds ends 2 seconds after the second hit.
            sticky._until = Time.time + seconds; sticky._scene = SceneManager.GetActiveScene(); sticky.enabled = true;
        }

        private void FixedUpdate()
        {
            if (Time.time >= _until || _scene != SceneManager.GetActiveScene()
                || _player != null && (_player.deadSet || _player.isDisabled)
                || _enemy != null && (!_enemy.isActiveAndEnabled || _enemy.HasHealth && _enemy.Health.dead)) { enabled = false; return; }
            PlayerController controller = PlayerController.instance;
            // Only the client whose local controller drives this avatar zeroes its speed, jumps
            // and impulses and holds its body.
            if (_player != null && controller != null && controller.playerAvatarScript == _player)
            {
                controller.OverrideSpeed(0f, 0.12f, -1f); controller.OverrideJumpCooldown(0.2f); controller.JumpImpulse = false; controller.JumpInputBuffer = 0f;
                controller.VelocityImpulse = Vector3.zero;
                Hold(controller.rb);
            }
            // Tumble bodies and monster navigation and physics are held on the host only.
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (_player != null && _player.isTumbling && _player.tumble != null) Hold(_player.tumble.GetComponent<Rigidbody>());
            if (_enemy == null) return;
            if (_enemy.HasNavMeshAgent) { _enemy.NavMeshAgent.Stop(0.2f); _enemy.NavMeshAgent.ResetPath(); }
            if (_enemy.HasRigidbody) { Hold(_enemy.Rigidbody.rb); _enemy.Rigidbody.physGrabObject?.OverrideGrabDisable(0.12f); }
        }

        private void Hold(Rigidbody body)
        {
            if (body == null || body.isKinematic) return;
            Vector3 pull = _anchor - body.position;
            // Horizontal speed is eight times the offset from the anchor, capped at 3: an offset
            // of 0.2 gives 1.6 toward it. Upward speed is always removed, and monsters above the
            // anchor are also pulled down at up to 5, so 0.5 above gives -4.
            float fall = _enemy != null ? Mathf.Clamp(pull.y * 8f, -5f, 0f) : 0f;
            body.linearVelocity = new Vector3(Mathf.Clamp(pull.x * 8f, -3f, 3f),
                Mathf.Min(body.linearVelocity.y, fall), Mathf.Clamp(pull.z * 8f, -3f, 3f));
        }

        private void LateUpdate()
        {
            // The blob is built once per root; after a failed build the root still holds, without
            // glue, rather than retrying every frame.
            if (_blob != null || _noGlue) return;
            try
            {
                List<Renderer> visible = new List<Renderer>();
                Bounds bounds;
                // Monster glue wraps the combined bounds of its mesh and skinned renderers, or a
                // one-unit box 0.6 up when none exist; players get a fixed 0.55 by 1.8 box centred
                // 0.9 up.
                if (_enemy != null)
                {
                    Transform root = _enemy.HasHealth && _enemy.Health != null ? _enemy.Health.meshParent : null;
                    foreach (Renderer renderer in (root != null ? root : _enemy.transform).GetComponentsInChildren<Renderer>())
                        if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer) visible.Add(renderer);
                    bounds = visible.Count > 0 ? visible[0].bounds : new Bounds(transform.position + Vector3.up * 0.6f, Vector3.one);
                    foreach (Renderer renderer in visible) bounds.Encapsulate(renderer.bounds);
                }
                else bounds = new Bounds(transform.position + Vector3.up * 0.9f, new Vector3(0.55f, 1.8f, 0.55f));
                PhotonView view = GetComponentInParent<PhotonView>();
                _blob = GlueBlob.Create(transform, bounds, view != null ? view.ViewID : GetInstanceID(), visible, _enemy != null);
            }
            catch (Exception error)
            {
                Plugin.Log.LogWarning("[Glue] Could not draw the glue: " + error.Message);
                _blob = null;
                _noGlue = true;
            }
        }
        /// <summary>
        /// Disabling ends the root, releases the blob and clears _noGlue, so the next Apply, which
        /// re-enables the component, tries building glue again.
        /// </summary>
        private void OnDisable() { _noGlue = false; if (_blob != null) { _blob.Release(); _blob = null; } }
        private void OnDestroy() => OnDisable();
    }
}
