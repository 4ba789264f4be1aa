// Stand-in for the game's asset manager: name lookups over the combined asset database.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class CL_AssetManager : MonoBehaviour
{
    static WKAssetDatabase combined;

    // The content set fills these lists (GameContent.Build).
    public static WKAssetDatabase GetFullCombinedAssetDatabase()
    {
        if (combined == null) combined = ScriptableObject.CreateInstance<WKAssetDatabase>();
        return combined;
    }

    static bool Is(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

    public static Perk GetPerkAsset(string id)
    {
        foreach (Perk p in GetFullCombinedAssetDatabase().perkAssets)
            if (p != null && (Is(p.id, id) || Is(p.name, id))) return p;
        return null;
    }

    public static Item_Object GetItemObjectPrefab(string name)
    {
        foreach (Item_Object i in GetFullCombinedAssetDatabase().itemPrefabs)
            if (i != null && Is(i.gameObject.name, name)) return i;
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Trinket GetTrinketAsset(string name)
    {
        foreach (Trinket t in GetFullCombinedAssetDatabase().trinketAssets)
            if (t != null && Is(t.name, name)) return t;
        return null;
    }

    public static Sprite GetSpriteAsset(string name)
    {
        foreach (Sprite s in GetFullCombinedAssetDatabase().spriteAssets)
            if (s != null && Is(s.name, name)) return s;
        return null;
    }

    // Any prefab of the database by its object name.
    public static GameObject GetAssetGameObject(string name)
    {
        WKAssetDatabase db = GetFullCombinedAssetDatabase();
        foreach (List<GameObject> list in new[] { db.denizenPrefabs, db.entityPrefabs, db.levelAssets })
            foreach (GameObject go in list)
                if (go != null && Is(go.name, name)) return go;
        Item_Object item = GetItemObjectPrefab(name);
        return item == null ? null : item.gameObject;
    }
}
