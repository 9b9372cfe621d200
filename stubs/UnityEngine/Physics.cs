// Stand-in for UnityEngine's physics (colliders, queries, rigid bodies), written from the mod's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public struct LayerMask
    {
        // Fixed layer table: Unity's built-ins, then the game's layers from 8.
        public static readonly string[] Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "PhysGrabObject", "PhysGrabObjectCart", "PhysGrabObjectHinge", "Enemy", "StaticGrabObject", "Triggers", "Ignore Collision",
            "RoomVolume", "LevelGeneration", "CollisionCheck", "HideTriggers", "NavmeshOnly", "PlayerOnlyCollision", "Wall", "Grabbable",
            "", "", "", "", "", "", "", "",
        };

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int i = NameToLayer(n);
                if (i >= 0) mask |= 1 << i;
            }
            return mask;
        }
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(Names, layerName);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public class Collision
    {
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public GameObject gameObject => collider?.gameObject;
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => _gameObject?.GetComponentInParent<Rigidbody>(true);
        /// <summary>
        /// A plain Collider here has zero-size bounds at its transform's position, so queries and
        /// contacts treat it as a point. Unity's bounds enclose the collider's real shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, new Vector3(0f, 0f, 0f));
        // World sphere for sphere shapes; boxes and capsules use their world AABB.
        public virtual bool WorldSphere(out Vector3 center, out float radius) { center = default; radius = 0f; return false; }

        // World AABB of a local box (center, size) under this transform.
        public Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            var t = transform;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3(center.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
                    center.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f), center.z + size.z * ((i & 4) == 0 ? -0.5f : 0.5f));
                var w = t.TransformPoint(local);
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
        public override Bounds bounds => BoxBounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);
        public float radius { get; set; } = 0.5f;
        public override bool WorldSphere(out Vector3 c, out float r)
        {
            c = transform.TransformPoint(center);
            var s = transform.lossyScale;
            r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return true;
        }
        public override Bounds bounds
        {
            get { WorldSphere(out var c, out var r); return new Bounds(c, new Vector3(2f * r, 2f * r, 2f * r)); }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 _velocity;
        public Vector3 velocity { get => _velocity; set => _velocity = value; }
        public Vector3 linearVelocity { get => _velocity; set => _velocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // The velocity changes at once here, so reading velocity right after AddForce already
            // shows the change. Unity stores the force and applies it during the next physics
            // step.
            _velocity = _velocity + Physics.DeltaV(force, mode, mass);
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        // Pairs touching after the last step, so OnCollisionEnter fires once per contact.
        public static HashSet<(Collider, Collider)> Contacts = new HashSet<(Collider, Collider)>();
        private const float Skin = 1e-3f;
        // Braking of a sliding body, in m/s²: a fast slide stops within a second.
        private const float Friction = 5f;

        /// <summary>
        /// Empty here: queries read transforms directly, so there is nothing to sync. In Unity this
        /// pushes pending Transform changes to the physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        public static Vector3 DeltaV(Vector3 f, ForceMode mode, float mass)
        {
            float dt = Time.fixedDeltaTime, m = mass <= 0f ? 1f : mass;
            return mode switch
            {
                ForceMode.Force => f * (dt / m),
                ForceMode.Acceleration => f * dt,
                ForceMode.Impulse => f * (1f / m),
                _ => f,
            };
        }

        public static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<Collider>();
            foreach (var go in EngineLoop.AllObjects)
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (var c in go._components)
                    if (c is Collider col && !col._destroyed && col.enabled && (triggers || !col.isTrigger)) list.Add(col);
            }
            return list;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, default, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, default, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, default, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(center, direction, 0f, RotatedExtents(halfExtents, orientation), maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layermask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Length > 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (var col in Candidates(layerMask, queryTriggerInteraction))
            {
                // Colliders that are not spheres are tested through their world AABB, so a rotated
                // box collider can be reported where Unity, which tests the exact shape, would not
                // report it.
                var p = col.WorldSphere(out var c, out var r) ? c : Clamp(position, col.bounds.min, col.bounds.max);
                if ((p - position).magnitude <= radius + r) found.Add(col);
            }
            return found.ToArray();
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The query box is widened to the AABB of the rotated box, so a rotated query can find
            // colliders outside the box itself. Unity tests the oriented box.
            var e = RotatedExtents(halfExtents, orientation);
            Vector3 min = center - e, max = center + e;
            var found = new List<Collider>();
            foreach (var col in Candidates(layerMask, queryTriggerInteraction))
            {
                if (col.WorldSphere(out var c, out var r))
                {
                    if ((Clamp(c, min, max) - c).magnitude <= r) found.Add(col);
                }
                else
                {
                    var b = col.bounds;
                    if (Overlap(min, max, b.min, b.max, 0f)) found.Add(col);
                }
            }
            return found.ToArray();
        }

        // One cast: a ray swept by a sphere radius or by box half-extents (targets grown by that much).
        private static bool Cast(Vector3 origin, Vector3 direction, float radius, Vector3 halfExt, float maxDistance, int layerMask,
            QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            float len = direction.magnitude;
            if (len < 1e-8f) return false;
            var d = direction * (1f / len);
            float best = maxDistance;
            bool found = false;
            foreach (var col in Candidates(layerMask, q))
            {
                float t; Vector3 n;
                // Box casts, and every cast against a collider that is not a sphere, hit the
                // target's AABB grown by the radius and half-extents. Corners are therefore square
                // rather than rounded, and box colliders are treated as axis-aligned. Unity sweeps
                // the exact shapes.
                if (col.WorldSphere(out var c, out var r) && halfExt == new Vector3(0f, 0f, 0f))
                {
                    if (!RaySphere(origin, d, c, r + radius, out t)) continue;
                    n = (origin + d * t - c).normalized;
                }
                else
                {
                    var b = col.bounds;
                    var grow = halfExt + new Vector3(radius, radius, radius);
                    if (!RayBox(origin, d, b.min - grow, b.max + grow, out t, out n)) continue;
                }
                if (t > best) continue;
                best = t;
                found = true;
                var extent = radius + Math.Abs(n.x) * halfExt.x + Math.Abs(n.y) * halfExt.y + Math.Abs(n.z) * halfExt.z;
                hit = new RaycastHit { point = origin + d * t - n * extent, normal = n, distance = t, collider = col };
            }
            return found;
        }

        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            var m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            t = 0f;
            if (cc <= 0f) return false; // starts inside: not reported, like Unity
            float disc = b * b - cc;
            if (b > 0f || disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i]) { t = 0f; normal = default; return false; }
                    continue;
                }
                float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) tExit = t2;
            }
            t = tEnter;
            normal = default;
            if (axis < 0 || tEnter > tExit || tEnter < 0f) return false; // a start inside is not reported, like Unity
            float s = dd[axis] > 0f ? -1f : 1f;
            normal = axis == 0 ? new Vector3(s, 0f, 0f) : axis == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s);
            return true;
        }

        private static Vector3 RotatedExtents(Vector3 e, Quaternion q)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f && (q.w == 0f || q.w == 1f || q.w == -1f)) return e; // identity or default
            Vector3 ax = q * new Vector3(e.x, 0f, 0f), ay = q * new Vector3(0f, e.y, 0f), az = q * new Vector3(0f, 0f, e.z);
            return new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
        }

        public static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) => new Vector3(
            Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z));

        private static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, float margin) =>
            amin.x <= bmax.x + margin && amax.x >= bmin.x - margin && amin.y <= bmax.y + margin && amax.y >= bmin.y - margin
            && amin.z <= bmax.z + margin && amax.z >= bmin.z - margin;

        /// <summary>
        /// Unlike Unity's physics engine, this steps velocity and position with a plain Euler
        /// update. It resolves contacts only as axis-aligned box overlaps, with no bounce and no
        /// exchange of momentum by mass.
        /// </summary>
        public static void Simulate(float dt)
        {
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var go in EngineLoop.AllObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var comp in go._components.ToArray())
                {
                    if (comp is not Rigidbody body || body._destroyed || body.isKinematic) continue;
                    var v = body._velocity;
                    if (body.useGravity) v = v + gravity * dt;
                    v = v * Math.Clamp(1f - body.drag * dt, 0f, 1f);
                    body._velocity = v;
                    var t = body.transform;
                    t.position = t.position + v * dt;
                    var w = body.angularVelocity * Math.Clamp(1f - body.angularDrag * dt, 0f, 1f);
                    body.angularVelocity = w;
                    if (!body.freezeRotation && w.magnitude > 1e-6f) t.rotation = AxisAngle(w * (1f / w.magnitude), w.magnitude * dt) * t.rotation;
                    Collide(body, touching);
                }
            }
            Contacts = touching;
        }

        private static void Collide(Rigidbody body, HashSet<(Collider, Collider)> touching)
        {
            var own = new List<Collider>();
            foreach (var c in body.gameObject.GetComponentsInChildren<Collider>(false))
                if (c.enabled && ReferenceEquals(c.attachedRigidbody, body)) own.Add(c);
            if (own.Count == 0) return;
            var others = Candidates(AllLayers, QueryTriggerInteraction.Collide);
            foreach (var mine in own)
                foreach (var other in others)
                {
                    if (ReferenceEquals(other.attachedRigidbody, body)) continue;
                    Bounds a = mine.bounds, b = other.bounds;
                    if (!Overlap(a.min, a.max, b.min, b.max, Skin)) continue;
                    var key = mine.GetInstanceID() < other.GetInstanceID() ? (mine, other) : (other, mine);
                    // Only Enter messages are sent. Unity also sends OnCollisionStay,
                    // OnCollisionExit, OnTriggerStay and OnTriggerExit, and none of these ever
                    // arrive here.
                    bool fresh = !Contacts.Contains(key) && !touching.Contains(key);
                    if (mine.isTrigger || other.isTrigger)
                    {
                        if (!Overlap(a.min, a.max, b.min, b.max, 0f)) continue;
                        touching.Add(key);
                        if (fresh)
                        {
                            SendTo(other, "OnTriggerEnter", mine, typeof(Collider));
                            SendTo(mine, "OnTriggerEnter", other, typeof(Collider));
                        }
                        continue;
                    }
                    touching.Add(key);
                    if (fresh)
                    {
                        var otherBody = other.attachedRigidbody;
                        var rel = body._velocity - (otherBody != null ? otherBody._velocity : new Vector3(0f, 0f, 0f));
                        SendTo(mine, "OnCollisionEnter", new Collision { collider = other, rigidbody = otherBody, relativeVelocity = rel }, typeof(Collision));
                        SendTo(other, "OnCollisionEnter", new Collision { collider = mine, rigidbody = body, relativeVelocity = -rel }, typeof(Collision));
                    }
                    // Only this body is pushed and slowed here. Another rigidbody is changed only
                    // in its own pass of the loop, with no weighting by mass, whereas Unity
                    // resolves both bodies together by their masses.
                    Resolve(body, a, b, other.attachedRigidbody);
                }
        }

        // Pushes the body out along the axis of least penetration and stops it moving into the other.
        private static void Resolve(Rigidbody body, Bounds a, Bounds b, Rigidbody ground)
        {
            float px = Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x);
            float py = Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y);
            float pz = Math.Min(a.max.z, b.max.z) - Math.Max(a.min.z, b.min.z);
            if (px <= 0f || py <= 0f || pz <= 0f) return;
            var v = body._velocity;
            Vector3 push;
            if (px <= py && px <= pz)
            {
                float s = a.center.x >= b.center.x ? 1f : -1f;
                push = new Vector3(s * px, 0f, 0f);
                if (v.x * s < 0f) v.x = 0f;
            }
            else if (py <= pz)
            {
                float s = a.center.y >= b.center.y ? 1f : -1f;
                push = new Vector3(0f, s * py, 0f);
                if (v.y * s < 0f) v.y = 0f;
                // Resting on it: friction brakes the slide over it (a cart carries its load along).
                if (s > 0f)
                {
                    var under = ground != null && !ground.isKinematic ? ground._velocity : new Vector3(0f, 0f, 0f);
                    float rx = v.x - under.x, rz = v.z - under.z, slide = (float)Math.Sqrt(rx * rx + rz * rz);
                    float keep = Math.Max(0f, 1f - Friction * Time.fixedDeltaTime / Math.Max(slide, 1e-6f));
                    v.x = under.x + rx * keep; v.z = under.z + rz * keep;
                }
            }
            else
            {
                float s = a.center.z >= b.center.z ? 1f : -1f;
                push = new Vector3(0f, 0f, s * pz);
                if (v.z * s < 0f) v.z = 0f;
            }
            body._velocity = v;
            body.transform.position = body.transform.position + push;
        }

        // Collision messages go to the collider's object and to its body's object.
        private static void SendTo(Collider receiver, string message, object arg, Type argType)
        {
            var targets = new List<GameObject> { receiver.gameObject };
            var rb = receiver.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.gameObject, receiver.gameObject)) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go._components.ToArray())
                    if (!c._destroyed) Messages.Send(c, message, arg, argType);
        }

        private static Quaternion AxisAngle(Vector3 axis, float radians)
        {
            float s = (float)Math.Sin(radians * 0.5f);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(radians * 0.5f));
        }
    }
}
