/*
 * Replaces the game's shop stocking on the host with a prefix. It raises the item and upgrade
 * targets, adds extra shelf volumes and a consumable stand, and rolls secret items. It then fills
 * the volumes in two passes and destroys every volume it used. Consumables are pulled out of the
 * four pools first, so they land only on the stand or on a leftover volume. Spawns go onto the
 * caller's list when one is given and are otherwise applied at once. Any exception rolls back the
 * spawns this attempt queued and lets the native method run instead.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace IncreaseHardMod.Patches.Effects;

/// <summary>
/// Host-side shop stocking: extra item and upgrade slots, extra Shelf Rack
/// volumes, a stand for consumables, secret-shop items, and a second pass
/// that places leftover items on any remaining volume they fit.
/// </summary>
[HarmonyPatch(typeof(PunManager), "ShopPopulateItemVolumes",
    new System.Type[] { typeof(List<PunManager.ItemSpawn>) })]
internal static class ShopStockEffect
{
    // These are the game's own targets, read on the first host call, where -1 means not yet
    // recorded. They are static, so they stay in place for every later call.
    private static int _baseItems = -1;
    private static int _baseUpgrades = -1;

    // Replaces the native pass on the host; falls back to it on error.
    [HarmonyPrefix]
    private static bool Prefix(
        PunManager __instance,
        List<PunManager.ItemSpawn> _spawns)
    {
        ShopManager shop = ShopManager.instance;
        if (shop == null || SemiFunc.IsNotMasterClient())
        {
            // Returning true lets the native method run, so clients and scenes without a
            // ShopManager keep the game's stocking.
            return true;
        }

        // The native pass must not also get what a failed pass already queued.
        int queued = _spawns?.Count ?? 0;
        try
        {
            // Record the game's amounts once, then reapply the configured
            // extras on top of them every time.
            if (_baseItems < 0)
            {
                // The targets are recorded only once so the extras never compound: with a base of
                // 5 and 2 extra items the target is 7 on every visit, not 7 and then 9.
                _baseItems = shop.itemSpawnTargetAmount;
                _baseUpgrades = shop.itemUpgradesAmount;
            }

            shop.itemSpawnTargetAmount = _baseItems + ModConfig.ShopExtraItems.Value;
            shop.itemUpgradesAmount
                = _baseUpgrades + Upgrades.ShopUpgrades.ExtraUpgradeSlots;

            Upgrades.UpgradeShelfRack.HostBegin();
            // One extra shelf volume is built per extra upgrade slot and added to itemVolumes, so
            // pass 1 fills them like native volumes.
            int extraVolumes = Upgrades.ShopUpgrades.ExtraUpgradeSlots;
            if (extraVolumes > 0)
            {
                shop.itemVolumes.AddRange(
                    Upgrades.UpgradeShelfRack.HostBuild(shop, extraVolumes));
            }

            // This must run before the pools are gathered below, because it removes the
            // consumables from those same pools.
            List<Item> consumables = TakeConsumables(shop);
            List<ItemVolume> standSlots = consumables.Count > 0
                ? Upgrades.UpgradeShelfRack.HostBuildConsumableStand(
                    shop, consumables.Count)
                : new List<ItemVolume>();

            int crystalStock = Upgrades.ShopUpgrades.CrystalStock;
            if (crystalStock > 0)
            {
                // Raises the consumable target to at least the crystal stock, so a target of 2
                // with a stock of 4 becomes 4. TopUpCrystals then receives the consumable pool and
                // that target.
                shop.itemConsumablesAmount = Mathf.Max(
                    shop.itemConsumablesAmount, crystalStock);
                Upgrades.ShopUpgrades.TopUpCrystals(
                    shop.potentialItemConsumables, shop.itemConsumablesAmount);
            }

            int secretCount = 0;
            foreach (var pair in shop.secretItemVolumes)
            {
                foreach (ItemVolume volume in pair.Value)
                {
                    // Each secret volume whose key has a secret item entry spawns one with a
                    // one-in-three chance, since Random.Range(0, 3) returns 0, 1 or 2.
                    if (volume != null &&
                        shop.potentialSecretItems.ContainsKey(pair.Key) &&
                        Random.Range(0, 3) == 0)
                    {
                        __instance.SpawnShopItem(volume,
                            shop.potentialSecretItems[pair.Key], ref secretCount, true, _spawns);
                    }
                }

                // Every secret volume is destroyed and its list emptied, whether or not it
                // received an item.
                foreach (ItemVolume volume in pair.Value)
                {
                    if (volume != null)
                    {
                        Object.Destroy(volume.gameObject);
                    }
                }

                pair.Value.Clear();
            }

            // Pools, targets and counts share one index order: 0 items, 1 consumables, 2 upgrades,
            // 3 health packs. The summary log reads them by these indices.
            var pools = new List<Item>[]
            {
                shop.potentialItems,
                shop.potentialItemConsumables,
                shop.potentialItemUpgrades,
                shop.potentialItemHealthPacks,
            };

            var targets = new int[]
            {
                shop.itemSpawnTargetAmount,
                shop.itemConsumablesAmount,
                shop.itemUpgradesAmount,
                shop.itemHealthPacksAmount,
            };

            var counts = new int[4];

            // Pass 1 — each volume takes an item from the first pool, in
            // order, that is still below its target and spawns on it.
            var remaining = new List<ItemVolume>();

            foreach (ItemVolume volume in shop.itemVolumes)
            {
                if (volume == null)
                {
                    continue;
                }

                bool placed = false;
                // A volume goes to the first pool still under its target whose SpawnShopItem call
                // succeeds. With targets {7, 2, 3, 1}, once 7 items are placed the next volume
                // tries consumables. A failed spawn moves on to the next pool, and a volume that
                // no pool uses is kept for pass 2.
                for (int i = 0; i < 4 && !placed; i++)
                {
                    if (counts[i] < targets[i])
                    {
                        placed = __instance.SpawnShopItem(
                            volume, pools[i], ref counts[i], false, _spawns);
                    }
                }

                if (!placed)
                {
                    remaining.Add(volume);
                }
            }

            // Pass 2 — place what is left of each pool, up to its target, on
            // any remaining volume it fits.
            int filled = 0;

            for (int i = 0; i < pools.Length; i++)
            {
                // The pool is walked backwards so RemoveAt(p) never shifts an entry not yet
                // visited. The loop stops once that pool reaches its target.
                for (int p = pools[i].Count - 1; p >= 0 && counts[i] < targets[i]; p--)
                {
                    Item item = pools[i][p];
                    if (item == null)
                    {
                        continue;
                    }

                    // Takes the first leftover volume that TruckItemSlotsPatch.Fits accepts for
                    // this item's volume size.
                    ItemVolume volume = remaining.Find(v =>
                        TruckItemSlotsPatch.Fits(item.itemVolume, v.itemVolume));

                    if (volume != null &&
                        PlaceOn(__instance, volume, item, _spawns))
                    {
                        pools[i].RemoveAt(p);
                        counts[i]++;
                        // Removing the volume keeps two items from being placed on it.
                        remaining.Remove(volume);
                        filled++;
                    }
                }
            }

            // Consumables go onto the stand first, then onto any remaining
            // volume they fit.
            int consumablesPlaced = 0;
            // Stand slot i takes consumable i. Since the list was shuffled, which consumables get
            // the stand changes from call to call.
            for (int i = 0;
                i < standSlots.Count && i < consumables.Count;
                i++)
            {
                if (PlaceOn(__instance, standSlots[i], consumables[i], _spawns))
                {
                    consumablesPlaced++;
                }
            }

            foreach (ItemVolume holder in standSlots)
            {
                if (holder != null)
                {
                    // The stand holders are destroyed once used; the spawn entries already hold
                    // copies of their position and rotation.
                    Object.Destroy(holder.gameObject);
                }
            }

            // PlaceOn returns true on every call, so consumablesPlaced equals the number of stand
            // placements. The loop therefore starts at the first consumable that had no stand
            // slot.
            for (int i = consumablesPlaced; i < consumables.Count; i++)
            {
                ItemVolume volume = remaining.Find(v =>
                    TruckItemSlotsPatch.Fits(
                        consumables[i].itemVolume, v.itemVolume));

                if (volume != null &&
                    PlaceOn(__instance, volume, consumables[i], _spawns))
                {
                    remaining.Remove(volume);
                    consumablesPlaced++;
                }
            }

            if (consumables.Count > 0)
            {
                Plugin.Log.LogInfo(
                    $"[Shop] Consumables: {consumablesPlaced}/{consumables.Count} " +
                    $"placed ({standSlots.Count} stand slot(s)).");
            }

            Plugin.Log.LogInfo(
                $"[Shop] Stocked {counts[0]}/{targets[0]} items, " +
                $"{counts[1]}/{targets[1]} consumables, " +
                $"{counts[2]}/{targets[2]} upgrades, " +
                $"{counts[3]}/{targets[3]} health packs on {shop.itemVolumes.Count} slot(s) " +
                $"({filled} on a bigger slot, {remaining.Count} slot(s) left empty).");

            foreach (ItemVolume volume in shop.itemVolumes)
            {
                if (volume != null)
                {
                    // Every shop volume, including the added shelf volumes, is destroyed, and the
                    // list is then cleared.
                    Object.Destroy(volume.gameObject);
                }
            }

            shop.itemVolumes.Clear();

            // Returning false skips the native ShopPopulateItemVolumes.
            return false;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning($"[Shop] Stocking fell back to native: {e.Message}");
            // Drops only the spawns appended during this attempt, so the native pass does not
            // queue them a second time.
            _spawns?.RemoveRange(queued, _spawns.Count - queued);
            return true;
        }
    }

    /// <summary>
    /// Pulls the consumables (anything whose prefab has a ModConsumable
    /// component) out of the four shop pools and shuffles them.
    /// </summary>
    private static List<Item> TakeConsumables(ShopManager shop)
    {
        // Pulling these items out of the pools keeps both stocking passes from placing them again.
        var result = new List<Item>();

        var pools = new List<Item>[]
        {
            shop.potentialItems,
            shop.potentialItemConsumables,
            shop.potentialItemUpgrades,
            shop.potentialItemHealthPacks,
        };

        for (int i = 0; i < pools.Length; i++)
        {
            List<Item> pool = pools[i];
            // Iterates backwards so RemoveAt keeps the unvisited indices valid.
            for (int p = pool.Count - 1; p >= 0; p--)
            {
                GameObject? prefab = pool[p] != null && pool[p].prefab != null
                    ? pool[p].prefab.Prefab
                    : null;

                if (prefab == null ||
                    prefab.GetComponent<IncreaseHardMod.Gear.ModConsumable>() == null)
                {
                    continue;
                }

                result.Add(pool[p]);
                pool.RemoveAt(p);
            }
        }

        // This is a Fisher–Yates shuffle; Random.Range with int arguments excludes the maximum, so
        // j runs from 0 to i.
        for (int i = result.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            Item swap = result[i];
            result[i] = result[j];
            result[j] = swap;
        }

        return result;
    }

    private static bool PlaceOn(
        PunManager pun,
        ItemVolume volume,
        Item item,
        List<PunManager.ItemSpawn> spawns)
    {
        // Parent the rotate helper to the volume, apply the item's offset
        // and read back the world rotation.
        Transform helper = ShopManager.instance.itemRotateHelper.transform;
        // Parenting to the volume makes localRotation relative to it, so the world rotation read
        // back combines the volume's rotation with the item's offset. The helper is then moved
        // back under the ShopManager.
        helper.parent = volume.transform;
        helper.localRotation = item.spawnRotationOffset;
        Quaternion rotation = helper.rotation;
        helper.parent = ShopManager.instance.transform;

        PunManager.ItemSpawn info = new PunManager.ItemSpawn
        {
            prefab = item.prefab,
            position = volume.transform.position,
            rotation = rotation,
        };

        // With a list, the spawn is queued for the caller; without one, it is applied immediately.
        if (spawns != null)
        {
            spawns.Add(info);
        }
        else
        {
            pun.ItemSpawnApply(info);
        }

        return true;
    }
}
