using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IncreaseHardMod.Visuals;

/// <summary>Marks objects the mod made, so effects can skip them.</summary>
internal sealed class Decoration : MonoBehaviour
{
    internal static bool Is(Renderer? renderer) => renderer != null && renderer.GetComponentInParent<Decoration>(true) != null;
}

internal static class ProcMesh
{
    /// <summary>A 1 x 1 m quad centred in the XY plane, facing -Z like Unity's Quad.</summary>
    internal static Mesh UnitQuad(string name)
    {
        var mesh = new Mesh
        {
            name = name,
            vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
            uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) },
            // Clockwise seen from -Z, which is Unity's front face.
            triangles = new[] { 0, 2, 1, 2, 3, 1 },
        };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}

/// <summary>Soft glow textures made in code, and unlit transparent materials for them.</summary>
internal static class GlowTextures
{
    private const int Size = 64;
    private static Texture2D? _star, _soft;
    private static readonly Dictionary<string, Material> Materials = new();

    /// <summary>A bright core with thin horizontal and vertical rays.</summary>
    internal static Texture2D Star => _star ??= Make("IHM Glow Star", (x, y) =>
    {
        float r = Mathf.Sqrt(x * x + y * y);
        float core = Mathf.Exp(-r * r * 18f);
        float rays = Mathf.Max(Mathf.Exp(-Mathf.Abs(y) * 40f), Mathf.Exp(-Mathf.Abs(x) * 40f)) * Mathf.Clamp01(1f - r);
        return Mathf.Clamp01(core + rays);
    });

    /// <summary>A round dot fading out to the edge.</summary>
    internal static Texture2D Soft => _soft ??= Make("IHM Glow Soft", (x, y) =>
    {
        float fade = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y));
        return fade * fade;
    });

    /// <summary>Sprites/Default honours _Color and vertex colour, which the fades and particle tints need.</summary>
    internal static Material Sprite(Texture2D texture, string name, int renderQueue)
    {
        if (Materials.TryGetValue(name, out Material material)) return material;
        material = new Material(Shader.Find("Sprites/Default")) { name = name, mainTexture = texture, renderQueue = renderQueue };
        Materials[name] = material;
        return material;
    }

    /// <summary>White pixels whose alpha is <paramref name="alpha"/> of the centre-relative position in -1..1.</summary>
    private static Texture2D Make(string name, System.Func<float, float, float> alpha)
    {
        var texture = new Texture2D(Size, Size) { name = name };
        var pixels = new Color[Size * Size];
        for (int j = 0; j < Size; j++)
            for (int i = 0; i < Size; i++)
                pixels[j * Size + i] = new Color(1f, 1f, 1f, alpha((i + 0.5f) / Size * 2f - 1f, (j + 0.5f) / Size * 2f - 1f));
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}

/// <summary>The glue shader from the mod's asset bundle; null without the bundle, and GlueBlob falls back.</summary>
internal static class GlueShader
{
    internal static Shader? Shader { get; } = Load();

    private static Shader? Load()
    {
        AssetBundle bundle = AssetBundle.LoadFromFile(ModFiles.Path("ihm_glue.bundle"));
        Shader shader = bundle != null ? bundle.LoadAsset<Shader>("IHM/Glue") : null;
        if (shader != null && shader.isSupported) return shader;
        Plugin.Log.LogWarning("[Art] ihm_glue.bundle has no usable IHM/Glue shader.");
        return null;
    }
}

/// <summary>A consumable's use motion: the model is pressed in and springs back.</summary>
internal sealed class ItemArtMotion : MonoBehaviour
{
    private const float Seconds = 0.35f;
    private Coroutine? _running;

    internal void Play()
    {
        Transform? target = transform.Find("IHM Art");
        if (target == null)
        {
            MeshRenderer r = GetComponentInChildren<MeshRenderer>(true);
            // The item root itself is never scaled, as that would change its physics.
            target = r != null && r.transform != transform ? r.transform : null;
        }
        if (target == null || _running != null) return;
        _running = StartCoroutine(Press(target));
    }

    private IEnumerator Press(Transform target)
    {
        Vector3 rest = target.localScale;
        for (float t = 0f; t < Seconds; t += Time.deltaTime)
        {
            // Squashes along the length to 80% at the midpoint and back.
            float squash = 1f - 0.2f * Mathf.Sin(t / Seconds * Mathf.PI);
            target.localScale = new Vector3(rest.x, rest.y, rest.z * squash);
            yield return null;
        }
        target.localScale = rest;
        _running = null;
    }
}

internal static class InventoryItemVisuals
{
    /// <summary>Gives a clone without an icon a plain one in its own colour, so its inventory slot is not blank.</summary>
    internal static void Prepare(GameObject itemPrefab)
    {
        ItemAttributes attributes = itemPrefab.GetComponent<ItemAttributes>();
        if (attributes == null || attributes.icon != null) return;
        Color color = attributes.item != null && attributes.item.colorPreset != null ? attributes.item.colorPreset.colorMain : Color.white;
        var texture = new Texture2D(8, 8) { name = itemPrefab.name + " Icon" };
        var pixels = new Color[64];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        texture.Apply();
        attributes.icon = UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
    }
}

internal static class DonorVisuals
{
    /// <summary>Removes the donor renderers and their mesh filters, leaving only the new model.</summary>
    internal static void RemoveGeometry(MeshRenderer[] donors)
    {
        foreach (MeshRenderer r in donors)
        {
            MeshFilter filter = r.GetComponent<MeshFilter>();
            UnityEngine.Object.DestroyImmediate(r);
            if (filter != null) UnityEngine.Object.DestroyImmediate(filter);
        }
    }
}
