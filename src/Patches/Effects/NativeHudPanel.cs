using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IncreaseHardMod.Patches.Effects;

/// <summary>
/// A dark translucent panel on the game's HUD canvas that holds TMP labels in the game's HUD font.
/// </summary>
internal sealed class NativeHudPanel : MonoBehaviour
{
    // HudVitals names its extra rows this way; they sit under the energy widget.
    private const string VitalsRowPrefix = "IHM Vitals ";
    // Space left between a vitals widget and the panel, in canvas units.
    private const float Gap = 8f;

    private static readonly List<RectTransform> Obstacles = new List<RectTransform>();

    private RectTransform _rect = null!;
    private Vector2 _baseOffset;

    /// <summary>
    /// Builds the panel under HUDCanvas.instance; anchor and pivot are <paramref name="anchor"/>
    /// ((0,1) is top-left). Null when there is no canvas yet, so the caller retries next frame.
    /// </summary>
    internal static NativeHudPanel? Create(string name, Vector2 size, Vector2 anchor, Vector2 offset)
    {
        HUDCanvas canvas = HUDCanvas.instance;
        if (canvas == null)
        {
            return null;
        }

        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.pivot = anchor;
        rect.sizeDelta = size;
        rect.anchoredPosition = offset;
        go.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

        NativeHudPanel panel = go.AddComponent<NativeHudPanel>();
        panel._rect = rect;
        panel._baseOffset = offset;
        return panel;
    }

    internal TextMeshProUGUI Label(string name, float fontSize, TextAlignmentOptions alignment)
        => NewLabel(transform, name, fontSize, alignment);

    /// <summary>A white TMP label filling <paramref name="parent"/>, in the game's HUD font when one is found; the caller may re-anchor it.</summary>
    internal static TextMeshProUGUI NewLabel(Transform parent, string name, float fontSize, TextAlignmentOptions alignment)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        TextMeshProUGUI label = go.AddComponent<TextMeshProUGUI>();
        label.fontSize = fontSize;
        label.alignment = alignment;
        label.color = Color.white;
        label.rectTransform.anchorMin = Vector2.zero;
        label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = Vector2.zero;
        label.rectTransform.offsetMax = Vector2.zero;
        TMP_FontAsset? font = HudFont();
        if (font != null)
        {
            label.font = font;
        }

        return label;
    }

    /// <summary>
    /// Moves the panel down from its base offset until it clears the health and energy widgets and
    /// the HudVitals rows; with no overlap it stays at the base offset. Runs every frame.
    /// </summary>
    internal void AvoidVitals(HealthUI? health, EnergyUI? energy)
    {
        Obstacles.Clear();
        AddObstacle(health);
        AddObstacle(energy);
        if (energy != null)
        {
            foreach (Transform child in energy.transform)
            {
                if (child.name.StartsWith(VitalsRowPrefix, System.StringComparison.Ordinal))
                {
                    AddObstacle(child);
                }
            }
        }

        Transform parent = _rect.parent;
        Vector2 current = _rect.anchoredPosition;
        Vector2 offset = _baseOffset;
        // The panel's box as it would sit at the base offset, in world space.
        Rect box = WorldBox(_rect);
        box.y += WorldY(parent, offset.y) - WorldY(parent, current.y);
        // Each pass drops the panel below one overlapping widget; it only moves down, so a few
        // passes settle it.
        for (int pass = 0; pass <= Obstacles.Count; pass++)
        {
            bool moved = false;
            foreach (RectTransform obstacle in Obstacles)
            {
                Rect other = WorldBox(obstacle);
                // Touching edges do not count, so a panel placed exactly below a widget stays put.
                if (box.x >= other.x + other.width || other.x >= box.x + box.width ||
                    box.y >= other.y + other.height || other.y >= box.y + box.height)
                {
                    continue;
                }

                float localTop = parent.InverseTransformPoint(new Vector3(0f, box.y + box.height, 0f)).y;
                float localBottom = parent.InverseTransformPoint(new Vector3(0f, other.y, 0f)).y;
                float drop = localTop - localBottom + Gap;
                offset.y -= drop;
                box.y += WorldY(parent, offset.y) - WorldY(parent, offset.y + drop);
                moved = true;
                break;
            }

            if (!moved)
            {
                break;
            }
        }

        _rect.anchoredPosition = offset;
    }

    private static void AddObstacle(Component? widget)
    {
        if (widget != null && widget.gameObject.activeInHierarchy && widget.transform is RectTransform rect)
        {
            Obstacles.Add(rect);
        }
    }

    private static float WorldY(Transform parent, float localY)
    {
        return parent.TransformPoint(new Vector3(0f, localY, 0f)).y;
    }

    private static Rect WorldBox(RectTransform rect)
    {
        Rect r = rect.rect;
        Vector3 a = rect.TransformPoint(new Vector3(r.x, r.y, 0f));
        Vector3 b = rect.TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
        return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
    }

    private static TMP_FontAsset? HudFont()
    {
        HUDCanvas canvas = HUDCanvas.instance;
        if (canvas == null)
        {
            return null;
        }

        foreach (TextMeshProUGUI text in canvas.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            if (text.font != null)
            {
                return text.font;
            }
        }

        return null;
    }
}
