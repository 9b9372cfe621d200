/*
 * Builds a pink glue splat where something was hit. It makes a seeded puddle mesh at the floor, a
 * few strands that stretch from the puddle up to the host, a one-off burst of droplets and, for a
 * monster, a coat drawn over each of its active renderers. Create runs Build at once. After that,
 * Update animates the splat each frame: it grows with an ease-out over GrowSeconds, and after
 * Release it melts over MeltSeconds and then destroys itself. Refresh cancels a melt that is under
 * way. OnDestroy frees the meshes, materials and objects the blob tracks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IncreaseHardMod.Visuals;

/// <summary>
/// A lump of glue, grown where it hit. It lands as a fast splat with strands up to the
/// host, and once the host lets go it melts and fades away.
/// </summary>
internal sealed class GlueBlob : MonoBehaviour
{
    /// <summary>
    /// Colour of the fallback puddle material and of the splash droplets.
    /// </summary>
    private static readonly Color Pink = new(0.95f, 0.36f, 0.68f);

    private const float GrowSeconds = 0.22f;
    private const float MeltSeconds = 0.55f;

    /// <summary>
    /// Objects this blob must destroy itself. The strands have no parent and the coat twins hang
    /// under the host's renderers, so neither goes away with this GameObject.
    /// </summary>
    private readonly List<GameObject> _owned = [];

    // One noodle per strand: a growing tube from the splat up to the host.
    private readonly List<(Mesh mesh, Vector3[] buffer, Vector3 from, Vector3 to, float radius, float sag)> _strands = [];

    /// <summary>
    /// Unity's null check is also true once the host is destroyed, and Update treats that as a
    /// release.
    /// </summary>
    private Transform? _host;
    private Bounds _localBody;
    private bool _monster;

    private GameObject? _puddle;
    private Material? _puddleMaterial;
    private Material? _coatMaterial;

    private float _began;
    /// <summary>
    /// Negative means not melting. Release sets the start time once, and Refresh puts it back to
    /// -1.
    /// </summary>
    private float _meltAt = -1f;

    internal static GlueBlob Create(Transform host, Bounds body, int seed, IReadOnlyList<Renderer>? renderers, bool monster)
    {
        var blob = new GameObject("IHM Glue", typeof(Decoration)).AddComponent<GlueBlob>();
        // Build runs before the blob is returned, so the caller gets a blob that is already placed
        // and showing its first frame of growth.
        blob.Build(host, body, seed, renderers, monster);
        return blob;
    }

    /// <summary>The host has let go: start melting.</summary>
    internal void Release()
    {
        // Repeated releases keep the first start time, so the melt clock is not restarted.
        if (_meltAt < 0f)
        {
            _meltAt = Time.time;
        }
    }

    /// <summary>Bricked again: the glue stays until this host lets go again.</summary>
    internal void Refresh() => _meltAt = -1f;

    private void Build(Transform host, Bounds body, int seed, IReadOnlyList<Renderer>? renderers, bool monster)
    {
        _host = host;
        _monster = monster;
        _began = Time.time;
        _localBody = new Bounds(host.InverseTransformPoint(body.center), body.size);

        var random = new System.Random(seed);
        // Every random value comes from this one seeded sequence, so a seed gives the same splat
        // only if the order of Range calls stays the same.
        float Range(float a, float b) => a + ((float)random.NextDouble() * (b - a));

        // A monster's splat is sized to its footprint; anything else gets a fixed puddle.
        var footprint = Mathf.Max(body.extents.x, body.extents.z);
        // For example, a footprint of 0.5 gives 0.675. A footprint of 0.2 would give 0.27 and is
        // raised to 0.45, and a footprint of 2 would give 2.7 and is capped at 1.7.
        var radius = monster ? Mathf.Clamp(footprint * 1.35f, 0.45f, 1.7f) : 0.55f;
        var foot = Floor(body.center, body.min.y);
        transform.position = foot;

        var shader = GlueShader.Shader;
        // If the glue shader is missing, the fallback Standard material is used, and the glue-only
        // floats below are skipped.
        _puddleMaterial = shader == null ? Fallback() : new Material(shader) { name = "IHM Glue puddle" };
        if (shader != null)
        {
            _puddleMaterial.SetFloat("_Scale", 3.5f);
            _puddleMaterial.SetFloat("_Inflate", 0.004f);
            _puddleMaterial.SetFloat("_Wobble", 0.003f);
        }

        _puddle = new GameObject("IHM Glue puddle")
        {
            layer = host.gameObject.layer,
        };
        _puddle.transform.SetParent(transform, false);
        _puddle.transform.localRotation = Quaternion.Euler(0f, Range(0f, 360f), 0f);
        // A small lift so the puddle does not lie exactly in the floor surface.
        _puddle.transform.localPosition = Vector3.up * 0.006f;
        _puddle.AddComponent<MeshFilter>().sharedMesh = GlueMesh.Puddle(seed, radius);
        Quiet(_puddle.AddComponent<MeshRenderer>(), _puddleMaterial);
        _owned.Add(_puddle);

        var strandCount = monster ? 5 : 3;
        for (var i = 0; i < strandCount; i++)
        {
            // Each strand gets an even slot around the circle, moved by up to 0.3 of a slot. With
            // 3 strands, i = 1 and a jitter of +0.3 give 1.3 × 2π / 3 ≈ 2.72 rad.
            var angle = ((i + Range(-0.3f, 0.3f)) * Mathf.PI * 2f) / strandCount;
            var direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            var ground = foot + (direction * radius * Range(0.45f, 0.8f));

            // Monster: up to the lower part of its body. Otherwise: a short nub beside the host.
            var tip = monster
                ? new Vector3(
                    body.center.x + (direction.x * body.extents.x * 0.7f),
                    body.min.y + (body.size.y * Range(0.12f, 0.32f)),
                    body.center.z + (direction.z * body.extents.z * 0.7f))
                : host.position + (direction * 0.14f) + (Vector3.up * Range(0.2f, 0.55f));

            var mesh = GlueMesh.NewStrand();
            var strand = new GameObject("IHM Glue strand")
            {
                layer = host.gameObject.layer,
            };
            // Strand vertices are written in world coordinates, so the strand object has to stay
            // at the root with an identity transform.
            strand.transform.SetParent(null, false);
            strand.AddComponent<MeshFilter>().sharedMesh = mesh;
            Quiet(strand.AddComponent<MeshRenderer>(), _puddleMaterial);
            _owned.Add(strand);
            // The ground end is stored in world space, but the tip is stored in host-local space
            // so it follows the host as it moves. The buffer matches NewStrand's vertex count. A
            // monster's radius ranges from 0.021 to 0.036.
            _strands.Add((mesh, new Vector3[GlueMesh.StrandSides * (GlueMesh.StrandSegments + 1)], ground, host.InverseTransformPoint(tip), (monster ? 0.03f : 0.02f) * Range(0.7f, 1.2f), Range(0.1f, 0.22f)));
        }

        // Only a monster is coated.
        if (monster && shader != null && renderers != null)
        {
            Coat(renderers, body, shader);
        }

        Splash(foot + (Vector3.up * 0.3f), radius);
        // Running one frame now sets the puddle scale and strand shapes before anything is drawn.
        Update();
    }

    private static Vector3 Floor(Vector3 centre, float bottom)
    {
        // The ray starts at least 0.3 above the body's bottom and looks 6 units down. If it hits
        // nothing, the point below the centre at the bottom of the bounds is used.
        var origin = new Vector3(centre.x, Mathf.Max(centre.y, bottom + 0.3f), centre.z);

        return !Physics.Raycast(origin, Vector3.down, out var hit, 6f, SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore)
            ? new Vector3(centre.x, bottom, centre.z)
            : hit.point;
    }

    /// <summary>
    /// Twins of the monster's own meshes: the same geometry, skinned or posed identically,
    /// drawn with the glue coat material on top.
    /// </summary>
    private void Coat(IReadOnlyList<Renderer> renderers, Bounds body, Shader shader)
    {
        // For example, an extents magnitude of 1 gives an inflate of 0.02 and a scale of 9.
        var radius = Mathf.Clamp(body.extents.magnitude, 0.3f, 3f);

        _coatMaterial = new Material(shader)
        {
            name = "IHM Glue coat",
            renderQueue = 3016,
        };
        _coatMaterial.SetFloat("_Coat", 1f);
        _coatMaterial.SetFloat("_Base", body.min.y);
        _coatMaterial.SetFloat("_Height", body.size.y);
        _coatMaterial.SetFloat("_Coverage", 0.34f);
        _coatMaterial.SetFloat("_Inflate", Mathf.Clamp(radius * 0.02f, 0.012f, 0.045f));
        _coatMaterial.SetFloat("_Scale", Mathf.Clamp(9f / radius, 4f, 16f));
        _coatMaterial.SetFloat("_Fade", 0f);

        foreach (var original in renderers)
        {
            // Null, disabled or inactive renderers get no coat.
            if (original == null || !original.enabled || !original.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (original is SkinnedMeshRenderer skinned && skinned.sharedMesh != null)
            {
                var coat = Twin(original).AddComponent<SkinnedMeshRenderer>();
                coat.sharedMesh = skinned.sharedMesh;
                // The twin shares the source's bones, so the coat deforms with the same skeleton.
                coat.bones = skinned.bones;
                coat.rootBone = skinned.rootBone;

                // Padded bounds, so the animated coat is not culled while still on screen.
                var bounds = skinned.localBounds;
                bounds.Expand(0.4f);
                coat.localBounds = bounds;

                Quiet(coat, _coatMaterial, skinned.sharedMesh.subMeshCount);
            }
            else if (original is MeshRenderer && original.TryGetComponent<MeshFilter>(out var filter) && filter.sharedMesh != null)
            {
                var coat = Twin(original);
                coat.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                Quiet(coat.AddComponent<MeshRenderer>(), _coatMaterial, filter.sharedMesh.subMeshCount);
            }
        }
    }

    /// <summary>A child of the renderer it twins, tagged as a decoration.</summary>
    private GameObject Twin(Renderer source)
    {
        var twin = new GameObject("IHM Glue Twin", typeof(Decoration))
        {
            layer = source.gameObject.layer,
        };
        // Setting the parent without keeping world position leaves an identity local pose, so the
        // twin lies exactly over its source.
        twin.transform.SetParent(source.transform, false);
        _owned.Add(twin);
        return twin;
    }

    private static void Quiet(Renderer renderer, Material material, int slots = 1)
    {
        // One slot per sub-mesh: a renderer only draws a sub-mesh that has a slot.
        var materials = new Material[Mathf.Max(1, slots)];
        for (var i = 0; i < materials.Length; i++)
        {
            materials[i] = material;
        }

        renderer.sharedMaterials = materials;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
    }

    private static Material Fallback()
    {
        var material = new Material(Shader.Find("Standard"))
        {
            name = "IHM Glue fallback",
            color = Pink,
        };
        material.SetFloat("_Glossiness", 0.92f);
        material.SetFloat("_Metallic", 0.05f);
        return material;
    }

    private void Splash(Vector3 at, float radius)
    {
        var burst = new GameObject("IHM Glue splash");
        burst.transform.position = at;

        var particles = burst.AddComponent<ParticleSystem>();
        // A particle system's duration cannot be changed while it is playing, so it is stopped and
        // cleared before it is configured.
        particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        var main = particles.main;
        main.loop = false;
        main.playOnAwake = false;
        main.duration = 0.1f;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.7f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 2.6f + radius);
        main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.11f);
        main.startColor = new Color(Pink.r, Pink.g, Pink.b, 0.95f);
        main.gravityModifier = 1.6f;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 60;

        var shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Hemisphere;
        shape.radius = 0.15f;

        var emission = particles.emission;
        emission.rateOverTime = 0f;
        // There is no continuous emission, only one burst of 36 at time zero. That is below the
        // cap of 60.
        emission.SetBursts(new ParticleSystem.Burst[] { new(0f, 36) });

        var renderer = burst.GetComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = GlowTextures.Sprite(GlowTextures.Soft, "IHM Glue droplets", 3000);
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        particles.Play();
        // The burst is removed 1.5 s later, after the longest droplet life of 0.7 s. It is not in
        // _owned, so it outlives a blob that is destroyed sooner.
        Destroy(burst, 1.5f);
    }

    private void Update()
    {
        // Ease-out growth.
        var grow = Mathf.Clamp01((Time.time - _began) / GrowSeconds);
        // At half of GrowSeconds the raw value is 0.5, which eases to 1 - 0.25 = 0.75.
        grow = 1f - ((1f - grow) * (1f - grow));

        var melt = _meltAt < 0f ? 0f : Mathf.Clamp01((Time.time - _meltAt) / MeltSeconds);

        // A host that vanishes before any release starts the melt. The blob is destroyed only once
        // the melt is complete.
        if (melt >= 1f || (_host == null && _meltAt < 0f))
        {
            if (_host == null)
            {
                Release();
            }

            if (melt >= 1f)
            {
                Destroy(gameObject);
                return;
            }
        }

        // The puddle widens as it melts, and flattens.
        var widen = Mathf.Lerp(0.25f, 1f, grow) * (1f + (0.18f * melt));
        // For example, grow 1 and melt 0.5 give a width of 1.09 and a height of 1 × (1 - 0.4) =
        // 0.6.
        _puddle!.transform.localScale = new Vector3(widen, Mathf.Lerp(0.4f, 1f, grow) * (1f - (melt * 0.8f)), widen);

        var fade = grow * (1f - melt);
        // The fallback Standard material has no _Fade, so only a glue-shader puddle fades.
        if (_puddleMaterial!.HasProperty("_Fade"))
        {
            _puddleMaterial.SetFloat("_Fade", fade);
        }

        if (_coatMaterial != null)
        {
            _coatMaterial.SetFloat("_Fade", fade);
        }

        // Once the host is gone, the strands keep their last shape while the puddle melts.
        if (_host == null)
        {
            return;
        }

        foreach (var (mesh, buffer, from, toLocal, radius, sag) in _strands)
        {
            var tip = _host.TransformPoint(toLocal);
            // The strand's free end travels from the ground point to the tip as it grows.
            var end = Vector3.Lerp(from, tip, grow);

            // The strands thin out in the first part of the melt.
            var thickness = radius * grow * (1f - Mathf.Clamp01(melt * 2.2f));
            // The thickness reaches zero near melt 0.455, and the 0.0005 floor keeps the tube from
            // collapsing to a point. Sag grows with the strand.
            GlueMesh.Strand(mesh, buffer, from, end, Mathf.Max(thickness, 0.0005f), sag * grow);
        }
    }

    private void OnDestroy()
    {
        // The puddle mesh is built per instance.
        if (_puddle != null && _puddle.TryGetComponent<MeshFilter>(out var filter))
        {
            // The puddle mesh was created for this blob, and destroying its GameObject would not
            // free the mesh.
            Destroy(filter.sharedMesh);
        }

        foreach (var owned in _owned)
        {
            if (owned != null)
            {
                // Each owned object is checked for null because it may already be gone, for
                // example along with a destroyed host.
                Destroy(owned);
            }
        }

        foreach (var (mesh, _, _, _, _, _) in _strands)
        {
            if (mesh != null)
            {
                Destroy(mesh);
            }
        }

        if (_puddleMaterial != null)
        {
            Destroy(_puddleMaterial);
        }

        if (_coatMaterial != null)
        {
            Destroy(_coatMaterial);
        }
    }
}
