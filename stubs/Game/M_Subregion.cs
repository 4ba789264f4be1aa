// Stand-in for the game's subregion: fixed levels plus one pick from each level group.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class M_Subregion : ScriptableObject
{
    [Serializable]
    public class LevelGroup
    {
        public List<GameObject> levels = new List<GameObject>();
    }

    public string subregionName;
    public List<GameObject> levelReferences = new List<GameObject>();
    public List<LevelGroup> levelGroups = new List<LevelGroup>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> GetGenerationLevels()
    {
        List<GameObject> levels = new List<GameObject>(levelReferences);
        foreach (LevelGroup g in levelGroups)
            if (g != null && g.levels.Count > 0) levels.Add(g.levels[UnityEngine.Random.Range(0, g.levels.Count)]);
        return levels;
    }

    // Spawns this subregion's first level at once, out of the normal order.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public M_Level ForceSpawn()
    {
        List<GameObject> levels = GetGenerationLevels();
        return levels.Count == 0 || WorldLoader.instance == null ? null : WorldLoader.instance.SpawnLevel(levels[0]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterSubregion()
    {
        if (WorldLoader.instance != null) WorldLoader.instance.currentSubregion = this;
    }
}
