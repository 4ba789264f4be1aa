// Stand-in for the game's trinket picker screen: offers the trinkets, keeps the selection, saves it on close.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UI_TrinketPicker : MonoBehaviour
{
    public List<Trinket> trinkets = new List<Trinket>();
    public List<Trinket> selectedTrinkets = new List<Trinket>();

    void OnEnable()
    {
        BuildTrinketList();
    }

    // What the picker offers: the trinkets of the asset database.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BuildTrinketList()
    {
        trinkets = new List<Trinket>(CL_AssetManager.GetFullCombinedAssetDatabase().trinketAssets);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SelectTrinket(Trinket trinket)
    {
        if (trinket != null && trinkets.Contains(trinket) && !selectedTrinkets.Contains(trinket)) selectedTrinkets.Add(trinket);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeselectTrinket(Trinket trinket)
    {
        selectedTrinkets.Remove(trinket);
    }

    // Closing the picker writes the selection (trinket names) to the save of the current gamemode.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDisable()
    {
        List<string> names = new List<string>();
        foreach (Trinket t in selectedTrinkets) names.Add(t.name);
        StatManager.saveData.SetGamemodeTrinkets(CL_GameManager.gMan.gamemode.GetGamemodeName(true), names);
    }
}
