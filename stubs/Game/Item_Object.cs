// Stand-in for the game's item in the world: a GameObject carrying its item data.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Item_Object : MonoBehaviour
{
    public Item itemData;

    // Like the engine's deep copy of serialized data: a spawned item gets its own copy of the prefab's data.
    void Awake()
    {
        if (itemData != null) itemData = itemData.GetClone(null, false);
    }

    // A spawned item shows its sprite.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        if (itemData == null) return;
        SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
        if (sr != null && itemData.normalSprite != null) sr.sprite = itemData.normalSprite;
    }

    // The player picks the item up: its data goes to the inventory screen and the world object goes away.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPickup()
    {
        Inventory inventory = ENT_Player.GetInventory();
        if (inventory == null) return;
        inventory.AddItemToInventoryCenter(itemData);
        OnPlaceInInventory();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnPlaceInInventory()
    {
        Destroy(gameObject);
    }

    // Dropped by the player into the world.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDrop()
    {
        OnPlaceInWorld();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnPlaceInWorld()
    {
        gameObject.SetActive(true);
    }

    // Items that fall out of the world are removed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        if (transform.position.y < -1000f) Destroy(gameObject);
    }
}
