using System;
using System.Collections.Generic;
using System.Linq;

namespace IncreaseHardMod.Upgrades;

/// <summary>The team's mod shop upgrades, as the run's saved stats hold them.</summary>
internal static class ShopUpgrades
{
    private const string ShelfRackKey = "IHM_ShelfRack";
    private const string CrystalStockKey = "IHM_CrystalStock";

    /// <summary>Extra upgrade items the shop stocks: one per Shelf Rack level.</summary>
    internal static int ExtraUpgradeSlots => RunStat(ShelfRackKey);

    /// <summary>The least number of power crystals the shop offers; 0 turns it off.</summary>
    internal static int CrystalStock => RunStat(CrystalStockKey);

    /// <summary>
    /// Appends the power-crystal item until <paramref name="pool"/> holds at least
    /// <paramref name="target"/> of them. It ignores maxAmountInShop, never removes entries,
    /// and does nothing when no crystal item exists.
    /// </summary>
    internal static void TopUpCrystals(List<Item> pool, int target)
    {
        if (pool == null)
        {
            return;
        }

        Item? crystal = pool.FirstOrDefault(IsCrystal);
        if (crystal == null && StatsManager.instance != null && StatsManager.instance.itemDictionary != null)
        {
            // Ordinal key order, so every host picks the same item.
            crystal = StatsManager.instance.itemDictionary
                .OrderBy(pair => pair.Key, StringComparer.Ordinal)
                .Select(pair => pair.Value)
                .FirstOrDefault(IsCrystal);
        }

        if (crystal == null)
        {
            return;
        }

        for (int count = pool.Count(IsCrystal); count < target; count++)
        {
            pool.Add(crystal);
        }
    }

    private static bool IsCrystal(Item item)
    {
        return item != null && item.itemType == SemiFunc.itemType.power_crystal;
    }

    // A level the team has not bought is absent from the stats, which reads as 0.
    private static int RunStat(string key)
    {
        StatsManager stats = StatsManager.instance;
        if (stats == null || stats.runStats == null || !stats.runStats.TryGetValue(key, out int value))
        {
            return 0;
        }

        return Math.Max(0, value);
    }
}
