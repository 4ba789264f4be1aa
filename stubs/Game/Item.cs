// Stand-in for the game's item data: what an item is, how it looks, and the prefabs for world, hand and drop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class Item
{
    public string itemName;
    public string prefabName;
    public List<string> itemTags = new List<string>();
    public Sprite normalSprite;
    public Item_Object itemAsset;
    public HandItem handItemAsset;
    public Item_Object dropObject;
    public Vector3 bagPosition;

    public Item GetClone(Item_Object dropOverride, bool sharedTags)
    {
        Item clone = (Item)MemberwiseClone();
        if (dropOverride != null) clone.dropObject = dropOverride;
        if (!sharedTags) clone.itemTags = new List<string>(itemTags);
        return clone;
    }

    // Builds the hand-held object of this item in the hand and shows the item's sprite there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitializeInHand(Hand hand)
    {
        if (handItemAsset != null)
        {
            hand.handItem = UnityEngine.Object.Instantiate(handItemAsset, hand.transform);
            hand.handItem.Initialize(this, hand);
        }
        hand.SetSprite(normalSprite);
    }

    // A world object carrying this item, inactive until placed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Item_Object CreateDropObject()
    {
        Item_Object prefab = dropObject != null ? dropObject : itemAsset;
        if (prefab == null) return null;
        Item_Object drop = UnityEngine.Object.Instantiate(prefab);
        drop.gameObject.SetActive(false);
        drop.itemData = this;
        return drop;
    }

    public Item_Object GetDropObject(bool activate)
    {
        Item_Object drop = CreateDropObject();
        if (drop != null && activate) drop.OnDrop();
        return drop;
    }
}
