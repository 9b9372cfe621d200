/*
 * Clones an existing shop shelf onto free walls of the shop level and adds new ItemVolume pads on
 * each clone, at the same poses the vanilla pads have on the original. On the host, HostBegin
 * resets the shared static layout, and each HostBuild call finds the shelf with the most pads of
 * one kind. It then searches outward for wall spots, builds clones with pads, and Broadcast sends
 * the source name, source position, clone position and yaw of every copy. Other clients store that
 * layout in OnEvent, and Update builds the missing clones once their level is generated. Update
 * also clears the layout outside the shop and rebroadcasts on the host when the player count
 * changes.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IncreaseHardMod.Upgrades;

// A copy of a shop shelf piece (a rack, with the same display pads as the
// original) fixed onto a nearby wall. The copy is a clone of this client's
// already-built shelf with its scripts and rigidbodies removed, so it is
// just furniture.
//
// The master client builds the layout and sends it to the other players
// with a custom event; each client then builds its own copies.
internal sealed class UpgradeShelfRack : MonoBehaviour, IOnEventCallback
{
    // Custom event code.
    internal const byte EventCode = 151;

    /// <summary>
    /// Caps the total across all HostBuild calls since HostBegin, because Copies accumulates.
    /// OnEvent also rejects layouts with more entries than this.
    /// </summary>
    private const int MaxCopies = 6;

    // Clearance between the shelf and the wall it is put on.
    private const float WallGap = 0.03f;

    // Keep some room in front of the shelf.
    private const float FrontClearance = 1.4f;

    // Last applied layout: the source shelf and where each copy stands.
    private struct Copy
    {
        /// <summary>
        /// Clients use the name and position to find their own instance of the source shelf.
        /// </summary>
        public string Source;
        public Vector3 SourcePos;
        public Vector3 Pos;
        public float Yaw;
        /// <summary>
        /// The clone on this client. On a receiving client it is null until Update builds it.
        /// </summary>
        public GameObject Built;
    }

    /// <summary>
    /// Static, so it is shared by every component instance and by both the host and client paths.
    /// </summary>
    private static readonly List<Copy> Copies = new();

    // For the host: player count at the last broadcast. The host sends the
    // layout again when it changes, so joining players receive it too.
    private static int _sentPlayers = -1;

    /// <summary>
    /// Time of the last accepted layout. Non-host clients keep Copies outside the shop for 30
    /// seconds after it.
    /// </summary>
    private static float _receivedAt;

    private void OnEnable()
    {
        // The registration is needed for OnEvent to receive custom events. It is undone in
        // OnDisable.
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    // ---------------- host ----------------

    internal static void HostBegin()
    {
        // The clones built earlier are not destroyed here. Since the player count is never -1, the
        // next host Update broadcasts again.
        Copies.Clear();
        _sentPlayers = -1;
    }

    internal static List<ItemVolume> HostBuild(ShopManager shop, int wanted)
    {
        // Up to 4 upgrade shelf copies per call, against 1 for the consumables stand.
        return HostBuild(shop, wanted, SemiFunc.itemVolume.upgrade, "Upgrade Shelf", 4);
    }

    // Same for the consumables stand.
    internal static List<ItemVolume> HostBuildConsumableStand(ShopManager shop, int wanted)
    {
        return HostBuild(shop, wanted, SemiFunc.itemVolume.healthPack, "Consumables Stand", 1);
    }

    // Build the copies with their pads, then publish the layout.
    private static List<ItemVolume> HostBuild(ShopManager shop, int wanted,
        SemiFunc.itemVolume kind, string what, int maxCopies)
    {
        var result = new List<ItemVolume>();
        // Returns an empty list without broadcasting when nothing is wanted or there is no shop.
        if (wanted <= 0 || shop == null) return result;

        if (!FindSourceShelf(shop, kind, out var source, out var poses))
        {
            Plugin.Log.LogWarning($"[Shop] No shelf found to copy for the {what}.");
            return result;
        }

        int before = Copies.Count;
        var bounds = LocalBounds(source);
        var back = BackAxis(source, bounds);
        // Stops at the per-call cap, the overall MaxCopies, or once enough pads exist. For
        // example, wanted 5 from a shelf with 4 pads gives one copy with 4 pads, then a second
        // copy with 1.
        for (int i = 0; i < maxCopies && Copies.Count < MaxCopies && result.Count < wanted; i++)
        {
            // Instantiate syncs physics, so later searches see earlier clones as obstacles. A
            // failed search therefore ends the loop.
            if (!FindWallSpot(source, bounds, back, out var pos, out var yaw)) break;
            var built = Instantiate(source, pos, yaw);
            if (built == null) break;
            Copies.Add(new Copy
            {
                Source = source.name, SourcePos = source.position,
                Pos = pos, Yaw = yaw, Built = built,
            });
            var rot = Quaternion.Euler(0f, yaw, 0f);
            foreach (var p in poses)
            {
                if (result.Count >= wanted) break;
                var pad = new GameObject("IHM " + what + " Slot");
                // The stored shelf-local pose is turned by the copy's yaw and offset by its
                // position. SetParent keeps the world pose.
                pad.transform.SetPositionAndRotation(pos + rot * p.position, rot * p.rotation);
                pad.transform.SetParent(built.transform, true);
                var iv = pad.AddComponent<ItemVolume>();
                iv.itemVolume = kind;
                iv.itemSecretShopType = SemiFunc.itemSecretShopType.none;
                result.Add(iv);
            }
        }

        if (Copies.Count == before)
            Plugin.Log.LogWarning($"[Shop] No free wall for the {what}.");
        else
            Plugin.Log.LogInfo($"[Shop] {what}: {Copies.Count - before} copy(ies) of '{source.name}' with {result.Count} slot(s).");
        // Called even when no copy was added. Broadcast itself returns when there is nothing to
        // send or this is not the master in a room.
        Broadcast();
        return result;
    }

    // The shelf that holds the most vanilla pads of this kind, with the
    // pads' poses relative to it.
    private static bool FindSourceShelf(ShopManager shop, SemiFunc.itemVolume kind, out Transform best, out List<Pose> poses)
    {
        best = null;
        poses = new List<Pose>();
        var posesByShelf = new Dictionary<Transform, List<Pose>>();
        foreach (var iv in shop.itemVolumes)
        {
            if (iv == null || iv.itemVolume != kind) continue;
            // Climbing the pad's parents comes first. The downward raycast is only a fallback for
            // pads not parented under their shelf.
            var above = FurnitureAbove(iv.transform) ?? FurnitureUnder(iv.transform.position);
            if (above == null) continue;
            if (!posesByShelf.TryGetValue(above, out var list)) posesByShelf[above] = list = new List<Pose>();
            // Poses are kept in the shelf's own frame, without scale, so they can be replayed at
            // any new position and yaw.
            list.Add(new Pose(Flat(above, iv.transform.position),
                Quaternion.Inverse(above.rotation) * iv.transform.rotation));
        }
        foreach (var kv in posesByShelf)
        {
            // The strict comparison keeps the earlier group on a tie.
            if (kv.Value.Count > poses.Count) { best = kv.Key; poses = kv.Value; }
        }
        return best != null;
    }

    // 0 = no visible renderers, or shelf sized without a collider,
    // 1 = shelf sized with a collider,
    // -1 = too big to be furniture (stop climbing).
    private static int Furniture(Transform t)
    {
        var b = WorldBounds(t);
        if (b == null) return 0;
        var s = b.Value.size;
        // Limits are checked on the world-space renderer box of the whole subtree.
        if (s.x >= 4.5f || s.z >= 4.5f || s.y >= 3.5f) return -1; // walls, rooms
        return t.GetComponentInChildren<Collider>() != null ? 1 : 0;
    }

    // The furniture transform over the vanilla pad; only pieces really
    // bigger than a shelf (walls) stop the climb.
    private static Transform FurnitureAbove(Transform slot)
    {
        Transform result = null;
        // Returns the outermost collider-bearing ancestor below the first too-big one. For
        // example, pad, then shelf (1), then room (-1) gives the shelf.
        for (var t = slot.parent; t != null; t = t.parent)
        {
            var f = Furniture(t);
            if (f < 0) { return result; }
            if (f > 0) result = t;
        }
        return result;
    }

    private static Transform FurnitureUnder(Vector3 point)
    {
        // The ray starts 0.1 above the pad and reaches 1 unit down, so only something right under
        // the pad counts.
        if (!Physics.Raycast(point + Vector3.up * 0.1f, Vector3.down,
                out var hit, 1f, ~0, QueryTriggerInteraction.Ignore)) return null;
        // No shop furniture is a physics object; props and the player
        // stand on the shelf and would be mistaken for it.
        if (hit.collider.GetComponentInParent<PhysGrabObject>() != null) return null;
        Transform result = null;
        for (var t = hit.collider.transform; t != null; t = t.parent)
        {
            var f = Furniture(t);
            if (f < 0) return result;
            if (f > 0) result = t;
        }
        return result;
    }

    private static Bounds? WorldBounds(Transform t)
    {
        Bounds? b = null;
        foreach (var r in t.GetComponentsInChildren<Renderer>())
        {
            if (!r.enabled || r is ParticleSystemRenderer) continue;
            if (b == null) { b = r.bounds; continue; }
            // Bounds is a struct inside a nullable, so it is copied out, grown and stored back.
            var bb = b.Value; bb.Encapsulate(r.bounds); b = bb;
        }
        return b;
    }

    private static Vector3 Flat(Transform shelf, Vector3 world)
    {
        // Converts a world point into the shelf's rotation frame, ignoring its scale.
        return Quaternion.Inverse(shelf.rotation) * (world - shelf.position);
    }

    // Bounds of the renderers in the shelf's own coordinates (right-angle
    // rotations keep them axis aligned).
    private static Bounds LocalBounds(Transform shelf)
    {
        var bounds = new Bounds(Vector3.zero, Vector3.zero);
        bool has = false;
        // An empty result is a zero-size box at the shelf origin when no renderer is enabled.
        foreach (var r in shelf.GetComponentsInChildren<Renderer>())
        {
            if (!r.enabled || r is ParticleSystemRenderer) continue;
            var b = r.bounds;
            for (int i = 0; i < 8; i++)
            {
                var c = new Vector3(
                    (i & 1) == 0 ? b.min.x : b.max.x,
                    (i & 2) == 0 ? b.min.y : b.max.y,
                    (i & 4) == 0 ? b.min.z : b.max.z);
                var l = Flat(shelf, c);
                if (!has) { bounds = new Bounds(l, Vector3.zero); has = true; }
                else bounds.Encapsulate(l);
            }
        }
        return bounds;
    }

    // The shelf side that is against a wall.
    private static Vector3 BackAxis(Transform shelf, Bounds local)
    {
        // Casts outward from each side face. The side whose obstruction is nearest within 1.5
        // units wins, and with no hit the result stays back.
        var axes = new[] { Vector3.forward, Vector3.back, Vector3.right, Vector3.left };
        var origin = shelf.position + shelf.rotation * local.center;
        int mask = SemiFunc.LayerMaskGetVisionObstruct();
        float best = float.MaxValue;
        var back = Vector3.back;
        foreach (var a in axes)
        {
            var dir = shelf.rotation * a; dir.y = 0f; dir.Normalize();
            // Half-size along that axis: with extents (0.8, 1, 0.3) and axis forward, ex is 0.3.
            float ex = Mathf.Abs(Vector3.Dot(local.extents,
                new Vector3(Mathf.Abs(a.x), 0f, Mathf.Abs(a.z))));
            // Starting 0.02 units past the face keeps the ray from hitting the shelf itself.
            if (Physics.Raycast(origin + dir * (ex + 0.02f), dir,
                    out var hit, 1.5f, mask, QueryTriggerInteraction.Ignore)
                && hit.distance < best) { best = hit.distance; back = a; }
        }
        return back;
    }

    // ---------------- wall finding ----------------

    // A position where the shelf fits against a solid wall, away from
    // the truck and clear of other objects.
    private static bool FindWallSpot(Transform source, Bounds local, Vector3 back,
        out Vector3 pos, out float yaw)
    {
        pos = default; yaw = 0f;
        int mask = SemiFunc.LayerMaskGetVisionObstruct();
        var origin = source.position;
        var spots = new List<Vector3>();
        // 15 rings from 1.5 to 12 units, in steps of 0.75, times 16 directions give 240
        // candidates. Non-truck level points are added, and all are sorted nearest first.
        for (float d = 1.5f; d <= 12f; d += 0.75f)
            for (int k = 0; k < 16; k++)
            {
                float a = k * Mathf.PI / 8f;
                spots.Add(origin + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * d);
            }
        var level = SemiFunc.LevelPointsGetAll();
        if (level != null)
            foreach (var lp in level)
                if (lp != null && !lp.Truck) spots.Add(lp.transform.position);
        spots.Sort((a, b) => (a - origin).sqrMagnitude.CompareTo((b - origin).sqrMagnitude));
        // The shelf's half-depth along its back axis.
        float depth = Mathf.Abs(Vector3.Dot(local.extents,
            new Vector3(Mathf.Abs(back.x), 0f, Mathf.Abs(back.z))));
        // Shrunk by 0.04 so merely touching the floor or wall does not count as overlap.
        var boxHalf = local.extents - new Vector3(0.04f, 0.04f, 0.04f);
        foreach (var pt in spots)
        {
            if (!Physics.Raycast(pt + Vector3.up * 1.2f, Vector3.down,
                    out var floor, 3f, mask, QueryTriggerInteraction.Ignore)) continue;
            // The floor must be within 8 degrees of flat.
            if (Vector3.Angle(floor.normal, Vector3.up) > 8f) continue;
            var head = floor.point + Vector3.up * 0.9f;
            for (int k = 0; k < 4; k++)
            {
                // The four directions follow the source's yaw, so clones stay at right angles to
                // it.
                var dir = Quaternion.Euler(0f, k * 90f + source.eulerAngles.y, 0f) * Vector3.forward;
                if (!Physics.Raycast(head, dir, out var wall, 2.5f, mask, QueryTriggerInteraction.Ignore)) continue;
                // The wall must face back along the ray, within about 32 degrees, since the dot
                // product must be at least 0.85.
                if (Vector3.Dot(wall.normal, -dir) < 0.85f) continue;
                // The turn that points the shelf's back axis along dir, so its back faces the
                // wall.
                float q = Vector3.SignedAngle(back, dir, Vector3.up);
                var rot = Quaternion.Euler(0f, q, 0f);
                // The box center is placed depth plus gap from the wall. Subtracting the rotated
                // horizontal center offset aligns the bounds, not the pivot.
                var p = wall.point - dir * (depth + WallGap)
                    - rot * new Vector3(local.center.x, 0f, local.center.z);
                // Lifts the copy so the bottom of its bounds rests on the floor hit.
                p.y = floor.point.y - local.min.y;
                var check = p + rot * local.center + Vector3.up * WallGap;
                // Checked against all layers, so earlier clones and props also block a spot.
                if (Physics.CheckBox(check, boxHalf, rot, ~0, QueryTriggerInteraction.Ignore)) continue;
                // Keep the room in front of the shelf.
                var front = check - dir * (depth + 0.05f);
                // Rejects the spot if anything blocks within FrontClearance in front of the shelf,
                // at 0.9 height.
                if (Physics.Raycast(new Vector3(front.x, floor.point.y + 0.9f, front.z), -dir,
                        FrontClearance, mask, QueryTriggerInteraction.Ignore)) continue;
                pos = p; yaw = q; return true;
            }
        }
        return false;
    }

    private static GameObject Instantiate(Transform source, Vector3 pos, float yaw)
    {
        var clone = Object.Instantiate(source.gameObject, pos, Quaternion.Euler(0f, yaw, 0f));
        clone.name = "IHM Shop Rack (" + source.name + ")";
        // The clone has no parent, so lossyScale reproduces the source's world size.
        clone.transform.localScale = source.lossyScale;
        var scripts = clone.GetComponentsInChildren<MonoBehaviour>(true);
        // Removing every script and rigidbody at once leaves static geometry with colliders only.
        for (int i = scripts.Length - 1; i >= 0; i--)
            if (scripts[i] != null) Object.DestroyImmediate(scripts[i]);
        foreach (var rb in clone.GetComponentsInChildren<Rigidbody>(true))
            Object.DestroyImmediate(rb);
        // Pushes the new transform to physics so the next casts and overlap checks in the same
        // frame see the clone.
        Physics.SyncTransforms();
        return clone;
    }

    // ---------------- client checks + send ----------------

    private void Update()
    {
        if (Copies.Count == 0) return;
        bool host = SemiFunc.IsMasterClientOrSingleplayer();
        // Only in the shop.
        if (!SemiFunc.RunIsShop())
        {
            // The host clears at once. A client keeps the layout for 30 seconds after receiving
            // it, so one received while RunIsShop is still false is not lost straight away.
            if (host || Time.time - _receivedAt > 30f) Copies.Clear();
            return;
        }
        // Clients wait for level generation, so the source shelf can be found. Copies whose source
        // is not found yet are retried next frame.
        if (!host && LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
        {
            // Build any copy that is still missing on this client.
            for (int i = 0; i < Copies.Count; i++)
            {
                var c = Copies[i]; if (c.Built != null) continue;
                var source = FindSource(c.Source, c.SourcePos); if (source == null) continue;
                c.Built = Instantiate(source, c.Pos, c.Yaw);
                Copies[i] = c;
            }
        }
        // A change in player count triggers a resend, so players who joined late get the layout.
        if (host && PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount != _sentPlayers)
            Broadcast();
    }

    private static Transform FindSource(string name, Vector3 at)
    {
        // Only sources within 0.5 units of the recorded position match. Transforms under earlier
        // clones are skipped by their root name.
        Transform best = null; float bestDistance = 0.5f;
        foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
        {
            if (t.name != name || t.root.name.StartsWith("IHM Shop Rack", StringComparison.Ordinal)) continue;
            float d = Vector3.Distance(t.position, at);
            if (d < bestDistance) { bestDistance = d; best = t; }
        }
        return best;
    }

    private static void Broadcast()
    {
        if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient || Copies.Count == 0) return;
        _sentPlayers = PhotonNetwork.CurrentRoom.PlayerCount;
        var names = new string[Copies.Count];
        // Seven floats per copy: source x, y, z, then copy x, y, z, then yaw.
        var data = new float[Copies.Count * 7];
        for (int i = 0; i < Copies.Count; i++)
        {
            var c = Copies[i];
            names[i] = c.Source;
            data[i * 7 + 0] = c.SourcePos.x; data[i * 7 + 1] = c.SourcePos.y; data[i * 7 + 2] = c.SourcePos.z;
            data[i * 7 + 3] = c.Pos.x; data[i * 7 + 4] = c.Pos.y; data[i * 7 + 5] = c.Pos.z;
            data[i * 7 + 6] = c.Yaw;
        }
        // Sent reliably to the other players only, since the host already has its clones.
        PhotonNetwork.RaiseEvent(EventCode, new object[] { names, data },
            new RaiseEventOptions { Receivers = ReceiverGroup.Others }, SendOptions.SendReliable);
    }

    public void OnEvent(EventData ev)
    {
        if (ev.Code != EventCode) return;
        // Only events from the current master client are accepted.
        if (PhotonNetwork.MasterClient == null || ev.Sender != PhotonNetwork.MasterClient.ActorNumber) return;
        if (ev.CustomData is not object[] objs || objs.Length != 2
            || objs[0] is not string[] names
            || objs[1] is not float[] data
            || names.Length > MaxCopies || data.Length != names.Length * 7)
        {
            return;
        }
        // One bad value or name rejects the whole layout.
        foreach (float v in data)
            if (float.IsNaN(v) || float.IsInfinity(v) || Mathf.Abs(v) > 100000f) return;
        foreach (string n in names)
            if (string.IsNullOrEmpty(n) || n.Length > 128) return;
        // A repeat send with the same count, while every copy is already built, is ignored. Only
        // the count is compared.
        if (Copies.Count == names.Length
            && Copies.TrueForAll(c => c.Built != null)) return;
        // Otherwise the old clones are destroyed and replaced by entries with no Built object,
        // which Update then builds.
        foreach (var c in Copies) if (c.Built != null) Object.Destroy(c.Built);
        Copies.Clear();
        for (int i = 0; i < names.Length; i++)
            Copies.Add(new Copy
            {
                Source = names[i],
                SourcePos = new Vector3(data[i * 7], data[i * 7 + 1], data[i * 7 + 2]),
                Pos = new Vector3(data[i * 7 + 3], data[i * 7 + 4], data[i * 7 + 5]),
                Yaw = data[i * 7 + 6],
            });
        _receivedAt = Time.time;
    }
}
