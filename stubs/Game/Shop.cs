// Stand-in for the game's assembly (shop), written from the mod's calls.
using System.Collections.Generic;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;

    public List<ItemAttributes> shoppingList = new List<ItemAttributes>();
    public int totalCurrency;
    public int itemSpawnTargetAmount = 8;
    public int itemConsumablesAmount = 4;
    public int itemUpgradesAmount = 3;
    public int itemHealthPacksAmount = 2;
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();
    public List<Item> potentialItems = new List<Item>();
    public List<Item> potentialItemConsumables = new List<Item>();
    public List<Item> potentialItemUpgrades = new List<Item>();
    public List<Item> potentialItemHealthPacks = new List<Item>();
    public Dictionary<SemiFunc.itemSecretShopType, List<ItemVolume>> secretItemVolumes = new Dictionary<SemiFunc.itemSecretShopType, List<ItemVolume>>();
    public Dictionary<SemiFunc.itemSecretShopType, List<Item>> potentialSecretItems = new Dictionary<SemiFunc.itemSecretShopType, List<Item>>();
    public Transform itemRotateHelper;
    // The shop level's extraction area (the host builds it); gone outside the shop.
    public BoxCollider extractionArea;

    void Awake()
    {
        instance = this;
        if (itemRotateHelper == null)
        {
            itemRotateHelper = new GameObject("Item Rotate Helper").transform;
            itemRotateHelper.SetParent(transform, false);
        }
    }

    // The shop items players brought into the extraction area make the shopping list.
    void Update()
    {
        shoppingList.Clear();
        if (extractionArea == null) return;
        Bounds area = extractionArea.bounds;
        foreach (Collider c in Physics.OverlapBox(area.center, area.extents))
        {
            ItemAttributes item = c.GetComponentInParent<ItemAttributes>();
            if (item != null && item.shopItem && !shoppingList.Contains(item)) shoppingList.Add(item);
        }
    }

    // Host: gathers the shop's pads, fills the pools from the item list, populates, spawns.
    public void ShopInitialize(List<PunManager.ItemSpawn> _spawns)
    {
        itemVolumes.Clear();
        secretItemVolumes.Clear();
        foreach (ItemVolume volume in Object.FindObjectsByType<ItemVolume>(FindObjectsSortMode.None))
        {
            if (volume.itemSecretShopType == SemiFunc.itemSecretShopType.none) { itemVolumes.Add(volume); continue; }
            if (!secretItemVolumes.TryGetValue(volume.itemSecretShopType, out List<ItemVolume> list))
                secretItemVolumes[volume.itemSecretShopType] = list = new List<ItemVolume>();
            list.Add(volume);
        }

        potentialItems.Clear();
        potentialItemConsumables.Clear();
        potentialItemUpgrades.Clear();
        potentialItemHealthPacks.Clear();
        var attic = new List<Item>();
        potentialSecretItems.Clear();
        potentialSecretItems[SemiFunc.itemSecretShopType.shop_attic] = attic;
        var names = new List<string>(StatsManager.instance.itemDictionary.Keys);
        names.Sort(System.StringComparer.Ordinal);
        foreach (string name in names)
        {
            Item item = StatsManager.instance.itemDictionary[name];
            if (item == null || item.prefab == null || item.prefab.Prefab == null) continue;
            List<Item> pool = item.itemType switch
            {
                SemiFunc.itemType.item_upgrade or SemiFunc.itemType.player_upgrade => potentialItemUpgrades,
                SemiFunc.itemType.healthPack => potentialItemHealthPacks,
                SemiFunc.itemType.power_crystal => potentialItemConsumables,
                // Orbs are the attic's: they sell on its secret pads only.
                SemiFunc.itemType.orb => attic,
                _ => potentialItems,
            };
            for (int i = 0; i < Mathf.Max(1, item.maxAmountInShop); i++) pool.Add(item);
        }
        foreach (List<Item> pool in new[] { potentialItems, potentialItemConsumables, potentialItemUpgrades, potentialItemHealthPacks, attic })
            Shuffle(pool);

        totalCurrency = SemiFunc.StatGetRunCurrency();
        PunManager.instance.ShopPopulateItemVolumes(_spawns);
        foreach (PunManager.ItemSpawn spawn in _spawns) PunManager.instance.ItemSpawnApply(spawn);
    }

    private static void Shuffle(List<Item> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;

    public class ItemSpawn
    {
        public PrefabRef prefab;
        public Vector3 position;
        public Quaternion rotation;
    }

    void Awake() => instance = this;

    // Secret pads first, then each pad takes the first pool below its target with a fitting item.
    public void ShopPopulateItemVolumes(List<ItemSpawn> _spawns)
    {
        ShopManager shop = ShopManager.instance;
        int secretCount = 0;
        foreach (var pair in shop.secretItemVolumes)
        {
            if (!shop.potentialSecretItems.TryGetValue(pair.Key, out List<Item> secrets)) continue;
            foreach (ItemVolume volume in pair.Value)
                if (volume != null) SpawnShopItem(volume, secrets, ref secretCount, true, _spawns);
        }
        var pools = new[] { shop.potentialItems, shop.potentialItemConsumables, shop.potentialItemUpgrades, shop.potentialItemHealthPacks };
        var targets = new[] { shop.itemSpawnTargetAmount, shop.itemConsumablesAmount, shop.itemUpgradesAmount, shop.itemHealthPacksAmount };
        var counts = new int[4];
        foreach (ItemVolume volume in shop.itemVolumes)
        {
            if (volume == null) continue;
            for (int i = 0; i < 4; i++)
                if (counts[i] < targets[i] && SpawnShopItem(volume, pools[i], ref counts[i], false, _spawns)) break;
        }
    }

    public bool SpawnShopItem(ItemVolume itemVolume, List<Item> itemList, ref int spawnCount, bool isSecret, List<ItemSpawn> _spawns)
    {
        // The last fitting item: the pools are shuffled, and an item added to the end goes out first.
        Item item = itemList.FindLast(i => i != null && i.itemVolume == itemVolume.itemVolume);
        if (item == null) return false;
        itemList.Remove(item);
        var spawn = new ItemSpawn
        {
            prefab = item.prefab,
            position = itemVolume.transform.position,
            rotation = itemVolume.transform.rotation * item.spawnRotationOffset,
        };
        _spawns.Add(spawn);
        spawnCount++;
        return true;
    }

    public void ItemSpawnApply(ItemSpawn spawn)
    {
        // This stub instantiates the prefab only on the machine that calls it, even in a Photon
        // room, so other players would not see the item; in the game, the shop items the host
        // spawns appear for every player.
        GameObject go = Object.Instantiate(spawn.prefab.Prefab, spawn.position, spawn.rotation);
        go.SetActive(true);
    }
}
