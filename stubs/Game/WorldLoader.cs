// Stand-in for the game's world loader: the run's regions and the level currently in the world.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldLoader : MonoBehaviour
{
    public class LoadedLevel
    {
        public M_Level level;
        public M_Level GetLevel() { return level; }
    }

    public static WorldLoader instance;
    // The world's regions in their base order; each run starts from a copy (regions).
    public List<M_Region> worldRegions = new List<M_Region>();
    public List<M_Region> regions = new List<M_Region>();
    public M_Subregion currentSubregion;
    LoadedLevel current;

    public void Awake() { instance = this; }

    public LoadedLevel GetCurrentLevel()
    {
        return current != null && current.level != null ? current : null;
    }

    // A fresh run's world: the first subregion of the regions in order is entered and its first level spawned.
    public M_Level StartWorld()
    {
        regions = new List<M_Region>(worldRegions);
        foreach (M_Region region in regions)
            foreach (M_Subregion sub in region.GetSubregionOrder())
            {
                List<GameObject> levels = sub.GetGenerationLevels();
                if (levels.Count == 0) continue;
                sub.EnterSubregion();
                return SpawnLevel(levels[0]);
            }
        return null;
    }

    // Spawns the level asset of that name (object name or levelName) in place of the current one.
    public M_Level LoadLevel(string levelName)
    {
        foreach (GameObject asset in CL_AssetManager.GetFullCombinedAssetDatabase().levelAssets)
        {
            M_Level l = asset == null ? null : asset.GetComponent<M_Level>();
            if (l != null && (string.Equals(asset.name, levelName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(l.levelName, levelName, StringComparison.OrdinalIgnoreCase)))
                return SpawnLevel(asset);
        }
        return null;
    }

    public M_Level SpawnLevel(GameObject levelAsset)
    {
        if (GetCurrentLevel() != null) Destroy(current.level.gameObject);
        M_Level level = Instantiate(levelAsset, Vector3.zero, Quaternion.identity).GetComponent<M_Level>();
        current = new LoadedLevel { level = level };
        level.OnSpawn();
        return level;
    }
}
