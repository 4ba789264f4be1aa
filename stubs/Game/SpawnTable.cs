// Stand-in for the game's spawn table: entries of prefabs with their spawn settings.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only data: named prefab lists, each with a chance and switch settings.
/// </summary>
[Serializable]
public class SpawnTable
{
    [Serializable]
    public class SpawnSettings
    {
        public float spawnChance = 1f;
        public float chanceMultiplier = 1f;
        public bool useProgressionUnlock;
        public bool useFlags;
        public bool useXP;
        public bool useDifficulty;
        public bool useAscent;
        public bool useStats;
        public bool useHardMode;
    }

    [Serializable]
    public class SpawnTableAsset
    {
        public string name;
        public List<GameObject> prefabs = new List<GameObject>();
        public SpawnSettings spawnSettings = new SpawnSettings();
    }

    public List<SpawnTableAsset> spawnList = new List<SpawnTableAsset>();
}
