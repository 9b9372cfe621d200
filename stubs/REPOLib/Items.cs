// Stand-in for REPOLib (item and enemy registration), written from the mod's calls.
using System.Collections.Generic;

namespace REPOLib.Modules
{
    public static partial class Items
    {
        public static readonly List<Item> RegisteredItems = new List<Item>();

        // Adds the item to the game's item list; null when refused (missing parts or a taken name).
        public static PrefabRef RegisterItem(ItemAttributes itemAttributes)
        {
            if (itemAttributes == null || itemAttributes.item == null) return null;
            Item item = itemAttributes.item;
            if (RegisteredItems.Exists(i => i != null && i.name == item.name)) return null;
            StatsManager stats = StatsManager.instance;
            if (stats != null && stats.itemDictionary.ContainsKey(item.name)) return null;
            item.prefab = new PrefabRef(itemAttributes.gameObject);
            if (stats != null) stats.itemDictionary[item.name] = item;
            RegisteredItems.Add(item);
            return item.prefab;
        }
    }

    public static partial class Enemies
    {
        // The stand-in EnemyDirector spawns these when the host builds a run level.
        public static readonly List<EnemySetup> RegisteredEnemies = new List<EnemySetup>();

        public static void RegisterEnemy(EnemySetup enemySetup)
        {
            if (enemySetup != null && !RegisteredEnemies.Contains(enemySetup)) RegisteredEnemies.Add(enemySetup);
        }
    }
}
