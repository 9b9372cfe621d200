/*
 * Builds the mod's extra shop items once per session by copying vanilla items and reshaping the
 * copies. BuildOnce finds donor items in StatsManager's item dictionary through FindBase and
 * passes them to per-category makers for orbs, guns, the staff, grenades, consumables and melee
 * weapons. Each maker calls Clone, changes the copied Item and prefab, attaches mod components and
 * ends with Register, which hands the result to REPOLib. The maker calls need
 * StatsManager.instance and its item dictionary to be filled already. Every cloned prefab is
 * parented under the holder object from DroneItems.EnsureHolder.
 */
using System;
using System.Collections.Generic;
using IncreaseHardMod.Drones;
using IncreaseHardMod.Localization;
using IncreaseHardMod.Visuals;
using REPOLib.Modules;
using UnityEngine;

namespace IncreaseHardMod.Gear
{
    internal static class GearItems
    {
        /// <summary>
        /// Set on the first call that gets past the config check.
        /// </summary>
        private static bool _built;

        /// <summary>
        /// Entry point, meant to be called after the vanilla item dictionary is filled. Each item
        /// is gated by its own config flag, and a missing donor only disables the items built from
        /// it.
        /// </summary>
        public static void BuildOnce()
        {
            // When gear is disabled, the flag stays false, so a later call can still build the
            // items if the config changes.
            if (_built || !ModConfig.GearEnabled.Value) return;
            // Set before the try block, so an exception partway through still marks the build as
            // done. Items registered before the failure stay, and the rest are never retried.
            _built = true;
            try
            {
                // Makes sure the parent object exists before any prefab is cloned under it.
                DroneItems.EnsureHolder();

                Item orbBase = FindBase<ItemOrb>("Item Orb Indestructible", _ => false);
                // The predicate turns down handgun-type prefabs that also carry a tranq or
                // revolver component. It only matters when "Item Gun Handgun" is missing. Even
                // then, the first ItemGun found is still kept as a fallback.
                Item gunBase = FindBase<ItemGun>("Item Gun Handgun",
                    p => p.GetComponent<ItemGunTranq>() != null || p.GetComponent<ItemGunRevolver>() != null);
                // Donor for the Ice Pistol and the source of the Wizard Staff's beam material.
                // When it is null, the ice gun falls back to the handgun donor.
                Item freezeBase = FindBase<ItemGun>("Item Gun Shockwave", _ => false);
                Item grenadeBase = FindBase<ItemGrenade>("Item Grenade Stun", _ => false);

                if (orbBase != null)
                {
                    // The prices are passed at full scale, and Clone halves them. 19000–24000
                    // becomes a stored value range of 9500–12000.
                    if (ModConfig.DefenceOrbEnabled.Value)
                        MakeOrb(orbBase, "Item Orb Defence", "Defence Orb", ShieldMode.DefenceOrb, 19000, 24000,
                            new Color(0.3f, 0.6f, 1f), $"Protects loot: a full charge absorbs ${UtilityGearRules.LootCapacity(ModConfig.DefenceItemAbsorb.Value):N0} of value loss across its field. Wider radius and slower idle drain.");
                    if (ModConfig.ProtectionOrbEnabled.Value)
                        MakeOrb(orbBase, "Item Orb Protection", "Protection Orb", ShieldMode.ProtectionOrb, 11000, 15000,
                            new Color(1f, 0.85f, 0.3f), $"Players inside its wider field take {UtilityGearRules.Protection(ModConfig.ProtectionReductionPercent.Value):P0} less direct damage. Damage-over-time is unchanged.");
                }
                else Plugin.Log.LogWarning("[Gear] No vanilla orb found to clone; orbs disabled.");

                // The drone donor comes from DroneItems instead of FindBase and is checked on its
                // own.
                if (ModConfig.DefenceDroneEnabled.Value)
                {
                    Item droneBase = DroneItems.FindBaseDrone();
                    if (droneBase != null)
                        DroneItems.Make(droneBase, "Item Drone Defence", "Defence Drone", DroneKind.Defence, 0, 11000, 15000, 1, new Color(0.3f, 0.6f, 1f),
                            $"Attach to a player: absorbs up to {UtilityGearRules.DefenceCapacity(ModConfig.DefenceAbsorb.Value)} direct damage per charge. At least 90 seconds of idle operation. Monster hits still deal at least 1 damage; damage-over-time bypasses the shield.",
                            (false, false, true, false));
                }

                if (gunBase != null)
                {
                    // Each gun below gets a fresh clone of its donor. Changes to one, such as
                    // bullet edits, do not leak into the others.
                    if (ModConfig.PoisonCrossbowEnabled.Value)
                        MakeGun(gunBase, "Item Gun Poison Crossbow", "Poison Crossbow", GearKind.Poison, 19000, 24000, new Color(0.4f, 1f, 0.3f),
                            $"Poison bolts: a little damage plus a 15 second poison worth {ModConfig.PoisonMaxHpPercent.Value}% of the monster's max health (at least {ModConfig.PoisonTotalDamage.Value}). A new bolt refreshes it and keeps half of what was left. The poisoned monster keeps hunting players. Fewer shots than a normal gun.");

                    if (ModConfig.IcePistolEnabled.Value)
                        MakeGun(freezeBase ?? gunBase, "Item Gun Ice Pulse", "Pulse Ice Pistol", GearKind.Ice, 11000, 15000, new Color(0.5f, 0.85f, 1f),
                            $"Freezes monsters and players. Deals 20 damage to monsters on the first freeze; further shots extend it without extra freeze damage. Frozen monsters take {ModConfig.IceGunDamagePercent.Value}% firearm damage, +{ModConfig.IceMeleeBonusPercent.Value}% melee damage and +80% grenade damage. They cannot be lifted.");

                    if (ModConfig.NetLauncherEnabled.Value)
                        MakeGun(gunBase, "Item Gun Net Launcher", "Net Launcher", GearKind.Net, 14000, 18000, new Color(1f, 0.78f, 0.2f),
                            $"Fires a weighted rope net that pins a monster to the floor for {ModConfig.NetSeconds.Value:0.#} seconds. It can still turn and attack anything in reach, and may tear free early. {ModConfig.NetShots.Value} nets per charge.");

                    if (ModConfig.StickyPistolEnabled.Value)
                        MakeGun(gunBase, "Item Gun Sticky", "Sticky Pistol", GearKind.Sticky, 9000, 10000, new Color(1f, 0.5f, 0.9f),
                            "Glues monsters to the ground for 3 seconds and players for 2. Pulls loot you could lift with one strength level less; pulled loot takes 80% less damage.");
                }
                else
                {
                    Plugin.Log.LogWarning("[Gear] No vanilla gun found to clone; guns disabled.");
                }

                // The revolver lookup is used only for the staff's price. A null result makes
                // MakeStaff use its fixed fallback price.
                if (gunBase != null && ModConfig.StaffEnabled.Value)
                    MakeStaff(gunBase, FindBase<ItemGunRevolver>("Item Gun Revolver", _ => false), freezeBase);

                if (grenadeBase != null && ModConfig.DecoyGrenadeEnabled.Value)
                    MakeDecoy(grenadeBase);

                if (grenadeBase != null && ModConfig.NewGrenadesEnabled.Value)
                {
                    // Read once here, so the names and descriptions below are fixed in the
                    // language that was active at build time.
                    bool ru = GameLanguage.Russian;
                    MakeGrenade(grenadeBase, "Item Grenade Smoke", ru ? "Дымовая граната" : "Smoke Grenade", GrenadeKind.Smoke, 1500, 1900,
                        new Color(0.55f, 0.56f, 0.6f),
                        ru ? $"Облако дыма радиусом {GrenadeRules.SmokeRadius:0.#} м на {GrenadeRules.SmokeSeconds:0} с. Монстры не видят игроков в дыму и сквозь него, если не стоят вплотную."
                           : $"A {GrenadeRules.SmokeRadius:0.#} m smoke cloud for {GrenadeRules.SmokeSeconds:0} s. Monsters cannot see players inside or through it unless they are right next to them.");
                    MakeGrenade(grenadeBase, "Item Grenade Cryo", ru ? "Крио-граната" : "Cryo Grenade", GrenadeKind.Cryo, 2400, 3000,
                        new Color(0.55f, 0.85f, 1f),
                        ru ? $"Замораживает всех монстров в радиусе {GrenadeRules.CryoRadius:0.#} м на {GrenadeRules.CryoSeconds:0} с, как ледяной пистолет. Игроков не задевает."
                           : $"Freezes every monster within {GrenadeRules.CryoRadius:0.#} m for {GrenadeRules.CryoSeconds:0} s, like the Ice Pistol. Players are unaffected.");
                    MakeGrenade(grenadeBase, "Item Grenade Glue", ru ? "Клеевая граната" : "Glue Grenade", GrenadeKind.Glue, 1600, 2000,
                        new Color(1f, 0.5f, 0.9f),
                        ru ? $"Приклеивает к полу всех монстров в радиусе {GrenadeRules.GlueRadius:0.#} м на {StickyRoot.MonsterSeconds:0} с. Игроков не задевает."
                           : $"Glues every monster within {GrenadeRules.GlueRadius:0.#} m to the floor for {StickyRoot.MonsterSeconds:0} s. Players are unaffected.");
                }

                if (ModConfig.ConsumablesEnabled.Value)
                    MakeConsumables();

                // These two builders run on every successful pass, whatever the per-item flags
                // say.
                FlameCartItem.Build();
                CustomCarts.Build();

                // Both melee items clone the same sword entry. Unlike the sickle below, the Katana
                // has no config flag of its own.
                if (StatsManager.instance.itemDictionary.TryGetValue("Item Melee Sword", out Item swordBase) && swordBase != null && swordBase.prefab?.Prefab != null)
                {
                    // Passing 2.7× the sword's range, which Clone then halves, leaves the Katana
                    // at 1.35× the sword's stored value. The clone strips nothing and is not
                    // tinted.
                    var katana = Clone(swordBase, "Item Melee Katana", GameLanguage.Russian ? "Катана" : "Katana", swordBase.value.valueMin * 2.7f,
                        swordBase.value.valueMax * 2.7f, new Color(0.62f, 0.45f, 0.24f),
                        GameLanguage.Russian ? $"Точный удар на {Katana.Damage} урона по монстрам. Узкая зона удара, пауза между взмахами и быстрый износ."
                        : $"A precise {Katana.Damage}-damage cut against monsters. Narrow strikes, recovery between swings and fast wear.", _ => false, false);
                    Katana.Configure(katana.source);
                    Register(katana.attr, "Item Melee Katana");
                }
                else
                {
                    Plugin.Log.LogWarning("[Gear] Vanilla sword not found; Katana disabled.");
                }

                // The second TryGetValue repeats the sword lookup, so the sickle is built even
                // when the Katana branch was skipped for a different reason.
                if (ModConfig.SickleEnabled.Value && StatsManager.instance.itemDictionary.TryGetValue("Item Melee Sword", out Item sickleBase) && sickleBase != null && sickleBase.prefab?.Prefab != null)
                {
                    var sickle = Clone(sickleBase, "Item Melee Boomerang Sickle", GameLanguage.Russian ? "Серп-бумеранг" : "Boomerang Sickle", sickleBase.value.valueMin * 2.2f,
                        sickleBase.value.valueMax * 2.2f, new Color(0.75f, 0.8f, 0.55f),
                        GameLanguage.Russian ? $"Бьёт как меч. Брошенный серп вращается, наносит {SickleRules.ThrowDamage} урона каждому монстру на пути и возвращается к вам."
                        : $"Swings like a sword. Thrown, it spins, cuts every monster in its path for {SickleRules.ThrowDamage} damage and flies back to you.", _ => false, true);
                    // The component is added before BuildModel runs on the same object.
                    sickle.source.AddComponent<BoomerangSickle>();
                    BoomerangSickle.BuildModel(sickle.source);
                    Register(sickle.attr, "Item Melee Boomerang Sickle");
                }
            }
            catch (Exception ex)
            {
                // Logs the whole exception. Because the flag is already set, the build is not
                // tried again.
                Plugin.Log.LogError($"[Gear] Failed to build gear items: {ex}");
            }
        }

        /// <summary>
        /// Returns the item named preferredName when its prefab carries T. Otherwise it scans every
        /// entry in ordinal name order. The first prefab with T becomes the fallback, and the first
        /// one the predicate does not reject is returned. The result is null only when no prefab
        /// has T at all.
        /// </summary>
        private static Item FindBase<T>(string preferredName, Func<GameObject, bool> reject) where T : Component
        {
            if (StatsManager.instance.itemDictionary.TryGetValue(preferredName, out Item preferred)
                && preferred.prefab != null && preferred.prefab.Prefab != null
                && preferred.prefab.Prefab.GetComponent<T>() != null)
                return preferred;

            // The keys are copied and sorted so the scan order does not depend on how the
            // dictionary enumerates. The same donor is picked on every run.
            var names = new List<string>(StatsManager.instance.itemDictionary.Keys);
            names.Sort(StringComparer.Ordinal);
            Item fallback = null;
            foreach (string n in names)
            {
                Item it = StatsManager.instance.itemDictionary[n];
                GameObject p = it != null && it.prefab != null ? it.prefab.Prefab : null;
                if (p == null || p.GetComponent<T>() == null) continue;
                // Only the first match is kept, so a rejected-only scan returns the alphabetically
                // first candidate.
                fallback ??= it;
                if (!reject(p)) return it;
            }
            return fallback;
        }

        /// <summary>
        /// Copies both the Item asset and its prefab and links them through ItemAttributes.item. It
        /// returns all three so callers can adjust the copy before registering. Callers supply the
        /// strip predicate, which decides which MonoBehaviours are removed. tint decides whether
        /// the renderers are recolored.
        /// </summary>
        internal static (Item item, GameObject source, ItemAttributes attr) Clone(Item baseItem, string assetName, string display,
            float priceMin, float priceMax, Color color, string description, Func<MonoBehaviour, bool> strip, bool tint)
        {
            Item item = UnityEngine.Object.Instantiate(baseItem);
            item.name = assetName;
            item.itemName = display;
            // Cleared so the game shows the new display name instead of the donor's localized one.
            item.itemNameLocalized = null;
            item.description = description;
            // These shop limits replace the donor's for every clone. Consumables raise
            // maxAmountInShop again afterwards.
            item.maxAmount = 3;
            item.maxAmountInShop = 1;
            item.maxPurchase = false;
            item.minPlayerCount = 1;
            // The value asset is instantiated as its own copy, so the price edits below do not
            // change the donor item's price.
            item.value = UnityEngine.Object.Instantiate(baseItem.value);
            // Every caller's prices are halved here. For example, 11000–15000 is stored as
            // 5500–7500.
            item.value.valueMin = priceMin * 0.5f;
            item.value.valueMax = priceMax * 0.5f;
            var colors = ScriptableObject.CreateInstance<ColorPresets>();
            colors.colorMain = color;
            // The light and dark shades are halfway to white and black. The color (0.3, 0.6, 1)
            // gives (0.65, 0.8, 1) and (0.15, 0.3, 0.5).
            colors.colorLight = Color.Lerp(color, Color.white, 0.5f);
            colors.colorDark = Color.Lerp(color, Color.black, 0.5f);
            item.colorPreset = colors;

            // The prefab copy lives under the holder object, not loose in the scene.
            GameObject go = UnityEngine.Object.Instantiate(baseItem.prefab.Prefab, DroneItems.EnsureHolder().transform);
            go.name = assetName;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null || !strip(mb)) continue;
                // The component is removed at once, so later GetComponent calls in the maker do
                // not see it.
                UnityEngine.Object.DestroyImmediate(mb);
            }
            if (tint) Tint(go, color);

            // The code assumes the donor prefab has ItemAttributes. Without it, the next line
            // throws, and BuildOnce's catch ends the whole build.
            ItemAttributes attr = go.GetComponent<ItemAttributes>();
            attr.item = item;
            return (item, go, attr);
        }

        /// <summary>
        /// Blends 45% of the item color into each material's base color. It includes inactive
        /// children but skips renderers other than mesh and skinned-mesh ones, such as particle or
        /// line renderers.
        /// </summary>
        private static void Tint(GameObject go, Color color)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                // Renderer.materials hands back per-renderer material instances, so the tint stays
                // on this prefab and does not reach shared materials.
                foreach (Material m in r.materials)
                {
                    // _BaseColor is checked first. _Color is used only when _BaseColor is absent,
                    // so a material is tinted once at most.
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.Lerp(m.GetColor("_BaseColor"), color, 0.45f));
                    else if (m.HasProperty("_Color")) m.SetColor("_Color", Color.Lerp(m.color, color, 0.45f));
                }
            }
        }

        /// <summary>
        /// Visual preparation has to run on the prefab before REPOLib registers it. A null return
        /// from RegisterItem is logged as a refusal and the item is dropped.
        /// </summary>
        internal static void Register(ItemAttributes attributes, string name)
        {
            InventoryItemVisuals.Prepare(attributes.gameObject);
            if (Items.RegisterItem(attributes) != null) Plugin.Log.LogInfo($"[Gear] Registered {name}.");
            else Plugin.Log.LogWarning($"[Gear] REPOLib refused to register {name}.");
        }

        private static void MakeOrb(Item baseItem, string name, string display, ShieldMode mode, float priceMin, float priceMax, Color color, string desc)
        {
            // Removes the subclasses whose names start with ItemOrb but keeps the base ItemOrb
            // itself, so the remaining orb logic can be pointed at players.
            var clone = Clone(baseItem, name, display, priceMin, priceMax, color, desc, mb =>
                mb.GetType().Name.StartsWith("ItemOrb") && mb.GetType().Name != "ItemOrb", false);
            clone.source.AddComponent<ItemHover>();
            ItemOrb orb = clone.source.GetComponent<ItemOrb>();
            // The chained assignment turns off valuables, non-valuables and enemies as targets,
            // leaving players as the only orb target.
            orb.targetValuables = orb.targetNonValuables = orb.targetEnemies = false;
            orb.targetPlayers = true;
            clone.source.AddComponent<ShieldItem>().mode = mode;
            // The mode picks the same key for both the skin and the sound, so a new ShieldMode
            // value would get the protection assets.
            ItemArt.Skin(clone.source, mode == ShieldMode.DefenceOrb ? "defence" : "protection", true);
            ItemAudio.Attach(clone.source, mode == ShieldMode.DefenceOrb ? "defence" : "protection");
            Register(clone.attr, name);
        }

        private static void MakeGun(Item baseItem, string name, string display, GearKind kind,
            float priceMin, float priceMax, Color color, string desc)
        {
            // Only the tranq-specific component is stripped. The clone keeps the donor's ItemGun
            // and battery, and the guns are tinted.
            var clone = Clone(baseItem, name, display, priceMin, priceMax, color, desc,
                mb => mb.GetType().Name == "ItemGunTranq", true);
            ItemGun gun = clone.source.GetComponent<ItemGun>();
            gun.numberOfBullets = 1;
            gun.gunRandomSpread = 0f;
            // The last argument encodes the shot count. -2 asks for the poison rule, -1 for whole
            // donor shots, and a positive value is taken as is. The Net Launcher's config is
            // raised to at least 1 here.
            OneBarPerShot(gun, clone.source.GetComponent<ItemBattery>(), name,
                kind == GearKind.Poison ? -2 : kind == GearKind.Net ? Mathf.Max(1, ModConfig.NetShots.Value) : -1);
            // Scales whatever recoil the donor had down to 60%.
            if (kind == GearKind.Net) gun.gunRecoilForce *= 0.6f;
            if (kind == GearKind.Sticky)
            {
                gun.gunRecoilForce = 0f;
                gun.cameraShakeMultiplier = 0.1f;
                gun.torqueMultiplier = 0.15f;
            }
            // The bullet prefab is copied before editing, so the donor gun and other clones keep
            // their original bullet. A donor with no bullet prefab keeps its behavior unchanged.
            if (gun.bulletPrefab != null)
            {
                GameObject bullet = UnityEngine.Object.Instantiate(gun.bulletPrefab, DroneItems.EnsureHolder().transform);
                bullet.name = name + " Bullet";
                foreach (HurtCollider h in bullet.GetComponentsInChildren<HurtCollider>(true))
                {
                    // The ice bullet's own collider does no damage, stun or player logic. Other
                    // ice-gun effects are left to GearGun.
                    if (kind == GearKind.Ice)
                    {
                        NoKnockback(h);
                        h.enemyDamage = 0;
                        h.enemyKill = false;
                        h.enemyStun = false;
                        h.playerLogic = false;
                        h.playerDamage = 0;
                        h.playerKill = false;
                    }
                    // Poison keeps the donor collider's other settings and only has its hit damage
                    // set from config.
                    if (kind == GearKind.Poison) PoisonBoltDamage.Configure(h, ModConfig.PoisonHitDamage.Value);
                    if (kind == GearKind.Net)
                    {
                        h.playerLogic = false;
                        h.playerDamage = 0;
                        h.playerKill = false;
                        h.enemyDamage = 0;
                        h.enemyKill = false;
                        h.enemyStun = false;
                        NoKnockback(h);
                    }
                    if (kind == GearKind.Sticky)
                    {
                        // Sticky bolts also turn off physics and enemy logic and object
                        // destruction, so the bullet collider affects nothing by itself.
                        h.playerLogic = h.physLogic = h.enemyLogic = false;
                        h.playerKill = h.physDestroy = h.physHingeDestroy = h.enemyKill = false;
                        h.playerDamage = 0;
                        NoKnockback(h);
                        h.enemyDamage = 0;
                        h.enemyStun = false;
                    }
                }
                gun.bulletPrefab = bullet;
            }
            // kind is set right after AddComponent. The lowercase enum name is the key for the art
            // and audio lookups below.
            clone.source.AddComponent<GearGun>().kind = kind;
            ItemArt.Weapon(clone.source, kind.ToString().ToLowerInvariant());
            ItemAudio.Attach(clone.source, kind.ToString().ToLowerInvariant());
            Register(clone.attr, name);
        }

        /// <summary>
        /// Sets the gun to drain exactly one full battery bar per shot and sizes the battery so its
        /// bar count equals the shots per charge. donor is the shot count the original gun settings
        /// gave. Nothing changes when the gun or battery is missing.
        /// </summary>
        private static void OneBarPerShot(ItemGun gun, ItemBattery battery, string name, int shots)
        {
            if (gun == null || battery == null) return;
            float donor = UtilityGearRules.ShotsPerCharge(gun.hasOneShot, gun.batteryDrainFullBar, gun.batteryDrainFullBars, battery.batteryBars, gun.batteryDrain);
            // With shots = 3, three bars are set. With -1, the whole-shot count derived from donor
            // is used, and -2 applies the poison rule to it.
            int desired = shots > 0 ? shots : shots == -2 ? UtilityGearRules.PoisonShots(donor) : UtilityGearRules.WholeShots(donor);
            gun.batteryDrainFullBar = true;
            gun.batteryDrainFullBars = 1;
            // The floor of 1 stops a rule result of zero or below from leaving the gun with no
            // bars.
            battery.batteryBars = Mathf.Max(1, desired);
            Plugin.Log.LogInfo($"[Gear] {name}: {battery.batteryBars} shot(s) per charge, one battery bar each (donor {donor:0.##}).");
        }

        private static void MakeStaff(Item baseItem, Item priceItem, Item beamItem)
        {
            // Both tranq and revolver components are stripped. The 0 prices are placeholders,
            // since the value is replaced below.
            var clone = Clone(baseItem, "Item Gun Wizard Staff", "Wizard Staff", 0, 0, new Color(0.45f, 0.65f, 1f),
                $"A carved wand that throws chain lightning: {ModConfig.StaffDamage.Value} damage to the first monster within " +
                $"{ModConfig.StaffRange.Value:0.#} m, jumping to up to {Mathf.Max(1, ModConfig.StaffMaxTargets.Value)} monsters in total. " +
                $"{ModConfig.StaffCharges.Value} bolts per charge.",
                mb => mb.GetType().Name is "ItemGunTranq" or "ItemGunRevolver", false);
            Item item = clone.item;
            GameObject go = clone.source;
            // The revolver's value asset is copied and used as is. It is not halved, unlike prices
            // passed through Clone.
            if (priceItem != null && priceItem.value != null) item.value = UnityEngine.Object.Instantiate(priceItem.value);
            else
            {
                // These fallback numbers are written straight into the cloned value, so they are
                // not halved either.
                item.value.valueMin = 4500;
                item.value.valueMax = 6000;
                Plugin.Log.LogWarning("[Gear] Vanilla revolver not found; Wizard Staff uses a fallback price.");
            }
            ItemGun gun = go.GetComponent<ItemGun>();
            gun.numberOfBullets = 1;
            gun.gunRandomSpread = 0f;
            gun.gunRange = ModConfig.StaffRange.Value;
            gun.gunRecoilForce = 0f;
            gun.cameraShakeMultiplier = 0.35f;
            // Same one-bar-per-shot setup as OneBarPerShot, except the bar count comes straight
            // from the config, with a floor of 1.
            gun.batteryDrainFullBar = true;
            gun.batteryDrainFullBars = 1;
            go.GetComponent<ItemBattery>().batteryBars = Mathf.Max(1, ModConfig.StaffCharges.Value);
            if (gun.gunMuzzle != null) gun.gunMuzzle.localPosition = new Vector3(0f, -0.03f, 0.52f);

            // The two grab colliders are found by their child names in the handgun prefab and
            // stretched into a long grip and a short hold.
            Transform colliders = go.transform.Find("Colliders");
            Transform grip = colliders != null ? colliders.Find("Semi Box Collider") : null;
            Transform hold = colliders != null ? colliders.Find("Semi Box Collider (1)") : null;
            if (grip != null)
            {
                grip.localPosition = new Vector3(0f, -0.03f, 0.20f);
                grip.localRotation = Quaternion.identity;
                grip.localScale = new Vector3(0.05f, 0.05f, 0.64f);
            }
            if (hold != null)
            {
                hold.localPosition = new Vector3(0f, -0.03f, -0.055f);
                hold.localRotation = Quaternion.identity;
                hold.localScale = new Vector3(0.06f, 0.06f, 0.14f);
            }
            // The warning fires if either collider is missing, even though the one that was found
            // has already been reshaped.
            if (grip == null || hold == null)
                Plugin.Log.LogWarning("[Gear] Handgun collider layout changed; Wizard Staff keeps the pistol's grab shape.");

            // The freeze gun's bullet LineRenderer is preferred. The staff's own bullet is tried
            // next, and null is passed when neither has one.
            ItemGun beamGun = beamItem != null && beamItem.prefab?.Prefab != null ? beamItem.prefab.Prefab.GetComponent<ItemGun>() : null;
            LineRenderer beam = beamGun != null && beamGun.bulletPrefab != null ? beamGun.bulletPrefab.GetComponentInChildren<LineRenderer>(true) : null;
            beam ??= gun.bulletPrefab != null ? gun.bulletPrefab.GetComponentInChildren<LineRenderer>(true) : null;
            WizardStaff.UseNativeBeam(beam != null ? beam.sharedMaterial : null);
            go.AddComponent<GearGun>().kind = GearKind.Lightning;
            go.AddComponent<WizardStaff>();
            ItemArt.Weapon(go, "staff");
            ItemAudio.Attach(go, "lightning");
            Register(clone.attr, "Item Gun Wizard Staff");
        }

        /// <summary>
        /// Zeroes every hit, tumble and physics force on the collider and clears enemy stun, so a
        /// hit causes no knockback.
        /// </summary>
        private static void NoKnockback(HurtCollider h)
        {
            h.playerHitForce = h.playerTumbleForce = h.playerTumbleTorque = h.playerTumbleTime = h.playerStunTime = 0f;
            h.physHitForce = h.physHitTorque = 0f;
            h.enemyHitForce = h.enemyHitTorque = 0f;
            // Set here as well, so every caller gets stun turned off, not only the ones that clear
            // it themselves.
            h.enemyStun = false;
            h.enemyStunTime = 0f;
            h.horizontalVerticalHitForce = Vector2.zero;
        }

        private static void MakeGrenade(Item baseItem, string asset, string display, GrenadeKind kind, float priceMin, float priceMax, Color color, string desc)
        {
            var clone = Clone(baseItem, asset, display, priceMin, priceMax, color, desc,
                mb => mb.GetType().Name.StartsWith("ItemGrenade") && mb.GetType().Name != "ItemGrenade", true);
            clone.source.AddComponent<ModGrenade>().kind = kind;
            // Grenades get art from the kind name but no ItemAudio.Attach, unlike the other
            // makers.
            ItemArt.Weapon(clone.source, kind.ToString().ToLowerInvariant());
            Register(clone.attr, asset);
        }

        /// <summary>
        /// All three consumables share the small health pack as donor. They are skipped together
        /// when it is missing or lacks ItemHealthPack.
        /// </summary>
        private static void MakeConsumables()
        {
            if (!StatsManager.instance.itemDictionary.TryGetValue("Item Health Pack Small", out Item pack)
                || pack == null || pack.prefab?.Prefab == null || pack.prefab.Prefab.GetComponent<ItemHealthPack>() == null)
            {
                Plugin.Log.LogWarning("[Gear] Small health pack not found; consumables disabled.");
                return;
            }
            bool ru = GameLanguage.Russian;
            MakeConsumable(pack, "Item Health Pack Antidote", ru ? "Антидот" : "Antidote", ConsumableKind.Antidote, 1.0f,
                new Color(0.45f, 1f, 0.4f),
                ru ? $"Снимает горение, кровотечение, яд и замедление и защищает от горения, кровотечения и яда на {ConsumableRules.AntidoteImmunitySeconds:0} с."
                   : $"Ends burning, bleeding, venom and slowness, and keeps burning, bleeding and venom away for {ConsumableRules.AntidoteImmunitySeconds:0} s.");
            MakeConsumable(pack, "Item Health Pack Adrenaline", ru ? "Шприц адреналина" : "Adrenaline Shot", ConsumableKind.Adrenaline, 1.3f, new Color(1f, 0.35f, 0.3f),
                ru ? $"Вырывает из любого захвата монстра (левитация, удушение, окаменение, хватка, язык Похитителя, левитация Менталиста; держащего монстра ненадолго оглушает), затем {ConsumableRules.AdrenalineSeconds:0} с +30% скорости и полная выносливость."
                   : $"Breaks any monster hold (levitation, constriction, petrification, a grip, the Snatcher's tongue, the Mentalist's levitation; the holder is briefly stunned), then +30% speed and a full stamina bar for {ConsumableRules.AdrenalineSeconds:0} s.");
            MakeConsumable(pack, "Item Health Pack Repair Kit", ru ? "Ремкомплект" : "Repair Kit", ConsumableKind.RepairKit, 1.5f, new Color(1f, 0.75f, 0.3f),
                ru ? $"Возвращает половину потерянной ценности самому повреждённому луту в радиусе {ConsumableRules.RepairRange:0} м. Без повреждённого лута рядом не срабатывает."
                   : $"Gives the most damaged valuable within {ConsumableRules.RepairRange:0} m back half of the value it lost. Refused when nothing nearby is damaged.");
        }

        /// <summary>
        /// priceFactor is relative to the health pack's own price. Dividing by 0.5 cancels Clone's
        /// halving. A pack stored at 1000–1500 with factor 1.3 gives 1300–1950.
        /// </summary>
        private static void MakeConsumable(Item pack, string asset, string display, ConsumableKind kind, float priceFactor, Color color, string desc)
        {
            float priceMin = pack.value.valueMin * priceFactor / 0.5f;
            float priceMax = pack.value.valueMax * priceFactor / 0.5f;
            var clone = Clone(pack, asset, display, priceMin, priceMax, color, desc, _ => false, true);
            Item item = clone.item;
            // Overrides Clone's shop limit of 1.
            item.maxAmountInShop = 2;
            ItemHealthPack pickup = clone.source.GetComponent<ItemHealthPack>();
            // The pack's own healing is set to 0, and ModConsumable supplies the effect instead.
            pickup.healAmount = 0;
            clone.source.AddComponent<ModConsumable>().kind = kind;
            // Any kind other than Antidote and Adrenaline maps to the repair kit cue.
            string cue = kind == ConsumableKind.Antidote ? "antidote" : kind == ConsumableKind.Adrenaline ? "adrenaline" : "repairkit";
            ItemArt.Weapon(clone.source, cue);
            // The repair kit's sound cue is "repair_use", not its art key plus "_use". If loading
            // the cue throws, the health pack's use sound stays in place.
            try { pickup.soundUse = ItemAudio.Cue(kind == ConsumableKind.RepairKit ? "repair_use" : cue + "_use", 0.5f); }
            catch (Exception ex) { Plugin.Log.LogWarning($"[Audio] Keeping the health pack sound for {asset}: {ex.Message}"); }
            Register(clone.attr, asset);
        }

        private static void MakeDecoy(Item baseItem)
        {
            // Uses the same grenade stripping as MakeGrenade, but the behavior comes from
            // DecoyGrenade instead of ModGrenade. It is the one grenade here that attaches audio.
            var clone = Clone(baseItem, "Item Grenade Decoy", "Decoy Grenade", 1000, 1300, new Color(1f, 0.6f, 0.2f),
                "Once armed it lures nearby monsters to itself for a few seconds, then disappears.", mb =>
                    mb.GetType().Name.StartsWith("ItemGrenade") && mb.GetType().Name != "ItemGrenade", true);
            clone.source.AddComponent<DecoyGrenade>();
            ItemArt.Weapon(clone.source, "decoy");
            ItemAudio.Attach(clone.source, "decoy");
            Register(clone.attr, "Item Grenade Decoy");
        }
    }
}
