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
        _maxRows = Mathf.Max(1, maxRows);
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
        if (rows != null)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                _rows.Add(rows[i]);
            }
        }
    }

    /// <summary>Builds the panel on first use (once the HUD canvas exists), shows it and brings it up to date.</summary>
    internal void Show()
    {
        if (!Live.Contains(this))
        {
            Live.Add(this);
        }

        // A destroyed canvas takes the panel with it, so a missing root is rebuilt on the new one.
        if (_root == null && !Build())
        {
            return;
        }

        if (!_root!.activeSelf)
        {
            _root.SetActive(true);
        }

        Render();
    }

    /// <summary>Hides the panel and keeps its objects for the next Show.</summary>
    internal void Hide()
    {
        if (_root != null && _root.activeSelf)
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
        Vector2 corner = CornerPoint();
        _rect.anchorMin = corner;
        _rect.anchorMax = corner;
        _rect.pivot = corner;
        _rect.sizeDelta = new Vector2(_width, 0f);
        _height = 0f;
        _root.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);

        _lines.Clear();
        _title = NewLine("Title", false);
        _footer = NewLine("Footer", false);
        return true;
    }

    private void Render()
    {
        int pages = (_rows.Count + _maxRows - 1) / _maxRows;
        if (pages < 1)
        {
            pages = 1;
        }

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
                _lines[i].SetActive(false);
            }
        }

        y = Place(_footer, y, Footer, "", FooterColor);

        float height = -y + Padding;
        if (height != _height)
        {
            _height = height;
            _rect.sizeDelta = new Vector2(_width, height);
        }

        Vector2 position = CornerOffset();
        if (_rect.anchoredPosition != position)
        {
            _rect.anchoredPosition = position;
        }
    }

    // Puts a line at y and returns the y below it; an empty line is hidden and takes no space.
    private static float Place(Line line, float y, string left, string right, Color color)
    {
        bool show = !string.IsNullOrEmpty(left) || !string.IsNullOrEmpty(right);
        line.SetActive(show);
        if (!show)
        {
            return y;
        }

        line.Write(left ?? "", right ?? "", color);
        line.MoveTo(y);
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
        return new Line(go, rect, left, right);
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

    private Vector2 CornerPoint()
    {
        switch (_corner)
        {
            case HudCorner.TopLeft: return new Vector2(0f, 1f);
            case HudCorner.TopRight: return new Vector2(1f, 1f);
            case HudCorner.BottomLeft: return new Vector2(0f, 0f);
            default: return new Vector2(1f, 0f);
        }
    }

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

        bool left = _corner == HudCorner.TopLeft || _corner == HudCorner.BottomLeft;
        bool top = _corner == HudCorner.TopLeft || _corner == HudCorner.TopRight;
        return new Vector2(left ? Margin : -Margin, top ? -stack : stack);
    }

    /// <summary>One line's objects and what they show now, so unchanged values are not written again.</summary>
    private sealed class Line
    {
        private readonly GameObject _go;
        private readonly RectTransform _rect;
        private readonly TextMeshProUGUI _left;
        private readonly TextMeshProUGUI? _right;
        private string? _shownLeft;
        private string? _shownRight;
        private Color? _shownColor;
        private float? _shownY;

        internal Line(GameObject go, RectTransform rect, TextMeshProUGUI left, TextMeshProUGUI? right)
        {
            _go = go;
            _rect = rect;
            _left = left;
            _right = right;
        }

        internal void SetActive(bool active)
        {
            if (_go.activeSelf != active)
            {
                _go.SetActive(active);
            }
        }

        internal void Write(string left, string right, Color color)
        {
            if (_shownLeft != left)
            {
                _shownLeft = left;
                _left.text = left;
            }

            if (_right != null && _shownRight != right)
            {
                _shownRight = right;
                _right.text = right;
            }

            if (!_shownColor.HasValue || !_shownColor.Value.Equals(color))
            {
                _shownColor = color;
                _left.color = color;
                if (_right != null)
                {
                    _right.color = color;
                }
            }
        }

        internal void MoveTo(float y)
        {
            if (_shownY != y)
            {
                _shownY = y;
                _rect.anchoredPosition = new Vector2(0f, y);
            }
        }
    }
}
