using System.Collections.Generic;
using IncreaseHardMod.Patches.Effects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IncreaseHardMod.Hud;

/// <summary>
/// A list anchored in a screen corner of the game's HUD canvas: a title, one line per row (left text
/// left-aligned, right text right-aligned, in the row colour) and a footer. The owner sets the values
/// every frame; each TMP text is written only when its value changes.
/// </summary>
internal sealed class HudListPanel
{
    private const float LineHeight = 24f;
    private const float FontSize = 18f;
    private const float Padding = 8f;
    private const float Margin = 12f;

    // Live panels in creation order; earlier panels in a corner sit nearer the corner.
    private static readonly List<HudListPanel> Live = new List<HudListPanel>();

    private readonly string _id;
    private readonly HudCorner _corner;
    private readonly int _maxRows;
    private readonly float _width;
    private readonly List<HudListRow> _rows = new List<HudListRow>();
    private readonly List<Line> _lines = new List<Line>();
    private GameObject? _root;
    private RectTransform _rect = null!;
    private Line _title = null!;
    private Line _footer = null!;
    private int _page;
    private float _height;

    internal HudListPanel(string id, HudCorner corner, int maxRows, float width)
    {
        _id = id;
        _corner = corner;
        _maxRows = maxRows;
        _width = width;
        Live.Add(this);
    }

    /// <summary>When true, PageUp/PageDown page through the rows once there are more than maxRows.</summary>
    internal bool PageKeys { get; set; } = true;
    internal string Title { get; set; } = "";
    internal string Footer { get; set; } = "";
    internal Color FooterColor { get; set; } = Color.white;

    private bool Shown => _root != null && _root.activeSelf;

    /// <summary>Copies the rows, because callers reuse their list every frame.</summary>
    internal void SetRows(IReadOnlyList<HudListRow> rows)
    {
        _rows.Clear();
        _rows.AddRange(rows);
    }

    /// <summary>Builds the panel on first use (once the HUD canvas exists), shows it and brings it up to date.</summary>
    internal void Show()
    {
        // A destroyed canvas takes the panel with it, so a missing root is rebuilt on the new one.
        if (_root == null && !Build())
        {
            return;
        }

        _root!.SetActive(true);
        Render();
    }

    /// <summary>Hides the panel and keeps its objects for the next Show.</summary>
    internal void Hide()
    {
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }

    /// <summary>Removes the panel's objects for good.</summary>
    internal void Destroy()
    {
        if (_root != null)
        {
            Object.Destroy(_root);
        }

        _root = null;
        _lines.Clear();
        Live.Remove(this);
    }

    private bool Build()
    {
        HUDCanvas canvas = HUDCanvas.instance;
        if (canvas == null)
        {
            return false;
        }

        _root = new GameObject("IHM List " + _id, typeof(RectTransform));
        _root.transform.SetParent(canvas.transform, false);
        _rect = _root.GetComponent<RectTransform>();
        var corner = new Vector2(AtLeft ? 0f : 1f, AtTop ? 1f : 0f);
        _rect.anchorMin = corner;
        _rect.anchorMax = corner;
        _rect.pivot = corner;
        _rect.sizeDelta = new Vector2(_width, 0f);
        _root.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

        _lines.Clear();
        _title = NewLine("Title", false);
        _footer = NewLine("Footer", false);
        return true;
    }

    private void Render()
    {
        int pages = Mathf.Max(1, (_rows.Count + _maxRows - 1) / _maxRows);

        if (PageKeys && pages > 1)
        {
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                _page++;
            }
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                _page--;
            }
        }

        // Pages wrap, and a shrinking list pulls the page back into range.
        _page = ((_page % pages) + pages) % pages;
        int first = _page * _maxRows;
        int count = Mathf.Min(_maxRows, _rows.Count - first);

        float y = -Padding;
        string title = pages > 1 ? $"{Title}  {_page + 1}/{pages}" : Title;
        y = Place(_title, y, title, "", Color.white);

        while (_lines.Count < count)
        {
            _lines.Add(NewLine("Row " + _lines.Count, true));
        }

        for (int i = 0; i < _lines.Count; i++)
        {
            if (i < count)
            {
                HudListRow row = _rows[first + i];
                y = Place(_lines[i], y, row.Left, row.Right, row.Color);
            }
            else
            {
                _lines[i].Go.SetActive(false);
            }
        }

        y = Place(_footer, y, Footer, "", FooterColor);

        _height = -y + Padding;
        _rect.sizeDelta = new Vector2(_width, _height);
        _rect.anchoredPosition = CornerOffset();
    }

    // Puts a line at y and returns the y below it; an empty line is hidden and takes no space.
    private static float Place(Line line, float y, string left, string right, Color color)
    {
        bool show = !string.IsNullOrEmpty(left) || !string.IsNullOrEmpty(right);
        line.Go.SetActive(show);
        if (!show)
        {
            return y;
        }

        if (line.Left.text != left)
        {
            line.Left.text = left;
        }

        if (line.Right != null && line.Right.text != right)
        {
            line.Right.text = right;
        }

        line.Left.color = color;
        if (line.Right != null)
        {
            line.Right.color = color;
        }

        ((RectTransform)line.Go.transform).anchoredPosition = new Vector2(0f, y);
        return y - LineHeight;
    }

    private Line NewLine(string name, bool withRight)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(_root!.transform, false);
        RectTransform rect = go.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.sizeDelta = new Vector2(-2f * Padding, LineHeight);

        TextMeshProUGUI left = Cell(go.transform, "Left", TextAlignmentOptions.TopLeft);
        TextMeshProUGUI? right = withRight ? Cell(go.transform, "Right", TextAlignmentOptions.TopRight) : null;
        return new Line(go, left, right);
    }

    private static TextMeshProUGUI Cell(Transform parent, string name, TextAlignmentOptions alignment)
    {
        TextMeshProUGUI label = NativeHudPanel.NewLabel(parent, name, FontSize, alignment);
        label.rectTransform.anchorMin = Vector2.zero;
        label.rectTransform.anchorMax = Vector2.one;
        label.rectTransform.offsetMin = Vector2.zero;
        label.rectTransform.offsetMax = Vector2.zero;
        return label;
    }

    private bool AtLeft => _corner is HudCorner.TopLeft or HudCorner.BottomLeft;
    private bool AtTop => _corner is HudCorner.TopLeft or HudCorner.TopRight;

    // Panels shown earlier in the same corner push this one away from the corner, so they never overlap.
    private Vector2 CornerOffset()
    {
        float stack = Margin;
        foreach (HudListPanel other in Live)
        {
            if (other == this)
            {
                break;
            }

            if (other._corner == _corner && other.Shown)
            {
                stack += other._height + Margin;
            }
        }

        return new Vector2(AtLeft ? Margin : -Margin, AtTop ? -stack : stack);
    }

    private sealed record Line(GameObject Go, TextMeshProUGUI Left, TextMeshProUGUI? Right);
}
