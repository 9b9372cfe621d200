using System;
using System.Collections.Generic;
using System.Linq;

namespace IncreaseHardMod.Upgrades;

/// <summary>The team's mod shop upgrades, as the run's saved stats hold them.</summary>
internal static class ShopUpgrades
{
    /// <summary>Extra upgrade items the shop stocks: one per Shelf Rack level.</summary>
    internal static int ExtraUpgradeSlots => RunStat("IHM_ShelfRack");

    /// <summary>The least number of power crystals the shop offers; 0 turns it off.</summary>
    internal static int CrystalStock => RunStat("IHM_CrystalStock");

    /// <summary>Appends the power-crystal item until the pool holds <paramref name="target"/> of them, ignoring maxAmountInShop.</summary>
    internal static void TopUpCrystals(List<Item> pool, int target)
    {
        // Ordinal key order, so every host picks the same item.
        Item? crystal = pool.FirstOrDefault(IsCrystal) ?? StatsManager.instance.itemDictionary
            .OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Value).FirstOrDefault(IsCrystal);
        for (int count = pool.Count(IsCrystal); crystal != null && count < target; count++)
        {
            pool.Add(crystal);
        }
    }

    private static bool IsCrystal(Item item) => item != null && item.itemType == SemiFunc.itemType.power_crystal;

    // A level the team has not bought is absent from the stats, which reads as 0.
    private static int RunStat(string key)
        => StatsManager.instance != null && StatsManager.instance.runStats.TryGetValue(key, out int value) ? Math.Max(0, value) : 0;
}
