/*
 * Draws a short-lived lightning strike at a point. Spawn makes a tagged object, and Build finds
 * the bounds of the nearest enemy's visible mesh, then adds six arcs, a flash quad that faces the
 * camera, a point light and a spark burst as its children. LateUpdate drives all of these from one
 * age counter. It redraws the arcs as fresh zigzags every 0.05 seconds and drops them out as the
 * fade falls. The flash is gone within 0.18 seconds, and the object destroys itself at 0.9
 * seconds. The quad and the two base materials are shared statics; each impact owns only its flash
 * tint copy, which OnDestroy frees.
 */
using System.Collections.Generic;
using IncreaseHardMod.Visuals;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    /// <summary>
    /// The pop where lightning lands — a flash, a zigzag crack that wraps
    /// the struck enemy, and a spark burst. It dies on its own.
    /// </summary>
    internal sealed class LightningImpact : MonoBehaviour
    {
        /// <summary>
        /// Core is the pale colour used for thin arcs and the flash tint; Glow is the blue used for
        /// wide arcs, the light and the sparks' end colour.
        /// </summary>
        static readonly Color Core = new Color(0.85f, 0.93f, 1f);
        static readonly Color Glow = new Color(0.35f, 0.62f, 1f);
        /// <summary>
        /// Total lifetime in seconds: LateUpdate destroys the object once _age reaches it, and fade
        /// runs linearly from 1 to 0 across it.
        /// </summary>
        const float Life = 0.9f;

        /// <summary>
        /// Created on first use and then reused by every later impact.
        /// </summary>
        static Material _flashMaterial, _sparkMaterial;
        static Mesh _quad;

        /// <summary>
        /// Six arcs: in LateUpdate, even indices become thin opaque core strands and odd indices
        /// become wide translucent glow strands.
        /// </summary>
        readonly List<LineRenderer> _arcs = new List<LineRenderer>();
        Transform _flash;
        Material _flashTint;
        Light _light;
        /// <summary>
        /// _body is the box the arcs wrap, from NearestBody; _rejag counts down the seconds until
        /// the next redraw.
        /// </summary>
        Bounds _body;
        float _age, _rejag;

        /// <summary>
        /// <paramref name="boltMaterial"/> is the bolt's own material — the
        /// cracks use it as-is.
        /// </summary>
        internal static void Spawn(Vector3 point, Material boltMaterial)
        {
            // The object carries Decoration, the same marker that NearestBody checks through
            // Decoration.Is when it skips renderers.
            var impact = new GameObject("IHM Lightning Impact",
                typeof(Decoration)).AddComponent<LightningImpact>();
            impact.transform.position = point;
            impact.Build(point, boltMaterial);
        }

        void Build(Vector3 point, Material boltMaterial)
        {
            _body = NearestBody(point);
            // Clamped body size, used for the light range and the spark spread. For example, an
            // extents magnitude of 0.1 gives 0.3, and 2.5 gives 1.6.
            float size = Mathf.Clamp(_body.extents.magnitude, 0.3f, 1.6f);

            // A few competing forks, so the shape is never one memorised twist.
            for (int arc = 0; arc < 6; arc++)
            {
                var line = new GameObject("Arc").AddComponent<LineRenderer>();
                line.transform.SetParent(transform, false);
                line.useWorldSpace = true;
                // The arcs draw with the caller's material as a shared reference, and this impact
                // never destroys it.
                line.sharedMaterial = boltMaterial;
                line.numCapVertices = 2;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.textureMode = LineTextureMode.Stretch;
                _arcs.Add(line);
            }

            // Quad and materials are static and built once, then shared by every impact; they are
            // never destroyed here. Each flash fades its own copy, destroyed with the impact.
            if (_quad == null) _quad = ProcMesh.UnitQuad("IHM Lightning Flash Quad");
            if (_flashMaterial == null)
                _flashMaterial = GlowTextures.Sprite(GlowTextures.Star, "IHM Lightning Flash", 3110);
            _flash = new GameObject("Flash").transform;
            _flash.SetParent(transform, false);
            _flash.gameObject.AddComponent<MeshFilter>().sharedMesh = _quad;
            var flashRenderer = _flash.gameObject.AddComponent<MeshRenderer>();
            // Each impact gets its own copy because LateUpdate changes its alpha; fading the
            // shared base would fade every flash at once.
            flashRenderer.sharedMaterial = _flashTint = new Material(_flashMaterial);
            flashRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            flashRenderer.receiveShadows = false;

            _light = new GameObject("Flash Light").AddComponent<Light>();
            _light.transform.SetParent(transform, false);
            _light.type = LightType.Point;
            _light.color = Glow;
            // For example, size 0.5 gives 2, which is raised to 2.5; size 1.6 gives 6.4.
            _light.range = Mathf.Clamp(size * 4f, 2.5f, 7f);
            _light.shadows = LightShadows.None;

            Sparks(size);
            // The arcs get positions at once, before the first LateUpdate.
            Rejag();
        }

        /// <summary>
        /// The struck enemy's visible mesh, nearest enemy within reach — the
        /// flash marks the actual hit, not the middle of the map. Falls back
        /// to a small box where there is nothing to wrap.
        /// </summary>
        static Bounds NearestBody(Vector3 point)
        {
            // Used when there is nothing to wrap: a 0.7-unit box centred on the hit.
            var fallback = new Bounds(point, Vector3.one * 0.7f);
            var director = EnemyDirector.instance;
            if (director == null || director.enemiesSpawned == null) return fallback;

            Enemy best = null;
            // Only enemies whose centre lies nearer than 2.5 units qualify, and the nearest of
            // them wins.
            float bestDistance = 2.5f;
            foreach (var parent in director.enemiesSpawned)
            {
                var enemy = parent != null ? parent.Enemy : null;
                if (enemy == null || !enemy.isActiveAndEnabled) continue;
                float distance = Vector3.Distance(enemy.CenterTransform != null
                    ? enemy.CenterTransform.position : enemy.transform.position, point);
                if (distance < bestDistance) { bestDistance = distance; best = enemy; }
            }
            if (best == null) return fallback;

            // Uses the health mesh parent when the enemy has one; otherwise it searches the whole
            // enemy hierarchy.
            var root = best.HasHealth && best.Health != null && best.Health.meshParent != null
                ? best.Health.meshParent.transform : best.transform;
            bool any = false;
            var bounds = fallback;
            foreach (var renderer in root.GetComponentsInChildren<Renderer>())
            {
                // Never frame the mod's own decorations.
                if (!(renderer is MeshRenderer or SkinnedMeshRenderer)
                    || !renderer.enabled || Decoration.Is(renderer)) continue;
                // The first renderer seeds the bounds rather than being merged into the fallback
                // box, so the hit point does not stretch the result.
                if (!any) { bounds = renderer.bounds; any = true; }
                else bounds.Encapsulate(renderer.bounds);
            }
            // Oversized bounds are capped at 3 units per axis, keeping the centre. For example, a
            // size of (8,2,2), with extents magnitude about 4.2, becomes (3,2,2).
            if (any && bounds.extents.magnitude > 3f)
                bounds = new Bounds(bounds.center, Vector3.Min(bounds.size, Vector3.one * 3f));
            // If no enabled mesh or skinned renderer was found, the small fallback box is
            // returned.
            return any ? bounds : fallback;
        }

        /// <summary>
        /// A dot on the outside of the enemy's own shape — the crack gets
        /// drawn around the mesh it struck, not somewhere above it.
        /// </summary>
        Vector3 SurfacePoint()
        {
            var outward = UnityEngine.Random.onUnitSphere;
            // Bias toward the viewer so the side you are looking at gets hit.
            var camera = Camera.main;
            // When a main camera exists, 85% of picks are folded onto the half facing the camera;
            // the other 15% may land anywhere.
            if (camera != null && UnityEngine.Random.value < 0.85f)
            {
                var towardCamera = (camera.transform.position - _body.center).normalized;
                // Reflecting across the plane normal to towardCamera flips only the component
                // along it, which turns the dot product positive.
                if (Vector3.Dot(outward, towardCamera) < 0f)
                    outward = Vector3.Reflect(outward, towardCamera);
            }
            // The point lies on an ellipsoid whose radii are the box half-sizes enlarged by 2%.
            // For example, extents (1,0.5,1) with an upward direction give a point 0.51 above the
            // centre.
            return _body.center + Vector3.Scale(outward, _body.extents * 1.02f);
        }

        /// <summary>A fresh zigzag, so the plasma keeps moving.</summary>
        void Rejag()
        {
            for (int a = 0; a < _arcs.Count; a++)
            {
                var line = _arcs[a];
                // Arc 0 starts at the landing point, joining the strike to the body; every other
                // arc runs between two surface points.
                var fromPoint = a == 0 ? transform.position : SurfacePoint();
                var toPoint = SurfacePoint();
                // Push the whole crack outward off the surface, so the middle
                // of it bulges like the outside of a balloon instead of
                // cutting back through the mesh it hit.
                var bulge = ((fromPoint + toPoint) * 0.5f - _body.center).normalized
                    * _body.extents.magnitude * 0.25f;
                // 15 points make 14 segments, so t steps by 1/14.
                const int Points = 15;
                line.positionCount = Points;
                // Jitter radius. For example, an extents magnitude of 1 gives 0.12, clamped
                // between 0.03 and 0.18.
                float jag = Mathf.Clamp(_body.extents.magnitude * 0.12f, 0.03f, 0.18f);
                for (int i = 0; i < Points; i++)
                {
                    float t = i / (float)(Points - 1);
                    var point = Vector3.Lerp(fromPoint, toPoint, t)
                        + bulge * Mathf.Sin(t * Mathf.PI);
                    // The endpoints are not jittered, so each arc stays pinned to its start and
                    // end points.
                    if (i > 0 && i < Points - 1) point += UnityEngine.Random.insideUnitSphere * jag;
                    line.SetPosition(i, point);
                }
            }
        }

        void Sparks(float size)
        {
            if (_sparkMaterial == null)
                _sparkMaterial = GlowTextures.Sprite(GlowTextures.Soft, "IHM Lightning Spark", 3105);
            var burst = new GameObject("Sparks").AddComponent<ParticleSystem>();
            burst.transform.SetParent(transform, false);
            // A new ParticleSystem starts playing by default, and Unity does not allow
            // main.duration to be changed while it plays, so the system is stopped and cleared
            // first.
            burst.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = burst.main;
            main.loop = false; main.playOnAwake = false; main.duration = 0.2f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.18f, 0.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(2.5f, 7f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.055f);
            main.startColor = new ParticleSystem.MinMaxGradient(Color.white, new Color(0.55f, 0.8f, 1f));
            main.gravityModifier = 1.4f;
            main.maxParticles = 80;
            var emission = burst.emission;
            emission.rateOverTime = 0f;
            // 34 sparks at once and 14 more at 0.12 s make 48, under the cap of 80. All of them
            // are gone by 0.62 s, before the impact ends at 0.9 s.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 34), new ParticleSystem.Burst(0.12f, 14) });
            var shape = burst.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            // For example, size 1 gives 0.15, and size 1.6 is capped at 0.2.
            shape.radius = Mathf.Min(size * 0.15f, 0.2f);
            var colors = burst.colorOverLifetime;
            colors.enabled = true;
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Glow, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colors.color = gradient;
            var renderer = burst.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = _sparkMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Stretch;
            renderer.velocityScale = 0.05f;
            renderer.lengthScale = 1.5f;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            burst.Play();
        }

        /// <summary>
        /// Frees only the per-impact tint; the shared statics and the bolt material stay alive.
        /// </summary>
        void OnDestroy() => Destroy(_flashTint);

        void LateUpdate()
        {
            _age += Time.deltaTime;
            if (_age >= Life) { Destroy(gameObject); return; }
            float fade = 1f - _age / Life;

            _rejag -= Time.deltaTime;
            // _rejag starts at 0, so the first frame goes negative and redraws at once; after
            // that, redraws come every 0.05 s.
            if (_rejag <= 0f) { _rejag = 0.05f; Rejag(); }

            for (int a = 0; a < _arcs.Count; a++)
            {
                var line = _arcs[a];
                // Arc a stays eligible while fade exceeds a/6 × 0.8. Arc 0 lasts to the end, but
                // arc 5 lasts only while fade is above 0.667, which is the first 0.3 s. Eligible
                // arcs also skip about 15% of frames, making them flicker.
                bool lit = fade > a / (float)_arcs.Count * 0.8f && UnityEngine.Random.value > 0.15f;
                line.enabled = lit;
                if (lit)
                {
                    bool hotCore = a % 2 == 1;
                    // Width falls to 40% as fade reaches 0, and the end width is half the start
                    // width, so each arc tapers.
                    float width = (hotCore ? 0.11f : 0.022f) * (0.4f + 0.6f * fade);
                    line.startWidth = width; line.endWidth = width * 0.5f;
                    var color = hotCore ? Glow : Core;
                    color.a = (hotCore ? 0.38f : 1f) * fade;
                    line.startColor = line.endColor = color;
                }
            }

            var camera = Camera.main;
            // Runs from 1 at spawn down to 0 at 0.18 s; after that, the flash object stays
            // inactive.
            float flashFade = Mathf.Clamp01(1f - _age / 0.18f);
            _flash.gameObject.SetActive(flashFade > 0f);
            if (flashFade > 0f && camera != null)
            {
                // Forward points from the camera to the flash, so the quad faces the viewer, and
                // it rolls an extra 400 degrees per second of age.
                _flash.rotation = Quaternion.LookRotation(_flash.position
                    - camera.transform.position, camera.transform.up) * Quaternion.Euler(0, 0, _age * 400f);
                // The flash grows from 0.5 to 1.3 as it fades, multiplied by the body's extents
                // magnitude clamped to between 0.5 and 1.5.
                _flash.localScale = Vector3.one * Mathf.Lerp(0.5f, 1.3f, 1f - flashFade)
                    * Mathf.Clamp(_body.extents.magnitude, 0.5f, 1.5f);
                _flashTint.color = new Color(Core.r, Core.g, Core.b, flashFade);
            }
            // At age 0, the base intensity is 7.6; once the flash ends, it is 1.6 × fade. Either
            // value is scaled by a random 0.75–1.25 each frame, even when there is no camera.
            _light.intensity = (flashFade * 6f + fade * 1.6f) * (0.75f + UnityEngine.Random.value * 0.5f);
        }
    }
}
