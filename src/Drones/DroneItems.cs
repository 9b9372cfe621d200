using System;
using System.Collections.Generic;
using HarmonyLib;
using IncreaseHardMod.Gear;
using IncreaseHardMod.Visuals;
using REPOLib.Modules;
using UnityEngine;

namespace IncreaseHardMod.Drones
{
    /// <summary>Selects the behaviour <see cref="DroneItems.Make"/> installs on a drone clone.</summary>
    internal enum DroneKind { Defence }

    internal static class DroneItems
    {
        private static GameObject? _holder;

        /// <summary>
        /// One inactive, persistent parent for every cloned prefab, so the clones stay dormant until
        /// they are spawned.
        /// </summary>
        internal static GameObject EnsureHolder()
        {
            if (_holder != null) return _holder;
            _holder = new GameObject("IHM Item Prefabs");
            _holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(_holder);
            return _holder;
        }

        /// <summary>The first vanilla item, in ordinal name order, whose prefab has an ItemDrone.</summary>
        internal static Item? FindBaseDrone() => FindBase(it => it.prefab.Prefab.GetComponent<ItemDrone>() != null);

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
            var clone = Clone(baseItem, assetName, displayName, priceMin, priceMax, maxInShop, color, description);
            ItemDrone drone = clone.prefab.GetComponent<ItemDrone>();
            if (drone != null)
            {
                drone.targetValuables = targets.valuables;
                drone.targetNonValuables = targets.nonValuables;
                drone.targetPlayers = targets.players;
                drone.targetEnemies = targets.enemies;
            }
            if (kind == DroneKind.Defence) clone.prefab.AddComponent<DefenceDrone>();
            Register(clone.attributes, assetName);
        }

        /// <summary>
        /// GearItems.Clone's steps for callers outside it: a copied Item and Value (so the donor keeps
        /// its own), halved price bounds (callers pass doubled figures), a colour preset, and a
        /// prefab copy under the holder pointed at the new Item.
        /// </summary>
        internal static (Item item, GameObject prefab, ItemAttributes attributes) Clone(Item baseItem, string assetName,
            string displayName, float priceMin, float priceMax, int maxInShop, Color color, string description)
        {
            Item item = UnityEngine.Object.Instantiate(baseItem);
            item.name = assetName;
            item.itemName = displayName;
            item.itemNameLocalized = null;
            item.description = description;
            item.maxAmount = 3;
            item.maxAmountInShop = maxInShop;
            item.maxPurchase = false;
            item.minPlayerCount = 1;
            item.value = UnityEngine.Object.Instantiate(baseItem.value);
            item.value.valueMin = priceMin * 0.5f;
            item.value.valueMax = priceMax * 0.5f;
            var colors = ScriptableObject.CreateInstance<ColorPresets>();
            colors.colorMain = color;
            colors.colorLight = Color.Lerp(color, Color.white, 0.5f);
            colors.colorDark = Color.Lerp(color, Color.black, 0.5f);
            item.colorPreset = colors;

            GameObject go = UnityEngine.Object.Instantiate(baseItem.prefab.Prefab, EnsureHolder().transform);
            go.name = assetName;
            ItemAttributes attributes = go.GetComponent<ItemAttributes>();
            attributes.item = item;
            return (item, go, attributes);
        }

        /// <summary>GearItems.Register's steps: inventory visuals, then REPOLib.</summary>
        internal static void Register(ItemAttributes attributes, string name)
        {
            InventoryItemVisuals.Prepare(attributes.gameObject);
            if (Items.RegisterItem(attributes) != null) Plugin.Log.LogInfo($"[Gear] Registered {name}.");
            else Plugin.Log.LogWarning($"[Gear] REPOLib refused to register {name}.");
        }
    }

    /// <summary>
    /// While switched on and attached to a player, soaks up that player's direct damage out of its
    /// battery: a full charge holds DefenceCapacity points and idles for DefenceSeconds.
    /// </summary>
    internal sealed class DefenceDrone : MonoBehaviour
    {
        static readonly List<DefenceDrone> Live = new List<DefenceDrone>();

        ItemDrone _drone;
        ItemBattery _battery;
        ItemToggle _toggle;

        static float Capacity => UtilityGearRules.DefenceCapacity(ModConfig.DefenceAbsorb.Value);
        // There is no config entry for the idle time, so the rule's 90 s floor applies.
        static float IdleSeconds => UtilityGearRules.DefenceSeconds(0f);

        void Awake()
        {
            _drone = GetComponent<ItemDrone>();
            _battery = GetComponent<ItemBattery>();
            _toggle = GetComponent<ItemToggle>();
        }

        void OnEnable() => Live.Add(this);
        void OnDisable() => Live.Remove(this);

        bool Active => isActiveAndEnabled && _battery != null && _battery.batteryLife > 0f
            && (_toggle == null || _toggle.toggleState);

        PlayerAvatar Target => _drone != null ? _drone.playerAvatarTarget : null;

        void Update()
        {
            if (Active && Target != null)
                _battery.batteryLife = Mathf.Max(0f, _battery.batteryLife - 100f / IdleSeconds * Time.deltaTime);
        }

        /// <summary>Absorbs what the charge allows and returns the damage left over.</summary>
        int Absorb(int damage)
        {
            float charge = _battery.batteryLife / 100f * Capacity;
            int absorbed = Mathf.Min(damage, Mathf.CeilToInt(charge));
            _battery.batteryLife = Mathf.Max(0f, _battery.batteryLife - absorbed / Capacity * 100f);
            return damage - absorbed;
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
                int original = damage;
                foreach (DefenceDrone d in Live.ToArray())
                {
                    if (damage <= 0) break;
                    if (d != null && d.Active && d.Target == player) damage = d.Absorb(damage);
                }
                // A monster hit always lands for at least 1.
                if (enemyIndex >= 0 && original > 0 && damage < 1) damage = 1;
            }
        }
    }
}
