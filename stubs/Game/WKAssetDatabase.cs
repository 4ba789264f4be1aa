// Stand-in for the game's combined asset database (the lists the asset manager serves).
using System.Collections.Generic;
using UnityEngine;

public class WKAssetDatabase : ScriptableObject
{
    public List<Trinket> trinketAssets = new List<Trinket>();
    public List<Perk> perkAssets = new List<Perk>();
    public List<Item_Object> itemPrefabs = new List<Item_Object>();
    public List<GameObject> levelAssets = new List<GameObject>();
    public List<GameObject> denizenPrefabs = new List<GameObject>();
    public List<GameObject> entityPrefabs = new List<GameObject>();
    public List<Sprite> spriteAssets = new List<Sprite>();
}
