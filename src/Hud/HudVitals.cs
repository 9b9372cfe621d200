using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IncreaseHardMod.Hud;

/// <summary>
/// Extra rows for the lower-left vitals column. Each row is a clone of <see cref="EnergyUI"/>'s widget
/// with its <see cref="SemiUI"/> behaviours removed. The clone is parented under the energy widget, placed
/// one row step per slot below it, and kept steady against the widget's own shake and scale. A row is
/// deactivated while its spec hides it and reactivated when it shows again.
/// </summary>
internal static class HudVitals
{
    private const string RowPrefix = "IHM Vitals ";
    private static bool _layoutLogged;

    internal static void Register(VitalsRowSpec spec)
    {
        if (spec == null || string.IsNullOrEmpty(spec.Id) || spec.Read == null)
            throw new ArgumentException("A vitals row needs an Id and Read.");
        // Re-registering an Id replaces its earlier row and its clone on screen, so each Id appears at most once.
        var earlier = Rows.Find(r => r.Spec.Id == spec.Id);
        if (earlier?.Clone != null)
            UnityEngine.Object.Destroy(earlier.Clone);
        Rows.RemoveAll(r => r.Spec.Id == spec.Id);
        Rows.Add(new Row { Spec = spec });
        // Rows sort by Order, with ties broken by ordinal Id, so the slot order is the same on
        // every tick.
        Rows.Sort((a, b) => a.Spec.Order != b.Spec.Order
            ? a.Spec.Order.CompareTo(b.Spec.Order)
            : string.CompareOrdinal(a.Spec.Id, b.Spec.Id));
    }

    internal static void Tick()
    {
        // Rows are only read once gameplay is ready; before that every row counts as hidden.
        if (Rows.Count == 0)
            return;
        var energy = EnergyUI.instance;
        var gameplay = energy != null && Patches.Effects.LevelInfoHud.GameplayReady;
        var slot = 0;
        foreach (var row in Rows)
        {
            var reading = VitalsReading.Hidden;
            if (gameplay)
                try { reading = row.Spec.Read(); }
                catch (Exception error) { Report(row, error); }
            if (!reading.Show)
            {
                // A hidden row keeps its clone, only deactivated.
                if (row.Clone != null)
                    row.Clone.SetActive(false);
                continue;
            }
            // Slots count only shown rows, so a hidden row closes its gap and the rows below move
            // up.
            slot++;
            // A clone whose parent is no longer the current energy widget, such as after the HUD
            // is rebuilt, gets built again.
            if (row.Clone == null || row.Clone.transform.parent != energy.transform)
                Build(row, energy);
            // Build leaves Clone null when the copied widget has no TextMeshProUGUI, so that row
            // is skipped this tick and built again on the next.
            if (row.Clone == null)
                continue;
            if (!row.Clone.activeSelf)
                row.Clone.SetActive(true);
            if (row.Slot != slot)
                Place(row, energy, slot);
            Steady(row, energy);
            Write(row, reading);
        }
    }

    private static void Report(Row row, Exception error)
    {
        // Each Id is warned about only once, so a row that keeps failing does not flood the log on
        // every tick.
        if (Reported.Add(row.Spec.Id))
            Plugin.Log?.LogWarning($"[HUD] Vitals row '{row.Spec.Id}' failed to read: {error.Message}");
    }

    /// <summary>Clones the energy widget into a new row parented under it.</summary>
    private static void Build(Row row, EnergyUI energy)
    {
        if (row.Clone != null)
            UnityEngine.Object.Destroy(row.Clone);
        row.Clone = null;

        var source = energy.gameObject;
        var go = UnityEngine.Object.Instantiate(source, source.transform);
        go.name = RowPrefix + row.Spec.Id;
        // DestroyImmediate strips the SemiUI behaviours at once, so they never run an Update on
        // the clone.
        foreach (var widget in go.GetComponentsInChildren<SemiUI>(true))
            UnityEngine.Object.DestroyImmediate(widget);
        // Rows cloned earlier are already children of the energy widget, so the new copy carries
        // them along; those nested copies are removed.
        foreach (Transform child in go.transform)
            if (child.name.StartsWith(RowPrefix, StringComparison.Ordinal))
                UnityEngine.Object.Destroy(child.gameObject);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        // Value and Max are read before the clone is stored, and without a value text the row
        // cannot show anything.
        row.Value = go.GetComponent<TextMeshProUGUI>();
        var maxTransform = go.transform.Find("EnergyMax");
        row.Max = maxTransform != null ? maxTransform.GetComponent<TextMeshProUGUI>() : null;
        if (row.Value == null)
        {
            UnityEngine.Object.Destroy(go);
            return;
        }
        row.Value.color = row.Spec.ValueColor;
        if (row.Max != null)
        {
            row.Max.color = row.Spec.MaxColor;
            row.MaxBase = row.Max.transform.localPosition;
        }

        var rowIcon = row.Spec.Icon?.Invoke();
        // Keep the smallest visible sprite as the row's icon and hide every other image.
        var candidates = go.GetComponentsInChildren<Image>(true);
        Image icon = null;
        // Starting at float.MaxValue lets the first visible image with a positive area win; the
        // images that follow must be strictly smaller.
        var iconArea = float.MaxValue;
        foreach (var image in candidates)
        {
            var area = Mathf.Abs(image.rectTransform.rect.width * image.rectTransform.rect.height);
            if (image.sprite != null && image.color.a > 0.1f && image.enabled &&
                area > 0 && area < iconArea)
            {
                iconArea = area;
                icon = image;
            }
        }
        foreach (var image in candidates)
            if (image != icon)
                image.enabled = false;
        foreach (var raw in go.GetComponentsInChildren<RawImage>(true))
            raw.enabled = false;
        if (icon != null && rowIcon != null)
        {
            var tint = row.Spec.ValueColor;
            tint.a = icon.color.a;
            icon.sprite = rowIcon;
            icon.color = tint;
            icon.preserveAspect = true;
        }
        LogLayoutOnce(source);
        row.Clone = go;
        // Slot -1 forces Place on the next tick, and clearing the shown strings makes Write redraw
        // the text.
        row.Slot = -1;
        row.ShownValue = row.ShownMax = null;
    }

    /// <summary>Logs the native widget's graphics once.</summary>
    private static void LogLayoutOnce(GameObject energy)
    {
        if (_layoutLogged)
            return;
        _layoutLogged = true;
        var lines = new List<string>();
        foreach (var graphic in energy.GetComponentsInChildren<Graphic>(true))
            lines.Add($"{graphic.name}:{graphic.GetType().Name} sprite={(graphic is Image img && img.sprite != null ? img.sprite.name : "-")} " +
                      $"size={graphic.rectTransform.rect.size} alpha={graphic.color.a:0.##} on={graphic.enabled && graphic.gameObject.activeInHierarchy}");
        Plugin.Log?.LogInfo("[HUD] Energy row graphics: " + string.Join(" | ", lines));
    }

    /// <summary>Stacks rows one row step per slot below the energy widget.</summary>
    private static void Place(Row row, EnergyUI energy, int slot)
    {
        var transform = energy.transform;
        // Row step: the distance between HealthUI and EnergyUI when they share a parent,
        // otherwise energy's own height, otherwise 50.
        var health = HealthUI.instance;
        var step = health != null && health.transform.parent == transform.parent
            ? Mathf.Abs(health.transform.localPosition.y - transform.localPosition.y)
            : 0f;
        // A step under 1 means HealthUI is missing, under another parent or at the same height.
        if (step < 1f)
        {
            var rect = transform.GetComponent<RectTransform>();
            step = rect != null && rect.rect.height > 1f ? rect.rect.height : 50f;
        }
        // With a 40 step, slot 1 sits at y -40 and slot 2 at y -80.
        row.Offset = new Vector3(0f, -step * slot, 0f);
        row.Clone.transform.localPosition = row.Offset;
        row.Slot = slot;
    }

    /// <summary>
    /// Cancels the source widget's spring shake and scale on the clone, so rows stay still while the
    /// energy widget animates. The scale ratio is measured against the widget's
    /// <c>originalScale</c>; a missing, bad or extreme ratio falls back to identity.
    /// </summary>
    private static void Steady(Row row, EnergyUI energy)
    {
        var denominator = energy.originalScale.x;
        // A tiny or zero originalScale would blow up the division, so it counts as no scaling.
        var sourceScale = denominator > .01f ? energy.transform.localScale.x / denominator : 1f;
        if (sourceScale < .5f || sourceScale > 3f)
            sourceScale = 1f;
        var live = new Vector3(energy.SpringShakeX, energy.SpringShakeY, 0f);
        row.Clone.transform.localScale = Vector3.one / sourceScale;
        // The clone is a child of the shaking widget, so the shake is subtracted and the result
        // divided by the parent's scale. At scale 2 this keeps the row offset and the clone's size
        // the same on screen.
        row.Clone.transform.localPosition = (row.Offset - live) / sourceScale;
    }

    /// <summary>
    /// Writes the value cell and, when the reading has one, a max cell prefixed with a slash in the
    /// row's max colour. Unchanged readings are skipped.
    /// </summary>
    private static void Write(Row row, VitalsReading reading)
    {
        if (reading.Value == row.ShownValue && reading.Max == row.ShownMax)
            return;
        row.ShownValue = reading.Value;
        row.ShownMax = reading.Max;
        row.Value.text = reading.Value;
        if (row.Max == null)
            return;
        row.Max.enabled = reading.Max != null;
        // Push the max cell right by 20 units for every character past three.
        var shift = reading.Value.Length > 3 ? (reading.Value.Length - 3) * 20f : 0f;
        row.Max.transform.localPosition = row.MaxBase + new Vector3(shift, 0f, 0f);
        if (reading.Max != null)
            row.Max.text = "<b><color=" + HudStyle.Hex(row.Spec.MaxColor) + ">/</color></b>" + reading.Max;
    }

    private sealed class Row
    {
        public VitalsRowSpec Spec;
        public GameObject Clone;
        public TextMeshProUGUI Value;
        public TextMeshProUGUI Max;
        public Vector3 MaxBase;
        public string ShownValue;
        public string ShownMax;
        public Vector3 Offset;    // the clone's own row offset
        public int Slot = -1;
    }

    private static readonly List<Row> Rows = new List<Row>();
    private static readonly HashSet<string> Reported = new HashSet<string>(StringComparer.Ordinal);
}
