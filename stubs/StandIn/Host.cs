// Stand-in host: plays the game's part around the mod (start-up, levels, shop, players, enemies, loot).
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// Plays the game's part around the mod. LoadGame puts the managers on one persistent object,
    /// then adds the lobby, shop and menu levels and three run levels, builds the items once the
    /// StatsManager component is in place, and adds an enemy template to the difficulty-1 list
    /// after taking it out of the spawned list; the run is left at the lobby. StartLevel loads the
    /// shop, or the run level at levelsCompleted modulo the level count: with three levels and four
    /// completed, index 1 gives Station. BuildScene runs for each loaded level. It drops destroyed
    /// players and enemies from their lists, lays out the shop or an open level, adds the HUD in
    /// the shop and run levels, and spawns a local player only when none exists. SpawnPlayer and
    /// SpawnEnemy wire each object's parts and add it to the director's list, while SpawnValuable
    /// adds it to no list.
    /// </summary>
    public static class Host
    {
        public static GameObject Hud;
        private static string _localSteamId;

        // The game's start: the managers on a persistent object, the item list filled, the run at the lobby.
        public static void LoadGame()
        {
            var managers = new GameObject("Game Managers");
            Object.DontDestroyOnLoad(managers);
            RunManager run = managers.AddComponent<RunManager>();
            managers.AddComponent<StatsManager>();
            managers.AddComponent<GameDirector>();
            managers.AddComponent<ShopManager>();
            managers.AddComponent<PunManager>();
            managers.AddComponent<EnemyDirector>();
            managers.AddComponent<LevelGenerator>();
            managers.AddComponent<MenuManager>();

            run.levelLobby = Level("Level - Lobby");
            run.levelShop = Level("Level - Shop");
            run.levelMainMenu = Level("Level - Main Menu");
            run.levels.Add(Level("Level - Manor"));
            run.levels.Add(Level("Level - Station"));
            run.levels.Add(Level("Level - Museum"));
            run.levelCurrent = run.levelLobby;

            Content.BuildItems();
            // A small game enemy as a loaded asset: out of the level, under the content holder.
            EnemyParent small = SpawnEnemy(Vector3.zero, 40, "Enemy - Small");
            EnemyDirector.instance.enemiesSpawned.Remove(small);
            small.transform.SetParent(Content.Holder.transform, false);
            var setup = ScriptableObject.CreateInstance<EnemySetup>();
            setup.spawnObjects.Add(new PrefabRef(small.gameObject));
            EnemyDirector.instance.enemiesDifficulty1.Add(setup);
        }

        public static IEnumerable<BaseUnityPlugin> LoadPlugin(Assembly asm) => Chainloader.LoadPlugins(asm);

        // Switches to a run level (or the shop) directly, without the patched ChangeLevel.
        public static void StartLevel(bool shop = false)
        {
            RunManager run = RunManager.instance;
            run.LoadLevel(shop ? run.levelShop : run.levels[run.levelsCompleted % run.levels.Count]);
        }

        // The map of the level just loaded (LevelGenerator calls it), with the HUD canvas in run levels
        // and the shop; the local player spawns if missing.
        public static void BuildScene(bool shop)
        {
            GameDirector.instance.PlayerList.RemoveAll(p => p == null);
            EnemyDirector.instance.enemiesSpawned.RemoveAll(e => e == null);
            if (shop) MakeShop();
            else MakeLevel();
            if (shop || SemiFunc.RunIsLevel()) BuildHud();
            if (PlayerAvatar.instance == null) SpawnPlayer(new Vector3(0f, 0f, -4f));
        }

        // Open floor with the truck point and four level points around it.
        private static void MakeLevel()
        {
            var root = new GameObject("Level");
            Content.Cube(root, "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f), Content.Lit(Color.gray), true);
            Point(root, new Vector3(0f, 0f, -6f), true);
            Point(root, new Vector3(10f, 0f, 0f), false);
            Point(root, new Vector3(-10f, 0f, 0f), false);
            Point(root, new Vector3(0f, 0f, 10f), false);
            Point(root, new Vector3(0f, 0f, -14f), false);
        }

        // A walled room: an upgrade shelf against the north wall, a health pack shelf against the
        // east wall, a table of pads, floor pads for carts and one secret attic pad.
        private static void MakeShop()
        {
            var root = new GameObject("Shop");
            Material wall = Content.Lit(new Color(0.5f, 0.45f, 0.4f));
            Content.Cube(root, "Floor", new Vector3(0f, -0.5f, 0f), new Vector3(16f, 1f, 16f), wall, true);
            Content.Cube(root, "Wall North", new Vector3(0f, 1.5f, 8.15f), new Vector3(16.6f, 3f, 0.3f), wall, true);
            Content.Cube(root, "Wall South", new Vector3(0f, 1.5f, -8.15f), new Vector3(16.6f, 3f, 0.3f), wall, true);
            Content.Cube(root, "Wall East", new Vector3(8.15f, 1.5f, 0f), new Vector3(0.3f, 3f, 16.6f), wall, true);
            Content.Cube(root, "Wall West", new Vector3(-8.15f, 1.5f, 0f), new Vector3(0.3f, 3f, 16.6f), wall, true);

            Material wood = Content.Lit(new Color(0.55f, 0.35f, 0.2f));
            // An open rack: a back panel and a top board, so a ray at chest height passes its front.
            GameObject shelf = Furniture(root, "Upgrade Shelf", new Vector3(0f, 0f, 7.9f), 0f, new Vector3(2f, 1.6f, 0.1f), wood);
            Content.Cube(shelf, "Upgrade Shelf Board", new Vector3(0f, 1.6f, -0.25f), new Vector3(2f, 0.1f, 0.6f), wood, true);
            for (int i = 0; i < 4; i++) Pad(shelf, new Vector3(-0.75f + 0.5f * i, 1.65f, -0.25f), SemiFunc.itemVolume.upgrade);
            GameObject packs = Furniture(root, "Health Pack Shelf", new Vector3(7.7f, 0f, 0f), 90f, new Vector3(1.2f, 1.2f, 0.5f), wood);
            Pad(packs, new Vector3(-0.3f, 1.25f, 0f), SemiFunc.itemVolume.healthPack);
            Pad(packs, new Vector3(0.3f, 1.25f, 0f), SemiFunc.itemVolume.healthPack);
            GameObject table = Furniture(root, "Shop Table", Vector3.zero, 0f, new Vector3(3f, 0.8f, 1.5f), wood);
            var kinds = new[]
            {
                SemiFunc.itemVolume.small, SemiFunc.itemVolume.small, SemiFunc.itemVolume.small, SemiFunc.itemVolume.medium,
                SemiFunc.itemVolume.medium, SemiFunc.itemVolume.large, SemiFunc.itemVolume.power_crystal, SemiFunc.itemVolume.power_crystal,
            };
            for (int i = 0; i < kinds.Length; i++)
                Pad(table, new Vector3(-1.2f + 0.8f * (i % 4), 0.85f, i < 4 ? -0.4f : 0.4f), kinds[i]);
            Pad(root, new Vector3(-5f, 0.05f, -3f), SemiFunc.itemVolume.large_plus);
            Pad(root, new Vector3(-5f, 0.05f, 0f), SemiFunc.itemVolume.large_plus);
            Pad(root, new Vector3(-5f, 0.05f, 3f), SemiFunc.itemVolume.large_wide);
            Pad(root, new Vector3(5f, 0.05f, -4f), SemiFunc.itemVolume.large_high);
            Pad(root, new Vector3(-6.5f, 0.05f, 6.5f), SemiFunc.itemVolume.small).itemSecretShopType = SemiFunc.itemSecretShopType.shop_attic;

            Point(root, new Vector3(0f, 0f, -6f), true);
            Point(root, new Vector3(4f, 0f, 4f), false);
            Point(root, new Vector3(-4f, 0f, -4f), false);
            // The extraction area at the truck point, where players bring what they mean to buy.
            var area = new GameObject("Extraction Area") { layer = LayerMask.NameToLayer("Triggers") };
            area.transform.SetParent(root.transform, false);
            area.transform.localPosition = new Vector3(0f, 1f, -6f);
            BoxCollider box = area.AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, new Vector3(4f, 2f, 3f));
            ShopManager.instance.extractionArea = box;
        }

        // The local player (camera rig and controller) or a remote one, added to the player list.
        public static PlayerAvatar SpawnPlayer(Vector3 pos, bool local = true)
        {
            var go = new GameObject(local ? "Player (local)" : "Player") { layer = LayerMask.NameToLayer("Player") };
            go.transform.position = pos;
            PhotonView view = go.AddComponent<PhotonView>();
            view.IsMine = local;
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.freezeRotation = true;
            BoxCollider body = go.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.6f, 1.8f, 0.6f);
            var vision = new GameObject("Vision Target").transform;
            vision.SetParent(go.transform, false);
            vision.localPosition = new Vector3(0f, 1.5f, 0f);
            PlayerVisionTarget target = vision.gameObject.AddComponent<PlayerVisionTarget>();
            target.VisionTransform = vision;
            var tumble = new GameObject("Tumble");
            tumble.transform.SetParent(go.transform, false);
            tumble.AddComponent<Rigidbody>().isKinematic = true;
            PlayerHealth health = go.AddComponent<PlayerHealth>();
            PhysGrabber grabber = go.AddComponent<PhysGrabber>();
            PlayerAvatar avatar = go.AddComponent<PlayerAvatar>();
            avatar.isLocal = local;
            avatar.photonView = view;
            avatar.physGrabber = grabber;
            avatar.tumble = tumble.AddComponent<PlayerTumble>();
            avatar.PlayerVisionTarget = target;
            avatar.playerHealth = health;
            avatar.playerName = local ? "Player" : "Player " + view.ViewID;
            // The local player's account id holds for the whole run; a remote one's comes with its view.
            string id = "7656119800000" + view.ViewID;
            avatar.steamID = local ? (_localSteamId ??= id) : id;
            health.playerAvatar = avatar;
            grabber.playerAvatar = avatar;
            if (local)
            {
                PlayerController controller = go.AddComponent<PlayerController>();
                controller.rb = rb;
                controller.playerAvatarScript = avatar;
                PlayerController.instance = controller;
                PlayerAvatar.instance = avatar;
                var rig = new GameObject("Camera Position");
                rig.transform.SetParent(go.transform, false);
                rig.transform.localPosition = new Vector3(0f, 1.6f, 0f);
                rig.AddComponent<CameraPosition>();
                Camera.main = rig.AddComponent<Camera>();
            }
            GameDirector.instance.PlayerList.Add(avatar);
            return avatar;
        }

        // EnemyParent > "Enemy" (controller parts) + "Rigidbody" (the grabbable body that follows it).
        public static EnemyParent SpawnEnemy(Vector3 pos, int health = 100, string name = "Enemy")
        {
            var root = new GameObject(name);
            root.transform.position = pos;
            root.AddComponent<PhotonView>();

            var controller = new GameObject("Enemy");
            controller.transform.SetParent(root.transform, false);
            controller.AddComponent<PhotonView>();
            var center = new GameObject("Center").transform;
            center.SetParent(controller.transform, false);
            center.localPosition = new Vector3(0f, 0.75f, 0f);

            var body = new GameObject("Rigidbody") { layer = LayerMask.NameToLayer("Enemy") };
            body.transform.SetParent(root.transform, false);
            body.transform.localPosition = center.localPosition;
            body.AddComponent<Rigidbody>().useGravity = false;
            body.AddComponent<BoxCollider>().size = new Vector3(0.8f, 1.5f, 0.8f);
            body.AddComponent<PhysGrabObject>().isEnemy = true;
            EnemyRigidbody enemyBody = body.AddComponent<EnemyRigidbody>();
            enemyBody.followTarget = center;

            EnemyHealth enemyHealth = controller.AddComponent<EnemyHealth>();
            enemyHealth.health = enemyHealth.healthCurrent = health;
            enemyHealth.meshParent = center;
            controller.AddComponent<EnemyNavMeshAgent>();
            controller.AddComponent<EnemyStateStunned>();
            controller.AddComponent<EnemyVision>().VisionTransform = center;
            controller.AddComponent<Enemy>().CenterTransform = center;

            EnemyParent parent = root.AddComponent<EnemyParent>();
            parent.enemyName = name;
            parent.Spawned = true;
            EnemyDirector.instance.enemiesSpawned.Add(parent);
            return parent;
        }

        public static ValuableObject SpawnValuable(Vector3 pos, float value, float mass = 1f)
        {
            var go = new GameObject("Valuable") { layer = LayerMask.NameToLayer("PhysGrabObject") };
            go.transform.position = pos;
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>().mass = mass;
            go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
            go.AddComponent<RoomVolumeCheck>();
            go.AddComponent<PhysGrabObjectImpactDetector>();
            go.AddComponent<PhysGrabObject>();
            ValuableObject valuable = go.AddComponent<ValuableObject>();
            valuable.dollarValueOriginal = valuable.dollarValueCurrent = value;
            return valuable;
        }

        // The level's HUD canvas with the health and energy widgets (value text, max text child); it
        // goes with the level.
        private static void BuildHud()
        {
            Hud = new GameObject("HUD Canvas", typeof(RectTransform));
            Hud.AddComponent<HUDCanvas>();
            Widget<HealthUI>("Health", "HealthMax", -20f);
            Widget<EnergyUI>("Energy", "EnergyMax", -60f);
        }

        private static void Widget<T>(string name, string maxName, float y) where T : SemiUI
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(Hud.transform, false);
            go.transform.localPosition = new Vector3(0f, y, 0f);
            ((RectTransform)go.transform).sizeDelta = new Vector2(120f, 40f);
            go.AddComponent<TextMeshProUGUI>().text = "100";
            var max = new GameObject(maxName, typeof(RectTransform));
            max.transform.SetParent(go.transform, false);
            max.AddComponent<TextMeshProUGUI>().text = "/100";
            go.AddComponent<T>();
        }

        private static Level Level(string name)
        {
            var level = ScriptableObject.CreateInstance<Level>();
            level.name = name;
            return level;
        }

        private static GameObject Furniture(GameObject root, string name, Vector3 position, float yaw, Vector3 size, Material material)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
            Content.Cube(go, name + " Body", new Vector3(0f, size.y * 0.5f, 0f), size, material, true);
            return go;
        }

        private static ItemVolume Pad(GameObject parent, Vector3 localPosition, SemiFunc.itemVolume kind)
        {
            var go = new GameObject("Item Volume " + kind);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            ItemVolume volume = go.AddComponent<ItemVolume>();
            volume.itemVolume = kind;
            return volume;
        }

        private static void Point(GameObject root, Vector3 position, bool truck)
        {
            var go = new GameObject(truck ? "Level Point Truck" : "Level Point");
            go.transform.SetParent(root.transform, false);
            go.transform.localPosition = position;
            go.AddComponent<LevelPoint>().Truck = truck;
        }
    }
}
