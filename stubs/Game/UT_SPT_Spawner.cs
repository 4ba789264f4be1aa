// Stand-in for the game's spawn-table spawner: spawns one entry of its table when the level starts.
using System.Collections.Generic;
using UnityEngine;

public class UT_SPT_Spawner : MonoBehaviour
{
    public SpawnTable spawnTable;

    // Each spawner owns its table, as a serialized copy would.
    public void Awake()
    {
        if (spawnTable != null)
        {
            SpawnTable own = new SpawnTable();
            own.spawnList.AddRange(spawnTable.spawnList);
            spawnTable = own;
        }
    }

    public void Start() { Spawn(); }

    // Rolls the entries in random order and spawns a prefab of the first one whose chance comes up.
    public void Spawn()
    {
        if (spawnTable == null || spawnTable.spawnList.Count == 0) return;
        List<SpawnTable.SpawnTableAsset> order = new List<SpawnTable.SpawnTableAsset>(spawnTable.spawnList);
        while (order.Count > 0)
        {
            int i = Random.Range(0, order.Count);
            SpawnTable.SpawnTableAsset entry = order[i];
            order.RemoveAt(i);
            if (entry == null || entry.prefabs == null || entry.prefabs.Count == 0) continue;
            float chance = entry.spawnSettings == null ? 1f : entry.spawnSettings.spawnChance * entry.spawnSettings.chanceMultiplier;
            if (Random.value > chance) continue;
            GameObject prefab = entry.prefabs[Random.Range(0, entry.prefabs.Count)];
            if (prefab == null) continue;
            Instantiate(prefab, transform.position, transform.rotation);
            return;
        }
    }
}
