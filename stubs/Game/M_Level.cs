// Stand-in for the game's level: a spawned piece of the world with its placed objects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class M_Level : MonoBehaviour
{
    public string levelName;
    public bool safeArea;
    // Prefabs the level places when it spawns, each at its own offset from the level.
    public List<GameObject> placedObjects = new List<GameObject>();

    // Called by the world loader once the level is in the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawn()
    {
        foreach (GameObject prefab in placedObjects)
            if (prefab != null)
                Instantiate(prefab, transform.position + prefab.transform.position, prefab.transform.rotation, transform);
    }
}
