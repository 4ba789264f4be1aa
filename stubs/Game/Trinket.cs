// Stand-in for the game's trinket asset (bindings are trinkets with isBinding): what it grants when a run starts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Trinket : ScriptableObject
{
    public string title;
    public string description;
    public Sprite icon;
    public bool isBinding;
    public List<Item_Object> itemsToGrant = new List<Item_Object>();
    public List<Perk> perksToGrant = new List<Perk>();
    public int pouchesToGrant;

    // Hands the trinket's items, perks and pouches to the player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Activate(ENT_Player player)
    {
        Inventory inventory = player.GetComponent<Inventory>();
        foreach (Item_Object item in itemsToGrant)
            if (item != null && item.itemData != null) inventory.AddItemToInventoryCenter(item.itemData.GetClone(null, false));
        foreach (Perk perk in perksToGrant) player.AddPerk(perk);
        for (int i = 0; i < pouchesToGrant; i++) inventory.AddExtraPouch();
    }
}
