using HarmonyLib;
using IncreaseHardMod.Monsters;
using IncreaseHardMod.Networking;
using IncreaseHardMod.Patches.Effects;
using IncreaseHardMod.Skills;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using IncreaseHardMod.Upgrades;
using IncreaseHardMod.Visuals;
namespace IncreaseHardMod.Gear;

/// <summary>
/// A thrown melee item that spins, flies back to its thrower and hurts each enemy it hits once per
/// throw. Its model replaces the sword meshes for both the healthy and the broken state.
/// </summary>
internal sealed class BoomerangSickle : MonoBehaviour
{
    internal static void BuildModel(GameObject go)
    {
        try
        {
            var healthy = go.transform.Find("Mesh Healthy");
            var broken = go.transform.Find("Mesh Broken");
            // Any failure here falls through to the catch, and the item keeps its sword look.
            if (healthy == null || broken == null) throw new InvalidDataException("Unknown melee mesh hierarchy");
            var material = ItemArt.FresnelMaterialDonor(healthy);
            if (material == null) throw new InvalidDataException("No albedo-capable melee material");
            foreach (var (mesh, model) in new[] { (healthy, "sickle"), (broken, "sickle_broken") })
            {
                // The donor renderers are gathered before the new model is attached, so
                // RemoveGeometry strips only the sword meshes.
                var donors = mesh.GetComponentsInChildren<MeshRenderer>(true);
                ItemArt.AttachStatic(go, model, material, mesh.gameObject.layer)
                    .SetParent(mesh, true);
                DonorVisuals.RemoveGeometry(donors);
            }
            ItemArt.RetargetItemLights(go, go.transform);
            var icon = UpgradeIcons.Load("sickle_inventory.png");
            if (icon != null) go.GetComponent<ItemAttributes>().icon = icon;
        }
        catch (Exception error)
        {
            Plugin.Log!.LogWarning("[Art] Keeping the sword look for the Boomerang Sickle: " + error.Message);
        }
    }

    // The first speed is measured from where the sickle spawned, not from the origin.
    void Awake() { _grab = GetComponent<PhysGrabObject>(); _lastPosition = transform.position; }

    private PhysGrabObject _grab;
    private PlayerAvatar _holder;
    private bool _wasHeld;
    private bool _gravity;
    private float _flight = -1f;
    private readonly HashSet<Enemy> _hit = new HashSet<Enemy>();
    private Vector3 _lastPosition;
    private float _nextWhoosh;
    private Sound _whoosh;

    /// <summary>A whoosh while the sickle moves fast and nobody holds it. Local only; no sync.</summary>
    private void Update()
    {
        if (_grab == null) return;
        var position = transform.position;
        // Speed is measured from the change in position per frame, because the host drives the
        // physics and the rigidbody velocity is not reliable on other peers.
        var speed = Time.deltaTime > 0f ? Vector3.Distance(position, _lastPosition) / Time.deltaTime : 0f;
        _lastPosition = position;
        // A held sickle, a slow sickle or a cue still cooling down skips the whoosh; 6 is in units
        // per second.
        if (_grab.playerGrabbing.Count > 0 || speed < 6f || Time.time < _nextWhoosh) return;
        try { _whoosh ??= ItemAudio.Cue("sickle_throw", .45f); }
        // Without its cue the sickle stays silent but keeps flying; no retry each frame.
        catch { _nextWhoosh = float.PositiveInfinity; return; }
        _whoosh.Play(position);
        _nextWhoosh = Time.time + .32f;
    }

    void FixedUpdate()
    {
        // Only the host or a single player steers the flight; other peers see the synced result.
        if (_grab == null || _grab.rb == null || !SemiFunc.IsMasterClientOrSingleplayer()) return;
        var rb = _grab.rb;
        var held = _grab.playerGrabbing.Count > 0;
        if (held)
        {
            var grabber = _grab.playerGrabbing[0];
            if (grabber != null && grabber.playerAvatar != null) _holder = grabber.playerAvatar;
            // Catching the sickle mid-flight lands it and gives back its gravity.
            if (_flight >= 0f) Land(rb);
        }
        else if (SickleRules.Thrown(_wasHeld, held, rb.velocity.magnitude) && _holder != null)
        {
            _flight = 0f;
            _hit.Clear();
            // The gravity setting is saved here so Land can put it back.
            _gravity = rb.useGravity;
            rb.useGravity = false;
        }
        _wasHeld = held;
        if (_flight < 0f) return;
        _flight += Time.fixedDeltaTime;
        // If the thrower is gone or disabled, the sickle drops where it is instead of flying back.
        if (_holder == null || _holder.isDisabled)
        {
            Land(rb);
            return;
        }
        // The return target is 1.1 above the holder's feet, roughly chest height.
        var center = _holder.transform.position + Vector3.up * 1.1f;
        var distance = Vector3.Distance(rb.position, center);
        if (SickleRules.Ends(_flight, distance))
        {
            Land(rb);
            return;
        }
        rb.angularVelocity = transform.up * SickleRules.Spin;
        if (SickleRules.Returning(_flight))
        {
            var target = (center - rb.position).normalized * SickleRules.ReturnSpeed;
            // Blending toward a 9 speed at 4 per second bends the path smoothly instead of
            // snapping it; the clamp keeps the blend within range at large time steps.
            rb.velocity = Vector3.Lerp(rb.velocity, target, Mathf.Clamp01(SickleRules.Steer * Time.fixedDeltaTime));
        }
    }

    private void Land(Rigidbody rb)
    {
        // A _flight of -1 means not flying, and OnCollisionEnter ignores hits while it holds.
        _flight = -1f;
        rb.useGravity = _gravity;
        rb.velocity *= .3f;
        rb.angularVelocity *= .2f;
    }

    /// <summary>Host-authoritative: first hit per enemy, and the vanilla pattern of direct health damage.</summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (_flight < 0f || !SemiFunc.IsMasterClientOrSingleplayer() || collision.collider == null) return;
        var body = collision.collider.GetComponentInParent<EnemyRigidbody>();
        var enemy = body != null ? body.enemy : null;
        // _hit.Add returns false for an enemy already hit on this throw, so each enemy takes
        // damage once per throw.
        if (enemy == null || !enemy.HasHealth || enemy.Health == null || enemy.Health.dead || !_hit.Add(enemy))
            return;
        // At near-zero speed the velocity has no usable direction, so the sickle's facing is used
        // instead.
        var direction = _grab.rb.velocity.sqrMagnitude > .01f ? _grab.rb.velocity.normalized : transform.forward;
        enemy.Health.Hurt(SickleRules.Damage(SkillEffects.Level(_holder, SkillCatalog.SickleThrow)), direction);
    }
}

/// <summary>
/// While the local player pushes a flame cart handle, raises the camera by a fixed lift (less while
/// crouching), stopping short of anything overhead. The prefix puts the camera back to its un-lifted
/// local position before the game's own update runs. The lift state is kept per camera instance in a
/// <see cref="ConditionalWeakTable{TKey,TValue}"/>, and is dropped whenever the view cannot be lifted.
/// </summary>
[HarmonyPatch(typeof(CameraPosition), nameof(CameraPosition.Update))]
internal static class CartDrivingView
{
    /// <summary>Layers that block the camera's climb.</summary>
    private static readonly int Obstructions = LayerMask.GetMask(
        "Default", "PhysGrabObject", "PhysGrabObjectCart", "PhysGrabObjectHinge", "StaticGrabObject");
    private const float FlameLift = .6f;
    private const float LiftSpeed = 2f;      // lift units per second
    private const float CameraRadius = .12f;
    /// <summary>The climb stays this far under whatever it hits overhead.</summary>
    private const float CeilingMargin = .04f;
    private static readonly ConditionalWeakTable<CameraPosition, ViewState> Views = new ConditionalWeakTable<CameraPosition, ViewState>();
    private sealed class ViewState
    {
        internal float Lift;
        internal Vector3 OriginalLocalPosition;
        internal Vector3 LiftedLocalPosition;
    }

    [HarmonyPrefix]
    private static void RestoreBasePosition(CameraPosition __instance)
    {
        // Undo last frame's lift if the camera still sits where it was lifted to.
        if (!Views.TryGetValue(__instance, out var view) || view.Lift <= 0f) return;
        var cameraTransform = __instance.transform;
        if (cameraTransform.localPosition == view.LiftedLocalPosition) cameraTransform.localPosition = view.OriginalLocalPosition;
    }

    [HarmonyPostfix]
    private static void ApplyView(CameraPosition __instance)
    {
        var player = PlayerAvatar.instance;
        // Any state where the view must not lift drops the stored lift, so none is restored later.
        if (player == null || !player.isLocal || player.deadSet || player.isDisabled || player.isTumbling ||
            player.isCrawling || player.spectating || __instance.overridePositionActive ||
            __instance.overridePositionTimer > 0f || GameDirector.instance == null ||
            GameDirector.instance.currentState != GameDirector.gameState.Main || SemiFunc.MenuLevel())
        {
            Views.Remove(__instance);
            return;
        }
        var wanted = HandleLift(player.physGrabber);
        // Crouching scales the climb down.
        if (player.isCrouching) wanted *= .6f;
        // No lift wanted and no stored state means there is nothing to ease down.
        if (wanted <= 0f && !Views.TryGetValue(__instance, out _)) return;
        var state = Views.GetValue(__instance, _ => new ViewState());
        // The lift eases at 2 per second, so a full 0.6 lift takes 0.3 s.
        var lift = Mathf.MoveTowards(state.Lift, wanted, LiftSpeed * Time.deltaTime);
        var cameraTransform = __instance.transform;
        state.Lift = Clearance(cameraTransform.position, lift);
        if (state.Lift <= 0f)
        {
            // The state is dropped only once no lift is wanted; a lift blocked overhead keeps its
            // entry.
            if (wanted <= 0f) Views.Remove(__instance);
            return;
        }
        // The un-lifted and lifted local positions are both stored, so the next prefix can check
        // the lift and undo it.
        state.OriginalLocalPosition = cameraTransform.localPosition;
        cameraTransform.position += Vector3.up * state.Lift;
        state.LiftedLocalPosition = cameraTransform.localPosition;
    }

    private static float HandleLift(PhysGrabber grabber)
    {
        if (grabber == null || !grabber.grabbed || grabber.grabbedPhysGrabObject == null) return 0f;
        return grabber.grabbedPhysGrabObject.TryGetComponent<FlameCartHandle>(out var handle) && handle.IsPushing(grabber)
            ? FlameLift : 0f;
    }

    private static float Clearance(Vector3 origin, float lift)
    {
        // A camera that already overlaps something gets no lift at all.
        if (lift <= 0f || Physics.CheckSphere(origin, CameraRadius, Obstructions, QueryTriggerInteraction.Ignore))
            return 0f;
        if (Physics.SphereCast(origin, CameraRadius, Vector3.up, out var hit,
                lift + CeilingMargin, Obstructions, QueryTriggerInteraction.Ignore))
            return Mathf.Min(lift, Mathf.Max(0f, hit.distance - CeilingMargin));
        return lift;
    }

}

internal sealed class ModConsumable : MonoBehaviour { public ConsumableKind kind; }

/// <summary>
/// Mod consumables are vanilla <see cref="ItemHealthPack"/>s tagged with a <see cref="ModConsumable"/>.
/// A high-priority prefix on <see cref="ItemHealthPack.Update"/> replaces the use effect for tagged
/// packs only (untagged packs run vanilla unchanged); a postfix on <see cref="ItemHealthPack.UsedRPC"/>
/// plays the item's use motion. Effects run on the host: when the effect finds nothing to act on, the
/// pack is rejected the vanilla way; otherwise it is used up.
///
/// Antidote cures the monster affliction. Adrenaline breaks monster holds on the user and grants a short
/// buff. Repair Kit finds the valuable within 3 m that lost the most value and restores part of that loss
/// through <see cref="ModNetwork.BroadcastRepair"/>; with no damaged valuable in range it is rejected.
/// </summary>
internal static class Consumables
{
    private static bool Use(ConsumableKind kind, PlayerAvatar user)
    {
        switch (kind)
        {
            case ConsumableKind.Antidote:
                MonsterAfflictions.Cure(user, ConsumableRules.AntidoteImmunitySeconds);
                return true;
            case ConsumableKind.Adrenaline:
                MonsterAfflictions.BreakFree(user);
                ReleaseNativeHolds(user);
                BuffPerks.GrantAdrenalineShot(user, ConsumableRules.AdrenalineSeconds);
                return true;
            // Every kind other than Antidote or Adrenaline falls through to Repair.
            default: return Repair(user);
        }
    }

    /// <summary>
    /// Stuns every spawned snatcher or floater that currently holds this player, so the hold is released.
    /// </summary>
    private static void ReleaseNativeHolds(PlayerAvatar user)
    {
        var director = EnemyDirector.instance;
        if (director == null || director.enemiesSpawned == null) return;
        // The list is copied first because stunning an enemy could change it during the loop.
        foreach (var spawned in director.enemiesSpawned.ToArray())
        {
            var enemy = spawned != null && spawned.Spawned ? spawned.Enemy : null;
            if (enemy == null || !enemy.HasStateStunned || enemy.StateStunned == null) continue;
            // Only an enemy whose own script targets THIS player is released.
            var snatcher = spawned.GetComponentInChildren<EnemySnatcher>();
            var tongueHold = snatcher != null && snatcher.playerTarget == user &&
                snatcher.tongueTargetType == EnemySnatcher.TongueTargetType.Player &&
                snatcher.tongueCommandState != EnemySnatcher.CommandState.None;
            var floater = spawned.GetComponentInChildren<EnemyFloater>();
            var swallow = floater != null && floater.targetPlayer == user &&
                floater.currentState is EnemyFloater.State.Grab or EnemyFloater.State.SwallowBite or EnemyFloater.State.SwallowFinish;
            if (tongueHold || swallow)
            {
                enemy.StateStunned.Set(ConsumableRules.AdrenalineStunSeconds);
                Plugin.Log!.LogInfo($"[Gear] Adrenaline Shot: {spawned.enemyName} let go of {SemiFunc.PlayerGetName(user)}.");
            }
        }
    }

    /// <summary>Repairs the valuable nearby with the largest loss, rejecting empty searches.</summary>
    private static bool Repair(PlayerAvatar user)
    {
        ValuableObject best = null;
        var largestLoss = 0f;
        foreach (var hit in Physics.OverlapSphere(user.transform.position + Vector3.up * .5f, ConsumableRules.RepairRange))
        {
            var valuable = hit.GetComponentInParent<ValuableObject>();
            if (valuable == null || BiggerSoulDropsEffect.IsEnemyValuable(valuable)) continue;
            var loss = valuable.dollarValueOriginal - valuable.dollarValueCurrent;
            // A valuable has to lose more than 0.5 above the current best to win, so
            // rounding-level losses never count.
            if (loss > largestLoss + .5f)
            {
                best = valuable;
                largestLoss = loss;
            }
        }
        if (best == null) return false;
        var repaired = ConsumableRules.Repaired(best.dollarValueOriginal, best.dollarValueCurrent);
        best.dollarValueCurrent = repaired;
        // Other peers apply the repaired value through the network broadcast.
        ModNetwork.Instance?.BroadcastRepair(best, repaired);
        // The logged amount assumes a repair of half the loss.
        Plugin.Log!.LogInfo($"[Gear] Repair Kit: {best.name} restored by ${largestLoss * ConsumableRules.RepairShare:0} for {SemiFunc.PlayerGetName(user)}.");
        return true;
    }

    [HarmonyPatch(typeof(ItemHealthPack), nameof(ItemHealthPack.UsedRPC))]
    private static class UseAnimation
    {
        [HarmonyPostfix]
        private static void Postfix(ItemHealthPack __instance)
        {
            if (__instance.GetComponent<ModConsumable>() != null)
                __instance.GetComponent<Visuals.ItemArtMotion>()?.Play();
        }
    }

    [HarmonyPatch(typeof(ItemHealthPack), nameof(ItemHealthPack.Update))]
    private static class UseEffect
    {
        /// <summary>
        /// Replaces <see cref="ItemHealthPack.Update"/> for tagged packs: light logic first, then on the
        /// host the mod effect in place of the heal. A failed effect rejects the pack like vanilla; a
        /// successful one removes the item, sends the used RPC and disables the toggle.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(ItemHealthPack __instance)
        {
            var item = __instance.GetComponent<ModConsumable>();
            // High priority lets this prefix run before other prefixes, so tagged packs skip the
            // vanilla heal.
            if (item == null) return true; // plain packs: the vanilla body runs unchanged
            // In the shop, tagged packs do nothing at all, not even their lights.
            if (SemiFunc.RunIsShop() || RunManager.instance.levelIsShop) return false;
            __instance.LightLogic();
            // Clients only run the lights; the effect runs once, on the host, while the pack is
            // toggled on and not yet used.
            if (!SemiFunc.IsMasterClientOrSingleplayer() || __instance.itemToggle == null ||
                !__instance.itemToggle.toggleState || __instance.used) return false;
            var user = SemiFunc.PlayerAvatarGetFromPhotonID(__instance.itemToggle.playerTogglePhotonID);
            if (user == null || user.isDisabled) return false; // the player left or died mid-pump
            if (!Use(item.kind, user))
            {
                // Nothing to act on: reject like vanilla.
                if (SemiFunc.IsMultiplayer()) __instance.photonView.RPC("RejectRPC", RpcTarget.All);
                else __instance.RejectRPC(default);
                __instance.itemToggle.ToggleItem(false);
                // The small upward push copies the vanilla reject feedback.
                __instance.physGrabObject.rb.AddForce(Vector3.up * 2f, ForceMode.Impulse);
                return false;
            }
            // The item is removed from the stats before the used RPC is sent, so the spent pack
            // does not come back in the saved inventory.
            StatsManager.instance.ItemRemove(__instance.itemAttributes.instanceName);
            if (SemiFunc.IsMultiplayer()) __instance.photonView.RPC("UsedRPC", RpcTarget.All);
            else __instance.UsedRPC(default);
            __instance.itemToggle.ToggleDisable(true);
            return false;
        }

    }
}
