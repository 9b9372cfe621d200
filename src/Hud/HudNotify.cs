/*
 * Shows short keyed messages stacked at the top centre of the HUD. Toast inserts a message or
 * updates it in place by key, then makes sure a persistent Host object exists. Each frame the Host
 * drops expired entries and their labels, creates a root under the HUD canvas when needed, makes
 * missing labels and lays the entries out in list order.
 */
using System.Collections.Generic;
using IncreaseHardMod.Patches.Effects;
using TMPro;
using UnityEngine;

namespace IncreaseHardMod.Hud;

/// <summary>
/// Short on-screen messages near the top centre of the screen. A toast with the same key replaces
/// the earlier one instead of stacking. They draw as TMP labels on the game's HUD canvas.
/// </summary>
internal static class HudNotify
{
    private const float FontSize = 22f;
    private const float LineHeight = 30f;
    private const float Top = 120f;
    private const float Width = 600f;

    private static readonly List<Entry> Entries = new List<Entry>();
    private static Host? _host;

    internal static void Toast(string text, Color color, float seconds, string key)
    {
        // A repeated key keeps its place in the stack. Only its text, colour and expiry change.
        Entry? entry = Entries.Find(e => e.Key == key);
        if (entry == null)
        {
            entry = new Entry { Key = key };
            Entries.Add(entry);
        }

        entry.Text = text;
        entry.Color = color;
        entry.Until = Time.time + seconds;

        // The host outlives level loads, so toasts survive a scene change.
        if (_host == null)
        {
            var go = new GameObject("IHM Toasts");
            Object.DontDestroyOnLoad(go);
            _host = go.AddComponent<Host>();
        }
    }

    private sealed class Entry
    {
        public string Key = "";
        public string Text = "";
        public Color Color;
        public float Until;
        /// <summary>
        /// Stays null until the Host first draws the entry.
        /// </summary>
        public TextMeshProUGUI? Label;
    }

    private sealed class Host : MonoBehaviour
    {
        private RectTransform? _root;

        private void Update()
        {
            // Walks backwards so that RemoveAt does not skip the entry after a removed one.
            for (int i = Entries.Count - 1; i >= 0; i--)
            {
                if (Time.time >= Entries[i].Until)
                {
                    if (Entries[i].Label != null)
                    {
                        Destroy(Entries[i].Label!.gameObject);
                    }

                    Entries.RemoveAt(i);
                }
            }

            HUDCanvas canvas = HUDCanvas.instance;
            // Without a canvas, entries still expire, but nothing is drawn.
            if (canvas == null)
            {
                return;
            }

            // The canvas can be rebuilt between levels; its old children go with it.
            if (_root == null)
            {
                var go = new GameObject("IHM Toasts", typeof(RectTransform));
                go.transform.SetParent(canvas.transform, false);
                _root = go.GetComponent<RectTransform>();
                _root.anchorMin = new Vector2(0.5f, 1f);
                _root.anchorMax = new Vector2(0.5f, 1f);
                _root.pivot = new Vector2(0.5f, 1f);
                _root.sizeDelta = new Vector2(Width, LineHeight);
                _root.anchoredPosition = new Vector2(0f, -Top);
            }

            for (int i = 0; i < Entries.Count; i++)
            {
                Entry entry = Entries[i];
                if (entry.Label == null)
                {
                    // The label fills the root's width. Its height is one line.
                    entry.Label = NativeHudPanel.NewLabel(_root, "Toast " + entry.Key, FontSize, TextAlignmentOptions.Top);
                    RectTransform rect = entry.Label.rectTransform;
                    rect.anchorMin = new Vector2(0f, 1f);
                    rect.anchorMax = new Vector2(1f, 1f);
                    rect.pivot = new Vector2(0.5f, 1f);
                    rect.sizeDelta = new Vector2(0f, LineHeight);
                }

                entry.Label.text = entry.Text;
                entry.Label.color = entry.Color;
                // Entries are stacked by list index, 30 px apart, so the entry at index 2 sits 60
                // px below the top. When an earlier entry expires, the later ones move up.
                entry.Label.rectTransform.anchoredPosition = new Vector2(0f, -i * LineHeight);
            }
        }
    }
}
