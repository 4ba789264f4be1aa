// Stand-in for the game's player inventory: the bag on the inventory screen, the items in the hands, pouches.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake registers the static instance, takes the hand array from the ENT_Player on the same object
/// and adds two pouches. Putting an item in a hand first returns the held item to the bag. Extra
/// pouches sit in both pouch lists and are removed newest first.
/// </summary>
public class Inventory : MonoBehaviour
{
    public class ItemPouch
    {
        public List<Item> pouchItems = new List<Item>();
    }

    public static Inventory instance;
    public List<Item> bagItems = new List<Item>();
    public Hand[] itemHands;
    public List<ItemPouch> pouches = new List<ItemPouch>();
    public List<ItemPouch> extraPouches = new List<ItemPouch>();

    void Awake()
    {
        instance = this;
        itemHands = GetComponent<ENT_Player>().hands;
        pouches.Add(new ItemPouch());
        pouches.Add(new ItemPouch());
    }

    public void AddItemToInventoryCenter(Item item)
    {
        AddItemToInventoryScreen(Vector3.zero, item, true, false, false);
    }

    public void AddItemToInventoryScreen(Vector3 screenPosition, Item item, bool playSound, bool fromHand, bool randomRotation)
    {
        if (item == null) return;
        item.bagPosition = screenPosition;
        bagItems.Add(item);
    }

    // The item goes into the hand (what the hand held goes to the bag) and the hand builds its hand-held object.
    public void AddItemToHand(Item item, int hand)
    {
        Hand h = itemHands[hand];
        if (h.currentItem != null) MoveItemFromHandToInventoryScreen(Vector3.zero, hand);
        bagItems.Remove(item);
        h.currentItem = item;
        item.InitializeInHand(h);
    }

    public void MoveItemFromHandToInventoryScreen(Vector3 screenPosition, int hand)
    {
        Item item = itemHands[hand].currentItem;
        if (item == null) return;
        ClearItemFromHand(item);
        AddItemToInventoryScreen(screenPosition, item, true, true, false);
    }

    public void ClearItemFromHand(Item item)
    {
        foreach (Hand h in itemHands)
        {
            if (h.currentItem != item) continue;
            if (h.handItem != null) Destroy(h.handItem.gameObject);
            h.handItem = null;
            h.currentItem = null;
            h.SetSprite(null);
        }
    }

    public void ClearItemFromInventory(Item item)
    {
        bagItems.Remove(item);
    }

    public bool HasItemWithTag(string tag, bool includeHands)
    {
        foreach (Item item in bagItems)
            if (item.itemTags.Contains(tag)) return true;
        if (includeHands)
            foreach (Hand h in itemHands)
                if (h.currentItem != null && h.currentItem.itemTags.Contains(tag)) return true;
        return false;
    }

    public void AddExtraPouch()
    {
        ItemPouch pouch = new ItemPouch();
        pouches.Add(pouch);
        extraPouches.Add(pouch);
    }

    // Extra pouches that are no longer worn are forgotten.
    public void UpdatePouches()
    {
        extraPouches.RemoveAll(p => !pouches.Contains(p));
    }

    public void RemoveExtraPouch()
    {
        if (extraPouches.Count == 0) return;
        ItemPouch pouch = extraPouches[extraPouches.Count - 1];
        extraPouches.Remove(pouch);
        pouches.Remove(pouch);
    }
}
