using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace IncreaseHardMod.Visuals;

// An empty model file (Assets/Models/<key>.obj) leaves the donor's look as it is.
internal static class ItemArt
{
    private const string ArtName = "IHM Art";
    private static readonly Dictionary<string, Mesh?> Models = new();

    /// <summary>Swaps the donor's look for the key's model. Never throws: it runs inside GearItems.BuildOnce.</summary>
    internal static void Weapon(GameObject item, string artKey)
    {
        try
        {
            // Consumables get their use motion even while they keep the donor's look.
            if (item.GetComponent<ItemHealthPack>() != null && item.GetComponent<ItemArtMotion>() == null)
                item.AddComponent<ItemArtMotion>();
            Mesh? mesh = Model(artKey);
            if (mesh == null) return;
            MeshRenderer[] donors = item.GetComponentsInChildren<MeshRenderer>(true);
            if (donors.Length == 0 || donors[0].sharedMaterial == null) return;
            AddModel(item.transform, ArtName, mesh, donors[0].sharedMaterial, donors[0].gameObject.layer);
            // Hidden rather than destroyed: game components may still hold these renderers.
            foreach (MeshRenderer donor in donors) donor.enabled = false;
        }
        catch (Exception e) { Plugin.Log.LogWarning($"[Art] {item?.name} keeps the donor look ({artKey}): {e.Message}"); }
    }

    /// <summary>Keeps the donor's materials, so an orb keeps its shine; <paramref name="glow"/> adds a light. Never throws.</summary>
    internal static void Skin(GameObject item, string artKey, bool glow)
    {
        try
        {
            Mesh? mesh = Model(artKey);
            if (mesh == null) return;
            MeshFilter? main = null;
            foreach (MeshFilter f in item.GetComponentsInChildren<MeshFilter>(true))
                if (f.sharedMesh != null && (main == null || Size(f) > Size(main))) main = f;
            if (main == null) return;
            main.sharedMesh = mesh;
            if (!glow) return;
            ItemAttributes attributes = item.GetComponent<ItemAttributes>();
            Color color = attributes != null && attributes.item != null && attributes.item.colorPreset != null
                ? attributes.item.colorPreset.colorMain : Color.white;
            var light = new GameObject("IHM Glow").AddComponent<Light>();
            light.transform.SetParent(main.transform, false);
            light.type = LightType.Point;
            light.color = color;
            light.range = 1.5f;
            light.intensity = 1f;
            light.shadows = LightShadows.None;
        }
        catch (Exception e) { Plugin.Log.LogWarning($"[Art] {item?.name} keeps the donor look ({artKey}): {e.Message}"); }
    }

    /// <summary>A melee material whose shader takes an albedo texture, or null when the donor has none.</summary>
    internal static Material? FresnelMaterialDonor(Transform meshRoot)
    {
        foreach (MeshRenderer r in meshRoot.GetComponentsInChildren<MeshRenderer>(true))
        {
            Material m = r.sharedMaterial;
            if (m != null && (m.HasProperty("_MainTex") || m.HasProperty("_BaseMap"))) return m;
        }
        return null;
    }

    /// <summary>The key's model under the item. Throws for a missing or empty model, so the caller keeps the donor look.</summary>
    internal static Transform AttachStatic(GameObject item, string modelKey, Material material, int layer)
    {
        Mesh mesh = Model(modelKey) ?? throw new InvalidDataException($"model '{modelKey}' is empty");
        return AddModel(item.transform, "IHM " + modelKey, mesh, material, layer);
    }

    /// <summary>Moves the item's lights to the middle of the renderers under <paramref name="root"/>.</summary>
    internal static void RetargetItemLights(GameObject item, Transform root)
    {
        Bounds? box = null;
        foreach (MeshRenderer r in root.GetComponentsInChildren<MeshRenderer>(true))
        {
            if (!r.enabled) continue;
            if (box == null) box = r.bounds;
            else { Bounds b = box.Value; b.Encapsulate(r.bounds); box = b; }
        }
        if (box == null) return;
        foreach (Light light in item.GetComponentsInChildren<Light>(true))
            light.transform.position = box.Value.center;
    }

    // The donor mesh with the most vertices is taken as the item's body.
    private static int Size(MeshFilter f) => f.sharedMesh.vertices.Length;

    private static Transform AddModel(Transform parent, string name, Mesh mesh, Material material, int layer)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.SetParent(parent, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go.transform;
    }

    /// <summary>The cached model for a key, or null when its file is empty.</summary>
    private static Mesh? Model(string key)
    {
        if (!Models.TryGetValue(key, out Mesh? mesh))
        {
            mesh = ObjModel.Load(ModFiles.Path("Models", key + ".obj"));
            Models[key] = mesh;
        }
        return mesh;
    }
}

/// <summary>Reads the vertex and face lines of a Wavefront OBJ file into a Mesh.</summary>
internal static class ObjModel
{
    /// <summary>Null when the file has no faces; throws when it is missing or malformed.</summary>
    internal static Mesh? Load(string path)
    {
        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        foreach (string raw in File.ReadAllLines(path))
        {
            string[] p = raw.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) continue;
            if (p[0] == "v" && p.Length >= 4)
                // OBJ is right-handed and Unity left-handed: x is mirrored.
                vertices.Add(new Vector3(-Number(p[1]), Number(p[2]), Number(p[3])));
            else if (p[0] == "f" && p.Length >= 4)
            {
                int first = Index(p[1], vertices.Count);
                // A polygon becomes a fan; the order is reversed to undo the mirror's flip.
                for (int i = 2; i + 1 < p.Length; i++)
                {
                    triangles.Add(first);
                    triangles.Add(Index(p[i + 1], vertices.Count));
                    triangles.Add(Index(p[i], vertices.Count));
                }
            }
        }
        if (triangles.Count == 0) return null;
        var mesh = new Mesh { name = Path.GetFileNameWithoutExtension(path) };
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    private static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>A face corner such as "7", "7/2" or "-1/2/3": 1-based, or counted back from the end when negative.</summary>
    private static int Index(string corner, int count)
    {
        int slash = corner.IndexOf('/');
        int i = int.Parse(slash < 0 ? corner : corner.Substring(0, slash), CultureInfo.InvariantCulture);
        return i < 0 ? count + i : i - 1;
    }
}
