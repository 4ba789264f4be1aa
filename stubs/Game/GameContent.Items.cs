// Not a game class: the player/item half of the stand-in's content set (items, hand items, perks, trinkets)
// and the persistent objects the game has before a run (game manager with its gamemode, trinket picker).
using System.Collections.Generic;
using UnityEngine;

public static partial class GameContent
{
    static WKAssetDatabase db;

    static void BuildItems()
    {
        db = CL_AssetManager.GetFullCombinedAssetDatabase();

        AddItem("Item_Flashlight", "Flashlight", HandPrefab<HandItem>("Item_Hands_Flashlight"), "flashlight", "tool");
        AddItem("Item_EntityScanner", "Entity Scanner", HandPrefab<HandItem>("Item_Hands_EntityScanner"), "scanner", "tool");
        AddItem("Item_Rebar", "Rebar", HandPrefab<HandItem>("Item_Hands_Rebar"), "rebar", "weapon");
        AddItem("Item_Rebar_Explosive", "Explosive Rebar", HandPrefab<HandItem>("Item_Hands_Rebar_Explosive"), "rebar_explosive", "weapon");
        AddItem("Item_Artifact_Rebar_Return", "Returning Rebar", HandPrefab<HandItem>("Item_Hands_Artifact_Rebar_Return"), "artifact_rebar", "artifact");
        AddItem("Item_Hammer", "Hammer", HandPrefab<HandItem>("Item_Hands_Hammer"), "hammer", "tool");
        AddItem("Item_Handgun", "Handgun", HandPrefab<HandItem>("Item_Hands_Handgun"), "handgun", "weapon");
        AddItem("Item_Injector", "Injector", BuffItem("Item_Hands_Injector", 25f, Buffs("injector", 30f, "addStaminaRegen", 0.5f)), "injector", "medical");
        AddItem("Item_MedKit", "Med Kit", BuffItem("Item_Hands_MedKit", 50f, Buffs("medkit", 60f, "damageResist", 0.2f)), "medkit", "medical");
        AddItem("Item_Food_Bar", "Food Bar", Food("Item_Hands_Food_Bar", "Food_Bar"), "food");
        AddItem("Item_Food_Fruit", "Fruit", Food("Item_Hands_Food_Fruit", "Food_Fruit"), "food");
        AddItem("Item_Beans", "Beans", Food("Item_Hands_Beans", "Beans"), "food");
        AddItem("Item_Milk", "Milk", Food("Item_Hands_Milk", "Milk_Can"), "drink");
        db.spriteAssets.Add(Icon("Cookie"));

        // The hunger meter is fed by food; milk is a drink it does not take.
        PerkModule_HungerMeter hunger = new PerkModule_HungerMeter { name = "hunger_meter" };
        hunger.consumeBuffIDs.AddRange(new[] { "Food_Bar", "Food_Fruit", "Beans" });
        Perk hungerPerk = AddPerk("Perk_Hunger", "hunger", "Hunger", hunger);
        Perk climber = AddPerk("Perk_Climber", "climber", "Climber", null);
        Perk sprinter = AddPerk("Perk_Sprinter", "sprinter", "Sprinter", null);
        Perk grip = AddPerk("Perk_IronGrip", "iron_grip", "Iron Grip", null);

        AddTrinket("Binding_Hunger_Pangs", "Hunger Pangs", true, 0, hungerPerk);
        AddTrinket("Binding_Pack_Mule", "Pack Mule", true, 1, climber);
        AddTrinket("Binding_Armed", "Armed", true, 0, null, "Item_Handgun");
        AddTrinket("Binding_Field_Medic", "Field Medic", true, 1, null, "Item_MedKit");
        AddTrinket("Binding_Runner", "Runner", true, 0, sprinter);
        AddTrinket("Binding_Iron_Grip", "Iron Grip", true, 0, grip);
        AddTrinket("Trinket_Headlamp", "Headlamp", false, 0, null, "Item_Flashlight");
        AddTrinket("Trinket_Chalk", "Chalk", false, 0, grip);

        if (CL_GameManager.gMan == null)
        {
            GameObject manager = new GameObject("GameManager");
            GameObject pauseMenu = new GameObject("PauseMenu");
            pauseMenu.transform.SetParent(manager.transform, false);
            pauseMenu.SetActive(false);
            CL_GameManager gMan = manager.AddComponent<CL_GameManager>();
            gMan.pauseMenu = pauseMenu;
            gMan.gamemode = ScriptableObject.CreateInstance<M_Gamemode>();
            gMan.gamemode.name = "Campaign";
            Object.DontDestroyOnLoad(manager);

            GameObject picker = new GameObject("TrinketPicker");
            picker.SetActive(false);
            picker.AddComponent<UI_TrinketPicker>();
            Object.DontDestroyOnLoad(picker);
        }
    }

    static Sprite Icon(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // A prefab: a GameObject with the component and a sprite renderer, made an asset.
    static T Prefab<T>(string name, Sprite sprite) where T : Component
    {
        GameObject go = new GameObject(name);
        T component = go.AddComponent<T>();
        go.AddComponent<SpriteRenderer>().sprite = sprite;
        FrameDriver.MakeAsset(go);
        return component;
    }

    static T HandPrefab<T>(string name) where T : HandItem
    {
        return Prefab<T>(name, Icon(name));
    }

    static HandItem BuffItem(string name, float heal, BuffContainer buff)
    {
        HandItem_Buff hand = HandPrefab<HandItem_Buff>(name);
        hand.healAmount = heal;
        hand.buff = buff;
        return hand;
    }

    static HandItem Food(string name, string consumeID)
    {
        HandItem_Food hand = HandPrefab<HandItem_Food>(name);
        hand.consumeID = consumeID;
        hand.healAmount = 5f;
        return hand;
    }

    static BuffContainer Buffs(string id, float time, string buffId, float amount)
    {
        BuffContainer c = new BuffContainer { id = id, desc = id, buffTime = time, loseOverTime = true };
        c.buffs.Add(new BuffContainer.Buff { id = buffId, amount = amount, maxAmount = amount });
        return c;
    }

    static void AddItem(string prefabName, string itemName, HandItem hand, params string[] tags)
    {
        Sprite sprite = Icon(prefabName);
        Item_Object item = Prefab<Item_Object>(prefabName, sprite);
        item.itemData = new Item
        {
            itemName = itemName, prefabName = prefabName, itemTags = new List<string>(tags),
            normalSprite = sprite, itemAsset = item, handItemAsset = hand
        };
        db.itemPrefabs.Add(item);
    }

    static Perk AddPerk(string name, string id, string title, PerkModule module)
    {
        Perk perk = ScriptableObject.CreateInstance<Perk>();
        perk.name = name;
        perk.id = id;
        perk.title = title;
        perk.description = title + ".";
        perk.icon = Icon(name);
        if (module != null) perk.modules.Add(module);
        db.perkAssets.Add(perk);
        return perk;
    }

    static void AddTrinket(string name, string title, bool isBinding, int pouches, Perk perk, params string[] items)
    {
        Trinket trinket = ScriptableObject.CreateInstance<Trinket>();
        trinket.name = name;
        trinket.title = title;
        trinket.description = title + ".";
        trinket.icon = Icon(name);
        trinket.isBinding = isBinding;
        trinket.pouchesToGrant = pouches;
        if (perk != null) trinket.perksToGrant.Add(perk);
        foreach (string item in items) trinket.itemsToGrant.Add(CL_AssetManager.GetItemObjectPrefab(item));
        db.trinketAssets.Add(trinket);
    }
}
