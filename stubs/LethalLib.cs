// Stand-in for the LethalLib and LethalBestiary mods (not served by any registry): the lists they keep
// of what other mods register.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public class Enemies
    {
        public class SpawnableEnemy
        {
            public EnemyType enemy;
        }

        public static List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();
    }

    public class NetworkPrefabs
    {
        public static List<GameObject> prefabs = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab) => prefabs.Add(prefab);
    }

    public class Items
    {
        public class ScrapItem
        {
            public Item item;
            public int rarity;
            public Levels.LevelTypes spawnLevels;
        }

        public static List<ScrapItem> scrapItems = new List<ScrapItem>();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags) =>
            scrapItems.Add(new ScrapItem { item = spawnableItem, rarity = rarity, spawnLevels = levelFlags });
    }

    public class Levels
    {
        public enum LevelTypes { All = -1 }
    }

    public class Utilities
    {
        /// <summary>The stand-in engine has no audio mixer, so there is nothing to fix.</summary>
        public static void FixMixerGroups(GameObject prefab) { }
    }
}

namespace LethalBestiary.Modules
{
    public class Enemies
    {
        public class SpawnableEnemy
        {
            public EnemyType enemy;
        }

        public static List<SpawnableEnemy> spawnableEnemies = new List<SpawnableEnemy>();
    }
}
