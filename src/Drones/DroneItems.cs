using System;
using System.Collections.Generic;
using HarmonyLib;
using IncreaseHardMod.Gear;
using UnityEngine;

namespace IncreaseHardMod.Drones
{
    /// <summary>Selects the behaviour <see cref="DroneItems.Make"/> installs on a drone clone.</summary>
    internal enum DroneKind { Defence }

    internal static class DroneItems
    {
        private static GameObject? _holder;

        /// <summary>An inactive persistent parent keeps every cloned prefab dormant until it is spawned.</summary>
        internal static GameObject EnsureHolder()
        {
            if (_holder != null) return _holder;
            _holder = new GameObject("IHM Item Prefabs");
            _holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_holder);
            return _holder;
        }

        /// <summary>The first vanilla item, in ordinal name order, whose prefab has an ItemDrone.</summary>
        internal static Item? FindBaseDrone()
        {
            Item? drone = FindBase(it => it.prefab.Prefab.GetComponent<ItemDrone>() != null);
            if (drone == null) Plugin.Log.LogWarning("[Gear] No vanilla drone found to clone; Defence Drone disabled.");
            return drone;
        }

        /// <summary>The first item with a prefab, in ordinal name order, that passes <paramref name="match"/>.</summary>
        internal static Item? FindBase(Func<Item, bool> match)
        {
            var names = new List<string>(StatsManager.instance.itemDictionary.Keys);
            names.Sort(StringComparer.Ordinal);
            foreach (string n in names)
            {
                Item it = StatsManager.instance.itemDictionary[n];
                GameObject p = it != null && it.prefab != null ? it.prefab.Prefab : null;
                if (p != null && match(it)) return it;
            }
            return null;
        }

        /// <param name="variant">Tells apart several drones of one kind; the Defence drone is variant 0.</param>
        internal static void Make(Item baseItem, string assetName, string displayName, DroneKind kind, int variant,
            float priceMin, float priceMax, int maxInShop, Color color, string description,
            (bool valuables, bool nonValuables, bool players, bool enemies) targets)
        {
            var clone = GearItems.Clone(baseItem, assetName, displayName, priceMin, priceMax, color, description, _ => false, false);
            clone.item.maxAmountInShop = maxInShop;
            ItemDrone drone = clone.source.GetComponent<ItemDrone>();
            drone.targetValuables = targets.valuables;
            drone.targetNonValuables = targets.nonValuables;
            drone.targetPlayers = targets.players;
            drone.targetEnemies = targets.enemies;
            if (kind == DroneKind.Defence) clone.source.AddComponent<DefenceDrone>();
            GearItems.Register(clone.attr, assetName);
        }
    }

    /// <summary>Soaks up the attached player's direct damage: a full charge holds DefenceCapacity points.</summary>
    internal sealed class DefenceDrone : ChargedItem<DefenceDrone>
    {
        static float Capacity => UtilityGearRules.DefenceCapacity(ModConfig.DefenceAbsorb.Value);
        // There is no config entry for the idle time, so the rule's 90 s floor applies.
        static float IdleSeconds => UtilityGearRules.DefenceSeconds(0f);

        PlayerAvatar Target => GetComponent<ItemDrone>().playerAvatarTarget;

        void Update()
        {
            if (Active && Target != null) Spend(100f / IdleSeconds * Time.deltaTime);
        }

        [HarmonyPatch(typeof(PlayerHealth), nameof(PlayerHealth.Hurt))]
        private static class Shield
        {
            // Hurt is the direct-hit path; damage-over-time is dealt elsewhere, so it bypasses the drone.
            [HarmonyPrefix]
            private static void Prefix(PlayerHealth __instance, ref int damage, int enemyIndex)
            {
                if (damage <= 0 || Live.Count == 0) return;
                PlayerAvatar player = __instance.playerAvatar;
                if (player == null) return;
                foreach (DefenceDrone d in Live)
                {
                    if (!d.Active || d.Target != player) continue;
                    int absorbed = Mathf.Min(damage, Mathf.CeilToInt(d.Battery.batteryLife / 100f * Capacity));
                    d.Spend(absorbed / Capacity * 100f);
                    damage -= absorbed;
                }
                // A monster hit always lands for at least 1.
                if (enemyIndex >= 0 && damage < 1) damage = 1;
            }
        }
    }
}
