using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IncreaseHardMod.Upgrades;

/// <summary>Inventory and upgrade icons from the PNGs shipped in Assets/Icons.</summary>
internal static class UpgradeIcons
{
    // A missing file is cached as null too, so it is looked for once.
    private static readonly Dictionary<string, Sprite?> Cache = new();

    /// <summary>The icon as a Sprite, or null when the file is missing or unreadable; the caller then keeps the donor icon.</summary>
    internal static Sprite? Load(string fileName)
    {
        if (Cache.TryGetValue(fileName, out Sprite? cached)) return cached;
        Sprite? sprite = null;
        string path = ModFiles.Path("Icons", fileName);
        try
        {
            if (File.Exists(path))
            {
                var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(fileName) };
                if (texture.LoadImage(File.ReadAllBytes(path)))
                    sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        catch (Exception e) { Plugin.Log.LogWarning($"[Art] Icon {fileName} unreadable: {e.Message}"); }
        Cache[fileName] = sprite;
        return sprite;
    }
}
