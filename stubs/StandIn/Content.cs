// Stand-in host content: the game's shop items as prefabs, written from what the mod looks up.
using System;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Builds the shop item prefabs under one inactive holder and registers each Item asset in
    /// StatsManager.itemDictionary under its asset name, so StatsManager.instance must exist first.
    /// A second BuildItems call would make a new holder and replace the dictionary entries. Item
    /// makes the shared body: view, rigidbody, a "Colliders" child and a mesh. Gun, Orb, Sword and
    /// Cart then add their own parts, and Cart builds on the "Colliders" child that Item made.
    /// Every mesh shares one cached unit cube. The sword's broken mesh and its hurt collider start
    /// inactive.
    /// </summary>
    public static class Content
    {
        // Prefabs live under this inactive, persistent object, as loaded assets that never run.
        public static GameObject Holder;

        private static Mesh _cube;

        // Fills StatsManager.itemDictionary with the game's items.
        public static void BuildItems()
        {
            Holder = new GameObject("StandIn Content");
            Object.DontDestroyOnLoad(Holder);
            Holder.SetActive(false);

            Gun("Item Gun Handgun", "Handgun", 6000, 8000, 6, null, false, 1, 25);
            Gun("Item Gun Tranq", "Tranq Gun", 4000, 5500, 3, typeof(ItemGunTranq), false, 1, 5);
            Gun("Item Gun Shockwave", "Shockwave Gun", 9000, 11000, 4, null, false, 1, 20);
            Gun("Item Gun Revolver", "Revolver", 10000, 13000, 6, typeof(ItemGunRevolver), true, 2, 60);

            GameObject grenade = Item("Item Grenade Stun", "Stun Grenade", SemiFunc.itemType.grenade, SemiFunc.itemVolume.small, 1000, 1500);
            grenade.AddComponent<ItemToggle>();
            grenade.AddComponent<ItemGrenade>();

            Orb("Item Orb Indestructible", "Indestructible Orb");
            Orb("Item Orb Zero Gravity", "Zero Gravity Orb");

            GameObject drone = Item("Item Drone Battery", "Recharge Drone", SemiFunc.itemType.drone, SemiFunc.itemVolume.small, 5000, 7000);
            drone.AddComponent<ItemBattery>();
            drone.AddComponent<ItemToggle>();
            drone.AddComponent<ItemDrone>().targetValuables = true;

            Sword();

            GameObject pack = Item("Item Health Pack Small", "Small Health Pack", SemiFunc.itemType.healthPack, SemiFunc.itemVolume.healthPack, 1000, 1500);
            pack.AddComponent<ItemToggle>();
            pack.AddComponent<ItemHealthPack>();
            pack.GetComponent<ItemAttributes>().item.maxAmountInShop = 3;

            Cart(Item("Item Cart Medium", "C.A.R.T.", SemiFunc.itemType.cart, SemiFunc.itemVolume.large_plus, 4000, 5000))
                .GetComponent<PhysGrabObject>().isCart = true;
            Cart(Item("Item Cart Cannon", "C.A.R.T. Cannon", SemiFunc.itemType.cart_weapon, SemiFunc.itemVolume.large_plus, 12000, 15000))
                .AddComponent<ItemBattery>();
            // One crystal for the two crystal pads, six upgrades for the four shelf pads: the shop's
            // extra stock (crystal top-up, extra upgrade slots) has something to fill.
            Item("Item Power Crystal", "Power Crystal", SemiFunc.itemType.power_crystal, SemiFunc.itemVolume.power_crystal, 1000, 1200);
            Item("Item Upgrade Player Health", "Health Upgrade", SemiFunc.itemType.item_upgrade, SemiFunc.itemVolume.upgrade, 2000, 3000)
                .GetComponent<ItemAttributes>().item.maxAmountInShop = 3;
            Item("Item Upgrade Player Energy", "Stamina Upgrade", SemiFunc.itemType.item_upgrade, SemiFunc.itemVolume.upgrade, 2000, 3000)
                .GetComponent<ItemAttributes>().item.maxAmountInShop = 3;
        }

        // A shop item prefab: body, grab colliders, a mesh, and its Item asset in the item list.
        public static GameObject Item(string asset, string display, SemiFunc.itemType type, SemiFunc.itemVolume volume, float min, float max)
        {
            var go = new GameObject(asset) { layer = LayerMask.NameToLayer("PhysGrabObject") };
            go.transform.SetParent(Holder.transform, false);
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            var colliders = new GameObject("Colliders") { layer = go.layer };
            colliders.transform.SetParent(go.transform, false);
            Box(colliders, "Semi Box Collider", new Vector3(0f, 0f, 0.05f), new Vector3(0.08f, 0.1f, 0.25f));
            Box(colliders, "Semi Box Collider (1)", new Vector3(0f, -0.08f, -0.05f), new Vector3(0.06f, 0.12f, 0.08f));
            Cube(go, "Mesh", Vector3.zero, new Vector3(0.1f, 0.12f, 0.3f), Lit(new Color(0.6f, 0.6f, 0.65f)), false);
            go.AddComponent<PhysGrabObject>();
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = asset;
            item.itemName = display;
            item.description = display + ".";
            item.itemType = type;
            item.itemVolume = volume;
            item.maxAmount = 2;
            item.value = ScriptableObject.CreateInstance<Value>();
            item.value.valueMin = min;
            item.value.valueMax = max;
            item.colorPreset = ScriptableObject.CreateInstance<ColorPresets>();
            item.colorPreset.colorMain = item.colorPreset.colorLight = item.colorPreset.colorDark = Color.white;
            item.prefab = new PrefabRef(go);
            StatsManager.instance.itemDictionary[asset] = go.AddComponent<ItemAttributes>().item = item;
            return go;
        }

        private static void Gun(string asset, string display, float min, float max, int bars, Type kind, bool oneShot, int fullBars, int damage)
        {
            GameObject go = Item(asset, display, SemiFunc.itemType.gun, SemiFunc.itemVolume.medium, min, max);
            go.AddComponent<ItemBattery>().batteryBars = bars;
            go.AddComponent<ItemToggle>();
            var muzzle = new GameObject("Gun Muzzle").transform;
            muzzle.SetParent(go.transform, false);
            muzzle.localPosition = new Vector3(0f, 0.02f, 0.2f);
            ItemGun gun = go.AddComponent<ItemGun>();
            gun.gunMuzzle = muzzle;
            gun.hasOneShot = oneShot;
            gun.batteryDrainFullBar = oneShot;
            gun.batteryDrainFullBars = fullBars;
            gun.bulletPrefab = Bullet(asset + " Bullet", damage);
            if (kind != null) go.AddComponent(kind);
        }

        // The shot's visible line and its one-off hurt collider.
        private static GameObject Bullet(string name, int damage)
        {
            var bullet = new GameObject(name);
            bullet.transform.SetParent(Holder.transform, false);
            var line = bullet.AddComponent<LineRenderer>();
            line.sharedMaterial = new Material(Shader.Find("Particles/Standard Unlit")) { name = name + " Line" };
            var hurt = new GameObject("Hurt Collider");
            hurt.transform.SetParent(bullet.transform, false);
            hurt.AddComponent<SphereCollider>().isTrigger = true;
            HurtCollider h = hurt.AddComponent<HurtCollider>();
            h.enemyDamage = damage;
            h.playerDamage = damage / 2;
            h.enemyHitForce = h.playerHitForce = h.physHitForce = 5f;
            h.horizontalVerticalHitForce = new Vector2(1f, 1f);
            return bullet;
        }

        private static void Orb(string asset, string display)
        {
            GameObject go = Item(asset, display, SemiFunc.itemType.orb, SemiFunc.itemVolume.small, 3000, 4000);
            go.AddComponent<ItemBattery>();
            go.AddComponent<ItemToggle>();
            ItemOrb orb = go.AddComponent<ItemOrb>();
            orb.targetValuables = orb.targetNonValuables = true;
        }

        // The melee layout the mod's sickle expects: healthy and broken meshes, a swing hurt collider.
        private static void Sword()
        {
            GameObject go = Item("Item Melee Sword", "Sword", SemiFunc.itemType.melee, SemiFunc.itemVolume.large, 5000, 6000);
            go.AddComponent<ItemBattery>();
            go.AddComponent<ItemMelee>();
            Material steel = Lit(new Color(0.8f, 0.8f, 0.85f));
            Cube(go, "Mesh Healthy", new Vector3(0f, 0f, 0.4f), new Vector3(0.04f, 0.02f, 0.9f), steel, false);
            Cube(go, "Mesh Broken", new Vector3(0f, 0f, 0.2f), new Vector3(0.04f, 0.02f, 0.45f), steel, false).SetActive(false);
            var swing = new GameObject("Hurt Collider");
            swing.transform.SetParent(go.transform, false);
            swing.transform.localPosition = new Vector3(0f, 0f, 0.6f);
            // A swing sweeps wider than the blade itself.
            BoxCollider sweep = swing.AddComponent<BoxCollider>();
            sweep.isTrigger = true;
            sweep.size = new Vector3(1.2f, 0.4f, 1f);
            HurtCollider h = swing.AddComponent<HurtCollider>();
            h.enemyDamage = 40;
            h.playerDamage = 20;
            swing.SetActive(false);
        }

        // A cart's tub (a floor and four walls to carry loot in) and its push handle at the back.
        private static GameObject Cart(GameObject go)
        {
            GameObject colliders = go.transform.Find("Colliders").gameObject;
            Box(colliders, "Cart Floor", new Vector3(0f, 0.05f, 0f), new Vector3(1f, 0.1f, 1.4f));
            Box(colliders, "Cart Wall Left", new Vector3(-0.45f, 0.4f, 0f), new Vector3(0.1f, 0.6f, 1.4f));
            Box(colliders, "Cart Wall Right", new Vector3(0.45f, 0.4f, 0f), new Vector3(0.1f, 0.6f, 1.4f));
            Box(colliders, "Cart Wall Front", new Vector3(0f, 0.4f, 0.65f), new Vector3(1f, 0.6f, 0.1f));
            Box(colliders, "Cart Wall Back", new Vector3(0f, 0.4f, -0.65f), new Vector3(1f, 0.6f, 0.1f));
            Transform handle = new GameObject("Handle").transform;
            handle.SetParent(go.transform, false);
            handle.localPosition = new Vector3(0f, 0.9f, -0.8f);
            return go;
        }

        public static Material Lit(Color color)
        {
            var material = new Material(Shader.Find("Standard"));
            material.color = color;
            return material;
        }

        // A unit box scaled to size, as the game's item boxes are (the mod rescales them).
        public static void Box(GameObject parent, string name, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name) { layer = parent.layer };
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = position;
            go.transform.localScale = size;
            go.AddComponent<BoxCollider>();
        }

        // A box with a unit cube mesh scaled to size; with a matching collider when solid.
        public static GameObject Cube(GameObject parent, string name, Vector3 position, Vector3 size, Material material, bool solid)
        {
            var go = new GameObject(name) { layer = parent != null ? parent.layer : 0 };
            if (parent != null) go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = position;
            go.transform.localScale = size;
            go.AddComponent<MeshFilter>().sharedMesh = CubeMesh();
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            if (solid) go.AddComponent<BoxCollider>();
            return go;
        }

        private static Mesh CubeMesh()
        {
            if (_cube != null) return _cube;
            _cube = new Mesh { name = "Cube" };
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            _cube.vertices = v;
            _cube.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return _cube;
        }
    }
}
