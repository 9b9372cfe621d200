/*
 * Each frame while the shop is open and its shopping list has entries, groups the list by display
 * name into rows with a count, a summed price and a type colour. It shows these rows in a
 * top-right list panel created on first use. The footer compares the total with the shop currency
 * and turns bad when the total exceeds it. The panel is hidden when the feature is off, the run is
 * not the shop, a menu is open or the list is empty, and it is destroyed with the component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IncreaseHardMod.Patches.Effects;

/// <summary>
/// Aggregates ShopManager.shoppingList into a compact, color-coded list with
/// the total cost compared against the available currency.
/// </summary>
internal sealed class ShoppingListHud : MonoBehaviour
{
    /// <summary>
    /// Rows are kept in order of first appearance, with _byName as the lookup used for grouping.
    /// Both are rebuilt each frame, and _lines is reused to hand the rows to the panel.
    /// </summary>
    private readonly List<Row> _rows = new();
    private readonly List<Hud.HudListRow> _lines = new();
    private readonly Dictionary<string, Row> _byName = new();
    private Hud.HudListPanel? _list;

    private void Update()
    {
        ShopManager shop = ShopManager.instance;
        if (!ModConfig.ShoppingListEnabled.Value ||
            !SafeRunIsShop() ||
            shop == null ||
            LevelInfoHud.MenuOpen ||
            shop.shoppingList == null ||
            shop.shoppingList.Count == 0)
        {
            _list?.Hide();
            return;
        }

        if (_list == null)
        {
            // The panel is created on the first frame that has something to show and is reused
            // afterwards.
            _list = new Hud.HudListPanel("shopping", Hud.HudCorner.TopRight, 100, 460f)
            {
                PageKeys = false,
            };
        }

        _list.Title = Localization.GameLanguage.Russian
            ? "СПИСОК ПОКУПОК"
            : "SHOPPING LIST";

        Aggregate(shop);

        int total = 0;
        _lines.Clear();
        foreach (Row row in _rows)
        {
            _lines.Add(new Hud.HudListRow(
                $"{row.Count}x {row.Name}",
                $"${row.Sum:N0}K",
                row.Color));
            total += row.Sum;
        }

        _list.SetRows(_lines);

        int balance = SafeCurrency(shop);
        // A balance of -1 means the currency could not be read and counts as good. Otherwise a
        // total of 12 against 10 shows as bad, and 10 against 10 as good.
        _list.FooterColor = balance < 0 || total <= balance
            ? Hud.HudStyle.Good
            : Hud.HudStyle.Bad;

        string totalLabel = Localization.GameLanguage.Russian ? "ИТОГО" : "TOTAL";
        // The balance is left out of the footer when it could not be read.
        _list.Footer = balance >= 0
            ? $"{totalLabel}  ${total:N0}K / ${balance:N0}K"
            : $"{totalLabel}  ${total:N0}K";

        _list.Show();
    }

    private void OnDestroy()
    {
        _list?.Destroy();
    }

    private void Aggregate(ShopManager shop)
    {
        _rows.Clear();
        _byName.Clear();

        foreach (ItemAttributes attr in shop.shoppingList)
        {
            if (attr == null)
            {
                continue;
            }

            // The grouping key is the display name, so items that share a name merge into one row
            // and keep the colour of the first one seen.
            string name = ItemDisplayName.Get(attr);
            if (!_byName.TryGetValue(name, out Row? row))
            {
                row = new Row { Name = name, Color = ColorFor(attr) };
                _byName[name] = row;
                _rows.Add(row);
            }

            row.Count++;
            row.Sum += attr.value;
        }
    }

    private static Color ColorFor(ItemAttributes attr)
    {
        if (attr.item == null)
        {
            return Color.white;
        }

        switch (attr.item.itemType)
        {
            case SemiFunc.itemType.healthPack:    return new(1f, 0.45f, 0.55f);
            case SemiFunc.itemType.item_upgrade:
            case SemiFunc.itemType.player_upgrade: return new(0.5f, 0.8f, 1f);
            case SemiFunc.itemType.power_crystal: return new(0.75f, 0.55f, 1f);
            case SemiFunc.itemType.grenade:
            case SemiFunc.itemType.mine:
            case SemiFunc.itemType.cart_weapon:   return new(1f, 0.6f, 0.3f);
            case SemiFunc.itemType.gun:
            case SemiFunc.itemType.melee:         return new(1f, 0.8f, 0.35f);
            case SemiFunc.itemType.tracker:
            case SemiFunc.itemType.tool:          return new(0.5f, 1f, 0.7f);
            case SemiFunc.itemType.drone:
            case SemiFunc.itemType.orb:           return new(0.6f, 0.9f, 0.95f);
            case SemiFunc.itemType.cart:
            case SemiFunc.itemType.pocket_cart:   return new(0.8f, 0.8f, 0.8f);
            case SemiFunc.itemType.misc:          return new(0.9f, 0.85f, 0.6f);
            default:                              return Color.white;
        }
    }

    private static int SafeCurrency(ShopManager shop)
    {
        // Returning -1 marks an unreadable currency for the footer logic.
        try { return shop.totalCurrency; }
        catch { return -1; }
    }

    private static bool SafeRunIsShop()
    {
        // A throw counts as not being in the shop, which hides the panel.
        try { return SemiFunc.RunIsShop(); }
        catch { return false; }
    }

    private sealed class Row
    {
        public string Name = "";
        public int Count;
        public int Sum;
        public Color Color;
    }
}
