// Stand-in for the game's denizen wave zone and its spawn entries.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DenizenSpawnInfo
{
    public Denizen denizenPrefab;
    public float spawnChance = 1f;
    public string spawnPointTag;
}

public class ENV_DenizenWaveZone : MonoBehaviour
{
    public List<DenizenSpawnInfo> denizenSpawnInfos = new List<DenizenSpawnInfo>();
}
