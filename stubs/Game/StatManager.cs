// Stand-in for the game's stat manager and its save data (here: the trinkets picked per gamemode).
using System.Collections.Generic;
using UnityEngine;

public class StatManager : MonoBehaviour
{
    public static SaveData saveData = new SaveData();
}

public class SaveData
{
    public Dictionary<string, List<string>> gamemodeTrinkets = new Dictionary<string, List<string>>();

    public List<string> GetGamemodeTrinkets(string gamemode)
    {
        List<string> names;
        return gamemodeTrinkets.TryGetValue(gamemode, out names) ? names : new List<string>();
    }

    public void SetGamemodeTrinkets(string gamemode, List<string> names)
    {
        gamemodeTrinkets[gamemode] = names;
    }
}
