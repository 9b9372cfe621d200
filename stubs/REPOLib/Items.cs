// Stand-in for REPOLib (item and enemy registration), written from the mod's calls.
using System.Collections.Generic;

namespace REPOLib.Modules
{
    public static class Items
    {
        public static readonly List<Item> RegisteredItems = new List<Item>();

        // Adds the item to the game's item list; null when refused (missing parts or a taken name).
        public static PrefabRef RegisterItem(ItemAttributes itemAttributes)
        {
            Item item = itemAttributes.item;
            if (item == null || StatsManager.instance.itemDictionary.ContainsKey(item.name)) return null;
            item.prefab = new PrefabRef(itemAttributes.gameObject);
            StatsManager.instance.itemDictionary[item.name] = item;
            RegisteredItems.Add(item);
            return item.prefab;
        }
    }

    public static class Enemies
    {
        // The stand-in EnemyDirector spawns these when the host builds a run level.
        public static readonly List<EnemySetup> RegisteredEnemies = new List<EnemySetup>();

        public static void RegisterEnemy(EnemySetup enemySetup) => RegisteredEnemies.Add(enemySetup);
    }
}
