/*
 * Turns a grenade's detonation into one of the modded bursts: smoke, cryo or glue. ModGrenade
 * replaces the grenade's detonation event with one that plays a burst sound, reads the thrower's
 * upgrade rank and calls ModGrenades.Burst; the master or single-player game then removes the
 * spent grenade. Burst draws the particles wherever it runs. On the master it also either records
 * a timed smoke cloud or freezes or roots enemies within the GrenadeRules radius. The recorded
 * clouds feed a Harmony prefix that blocks enemy sight lines through them, and a postfix on level
 * change clears them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using IncreaseHardMod.Visuals;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>
    /// The visible part of the modded grenades, and the whole of the smoke.
    /// The burst's visual plays on every client; the effects and the vision
    /// cloud are applied by the master.
    /// </summary>
    internal sealed class ModGrenade : MonoBehaviour
    {
        /// <summary>
        /// Chooses the audio cue names, the skill used for rank, and the burst type.
        /// </summary>
        public GrenadeKind kind;

        ItemGrenade _grenade;
        Sound _arm, _burst;
        /// <summary>
        /// Holds last frame's isActive, so the arm sound plays only when the grenade turns active.
        /// </summary>
        bool _armed;

        void Start()
        {
            _grenade = GetComponent<ItemGrenade>();
            // Without an ItemGrenade this component does nothing, because Update also returns
            // early.
            if (_grenade == null) return;
            try
            {
                _arm = ItemAudio.Cue("gear_arm", 0.35f);
                // The cue name comes from the kind, for example Cryo gives "cryo_burst". After an
                // exception, the cues may stay null, and the ?. calls skip playback.
                _burst = ItemAudio.Cue(kind.ToString().ToLowerInvariant() + "_burst", 0.75f);
            }
            catch (Exception e) { Plugin.Log.LogWarning($"[Audio] No cue for the {kind} grenade: {e.Message}"); }
            // Assigning a new UnityEvent discards any listeners already on onDetonate, so only the
            // handler below runs on detonation.
            _grenade.onDetonate = new UnityEngine.Events.UnityEvent();
            _grenade.onDetonate.AddListener(() =>
            {
                _burst?.Play(transform.position);
                // Rank is read from the player who activated the grenade, at the moment of
                // detonation.
                ModGrenades.Burst(kind, transform.position, ModGrenades.Rank(kind, _grenade.activatorPlayerAvatar));
                // Spent, it is the host's to remove.
                if (SemiFunc.IsMasterClientOrSingleplayer()) DecoyGrenade.Remove(gameObject);
            });
        }

        void Update()
        {
            if (_grenade == null) return;
            if (_grenade.isActive && !_armed) _arm?.Play(transform.position);
            _armed = _grenade.isActive;
        }
    }

    internal static class ModGrenades
    {
        /// <summary>
        /// A smoke sphere that blocks vision until Time.time reaches Until; only the master branch
        /// of Burst adds these.
        /// </summary>
        struct Cloud { internal Vector3 Center; internal float Until, Radius; }
        static readonly List<Cloud> Clouds = new List<Cloud>();

        /// <summary>Upgrade rank of the throwing player.</summary>
        internal static int Rank(GrenadeKind kind, PlayerAvatar thrower)
        {
            // Every kind other than Smoke or Cryo falls through to the glue skill.
            string id = kind == GrenadeKind.Smoke ? Skills.SkillCatalog.SmokeGrenade
                : kind == GrenadeKind.Cryo ? Skills.SkillCatalog.CryoGrenade : Skills.SkillCatalog.GlueGrenade;
            return Skills.SkillEffects.Level(thrower, id);
        }

        internal static void Burst(GrenadeKind kind, Vector3 at, int rank)
        {
            // The visual runs before the master check, so each client that calls Burst shows the
            // particles.
            Visual(kind, at, rank);
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            if (kind == GrenadeKind.Smoke)
            {
                // Expired clouds are pruned only here; in the meantime, Hidden skips them by
                // checking Until.
                Clouds.RemoveAll(c => c.Until <= Time.time);
                // The cloud is centred 0.8 above the burst. For example, rank 1 lasts 14 s with
                // radius 4.95.
                Clouds.Add(new Cloud { Center = at + Vector3.up * 0.8f,
                    Until = Time.time + GrenadeRules.SmokeDuration(rank),
                    Radius = GrenadeRules.Radius(kind, rank) });
                return;
            }
            float radius = GrenadeRules.Radius(kind, rank);
            var director = EnemyDirector.instance;
            if (director == null || director.enemiesSpawned == null) return;
            // Iterates a copy, so changes to the spawned list during the loop cannot break the
            // enumeration.
            foreach (var parent in director.enemiesSpawned.ToArray())
            {
                var enemy = parent != null && parent.Spawned ? parent.Enemy : null;
                if (enemy == null || !enemy.isActiveAndEnabled) continue;
                Vector3 position = enemy.CenterTransform != null
                    ? enemy.CenterTransform.position : enemy.transform.position;
                // Distance is measured from the enemy's centre, and an enemy exactly at the radius
                // is included.
                if (!GrenadeRules.Within(position.x, position.y, position.z,
                        at.x, at.y, at.z, radius)) continue;
                // For example, cryo at rank 2 freezes for 4 s. Any other kind (glue) calls
                // StickyRoot.Send with a null first argument.
                if (kind == GrenadeKind.Cryo) GearEffects.FreezeEnemy(enemy, GrenadeRules.CryoDuration(rank));
                else StickyRoot.Send(null, enemy);
            }
        }

        internal static bool Hidden(Vector3 from, Vector3 to)
        {
            if (Clouds.Count == 0) return false;
            float now = Time.time;
            foreach (var cloud in Clouds)
                if (cloud.Until > now && GrenadeRules.Hides(from.x, from.y, from.z, to.x, to.y, to.z,
                        cloud.Center.x, cloud.Center.y, cloud.Center.z, cloud.Radius)) return true;
            return false;
        }

        internal static void ClearLevel() => Clouds.Clear();

        static void Visual(GrenadeKind kind, Vector3 at, int rank)
        {
            var go = new GameObject("IHM " + kind + " Grenade Burst");
            go.transform.position = at + Vector3.up * 0.3f;
            var system = go.AddComponent<ParticleSystem>();
            // Stopped and cleared first, because Unity does not allow duration to be changed while
            // the system plays.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = system.main;
            main.loop = false; main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var shape = system.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            var emission = system.emission;
            var colors = system.colorOverLifetime;
            colors.enabled = true;
            var gradient = new Gradient();
            Color tint;
            float linger;
            if (kind == GrenadeKind.Smoke)
            {
                tint = new Color(0.42f, 0.43f, 0.45f, 0.85f);
                // Emission stops 3 s before the cloud expires. At rank 0, emission runs 9 s and
                // the last puffs, living up to 4.5 s, are gone by 13.5 s, while the cloud record
                // ends at 12 s.
                main.duration = GrenadeRules.SmokeDuration(rank) - 3f;
                main.startLifetime = new ParticleSystem.MinMaxCurve(3f, 4.5f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.8f);
                main.startSize = new ParticleSystem.MinMaxCurve(2.2f, 3.6f);
                main.maxParticles = 220;
                // Puffs start within 55% of the cloud radius; at rank 0, that is 4.5 × 0.55 =
                // 2.475.
                shape.radius = GrenadeRules.Radius(kind, rank) * 0.55f;
                emission.rateOverTime = 26f;
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 60) });
                // The object is kept 5 s past the smoke duration, which outlasts the last puff.
                linger = GrenadeRules.SmokeDuration(rank) + 5f;
                // Alpha fades in over the first 15% of each puff's life, so new puffs do not pop
                // in.
                gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0.9f, 0.7f), new GradientAlphaKey(0f, 1f) });
            }
            else
            {
                // Cryo is tinted pale blue; any other kind here (glue) is pink.
                tint = kind == GrenadeKind.Cryo ? new Color(0.62f, 0.88f, 1f, 0.9f)
                    : new Color(1f, 0.45f, 0.85f, 0.9f);
                main.duration = 0.2f;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);
                // Top speed scales with the radius; for example, glue at rank 0 gives 4.5 × 2.2 =
                // 9.9, and the drag below slows the particles.
                main.startSpeed = new ParticleSystem.MinMaxCurve(2f, GrenadeRules.Radius(kind, rank) * 2.2f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.7f);
                main.maxParticles = 160;
                shape.radius = 0.3f;
                emission.rateOverTime = 0f;
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 140) });
                var limit = system.limitVelocityOverLifetime;
                limit.enabled = true;
                limit.drag = 3f;
                // 2.5 s covers the 0.2 s emission plus the 1.2 s maximum particle lifetime.
                linger = 2.5f;
                gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.5f), new GradientAlphaKey(0f, 1f) });
            }
            main.startColor = tint;
            colors.color = gradient;
            var renderer = system.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = GlowTextures.Sprite(GlowTextures.Soft,
                "IHM " + kind + " Grenade", kind == GrenadeKind.Smoke ? 3000 : 3100);
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            system.Play();
            UnityEngine.Object.Destroy(go, linger);
        }

        [HarmonyPatch(typeof(EnemyVision), "VisionTrigger")]
        static class NativeVision
        {
            // Natives do not look through the cloud.
            [HarmonyPrefix]
            static bool Prefix(EnemyVision __instance, PlayerAvatar player)
            {
                // With no clouds, no player or no vision transform, returning true lets the game's
                // VisionTrigger run unchanged.
                if (Clouds.Count == 0 || player == null || __instance.VisionTransform == null)
                    return true;
                Vector3 from = __instance.VisionTransform.position;
                // Targets the player's vision transform when there is one; otherwise, a point one
                // unit above the player's position.
                Vector3 to = player.PlayerVisionTarget != null && player.PlayerVisionTarget.VisionTransform != null
                    ? player.PlayerVisionTarget.VisionTransform.position
                    : player.transform.position + Vector3.up;
                // Returning false makes Harmony skip the game's VisionTrigger for this call, so a
                // line through smoke does not trigger the enemy's sight.
                return !Hidden(from, to);
            }
        }

        [HarmonyPatch(typeof(RunManager), "ChangeLevel")]
        static class Reset { [HarmonyPostfix] static void Postfix() => ClearLevel(); }
    }

    /// <summary>
    /// The grenades' pure rules.
    /// </summary>
    internal static class GrenadeRules
    {
        internal const float SmokeRadius = 4.5f, SmokeSeconds = 12f;
        internal const float SmokeTouchRange = 1.5f;
        internal const float CryoRadius = 4f, CryoSeconds = 3f;
        internal const float GlueRadius = 4.5f;

        /// <summary>
        /// Base radius: Cryo 4, Glue 4.5, and any other kind the smoke value of 4.5.
        /// </summary>
        internal static float Radius(GrenadeKind kind) => kind switch
        {
            GrenadeKind.Cryo => CryoRadius,
            _ => kind == GrenadeKind.Glue ? GlueRadius : SmokeRadius,
        };
        internal static float Radius(GrenadeKind kind, int rank)
        {
            // Rank is clamped to 0–3. For example, glue at rank 2 gives 4.5 × 1.3 = 5.85, cryo at
            // rank 2 gives 4 × 1.2 = 4.8, and rank 9 counts as 3.
            rank = Math.Max(0, Math.Min(3, rank));
            // Glue opens wider per rank than the others.
            float growth = kind == GrenadeKind.Glue ? 0.15f : 0.1f;
            return Radius(kind) * (1f + growth * rank);
        }
        /// <summary>
        /// Ranges from 12 s at rank 0 to 18 s at rank 3.
        /// </summary>
        internal static float SmokeDuration(int rank) =>
            SmokeSeconds + 2f * Math.Max(0, Math.Min(3, rank));
        /// <summary>
        /// Ranges from 3 s at rank 0 to 4.5 s at rank 3.
        /// </summary>
        internal static float CryoDuration(int rank) =>
            CryoSeconds + 0.5f * Math.Max(0, Math.Min(3, rank));

        /// <summary>Does the segment from <paramref name="a"/> to
        /// <paramref name="b"/> pass through the sphere? A viewer standing in
        /// the cloud is hidden from everyone outside it.</summary>
        internal static bool Hides(float ax, float ay, float az, float bx, float by, float bz,
            float cx, float cy, float cz, float radius)
        {
            float dx = bx - ax, dy = by - ay, dz = bz - az;
            // This is the squared segment length, not the length itself.
            float length = dx * dx + dy * dy + dz * dz;
            // Endpoints within 1.5 units of each other are never hidden, which also keeps the
            // division below away from zero.
            if (length <= SmokeTouchRange * SmokeTouchRange) return false;
            // t is the centre's projection onto the segment as a fraction of its length, clamped
            // so the closest point stays between the endpoints.
            float t = ((cx - ax) * dx + (cy - ay) * dy + (cz - az) * dz) / length;
            t = Math.Max(0f, Math.Min(1f, t));
            float px = ax + dx * t - cx, py = ay + dy * t - cy, pz = az + dz * t - cz;
            // Compares squared values. For example, a = (0,0,0), b = (10,0,0) and centre (5,3,0)
            // give t = 0.5 and a distance of 3, so radius 4.5 hides the line.
            return px * px + py * py + pz * pz <= radius * radius;
        }

        internal static bool Within(float ax, float ay, float az, float bx, float by, float bz, float radius)
        {
            float dx = bx - ax, dy = by - ay, dz = bz - az;
            // Compares squared distances, which avoids a square root, and a point exactly at the
            // radius counts as within.
            return dx * dx + dy * dy + dz * dz <= radius * radius;
        }
    }
}
