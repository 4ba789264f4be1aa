/*
 * Changes how items and the player's hands look while the Delusions binding is active, by hooking
 * game methods through Harmony and passing each hit to DelusionsEffect. Apply installs every hook.
 * Item objects are randomized from Start, then retried before Update and from the pickup, drop and
 * placement hooks; the Done set shared by these hooks stops further work once an attempt succeeds.
 * Hand visuals change in two ways: the hand asset is swapped before InitializeInHand, and shown
 * hand sprites are replaced after SetSprite and after the hand animation, using one cached sprite
 * per key. A prefix on starting a fresh gamemode preloads the groups and switches the effect on
 * from save data, and DenizenCatalog groups denizen prefabs by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using TrinketAndBindingFramework;
using TrinketAndBindingFramework.Content;
using TrinketAndBindingFramework.Gameplay;
using UnityEngine;

namespace BrisaVio
{
    // Delusions: Harmony hooks that randomize item and hand appearance while the binding is active.
    internal static class DelusionsSpawnPatch
    {
        /// <summary>
        /// Returns the sprite cached for this key, or draws a random one from DelusionsEffect and
        /// caches it, so every hand showing the same key gets the same replacement. A null draw is
        /// not cached, so the next call tries again; callers remove the entry when the result
        /// matches the sprite already shown.
        /// </summary>
        private static Sprite HandSpriteFor(string key)
        {
            Sprite chosen;
            if (HandChoice.TryGetValue(key, out chosen) && chosen != null) { return chosen; }
            Sprite random = DelusionsEffect.RandomSpriteFor(key);
            if (random != null) { HandChoice[key] = random; }
            return random;
        }
        /// <summary>
        /// Installs all hooks inside one try. If Item_Object.Start is missing, nothing else is
        /// patched, and an exception from any patch made directly here skips every later one. The
        /// lifecycle, probe and hand-swap helpers catch their own failures, so one of them failing
        /// does not stop the rest.
        /// </summary>
        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo start = AccessTools.Method("Item_Object:Start");
                if (start == null) { WKLog.Warn("Delusions: Item_Object.Start not found."); return; }
                MethodInfo after = typeof(DelusionsSpawnPatch).GetMethod("AfterStart", BindingFlags.Static | BindingFlags.NonPublic);
                // Postfix, so the item has run its own Start before it is randomized.
                harmony.Patch(start, null, new HarmonyMethod(after), null, null, null);
                WKLog.Info("Delusions: patched Item_Object.Start.");

                // Retry point: right before Item_Object.Update runs.
                MethodInfo update = AccessTools.Method("Item_Object:Update");
                if (update != null)
                {
                    MethodInfo before = typeof(DelusionsSpawnPatch).GetMethod("BeforeItemUpdate", BindingFlags.Static | BindingFlags.NonPublic);
                    // Prefix that runs on every frame of each item until its id is in Done;
                    // BeforeItemUpdate limits this to eight tries.
                    harmony.Patch(update, new HarmonyMethod(before), null, null, null, null);
                    WKLog.Info("Delusions: patched Item_Object.Update.");
                }
    
                // Fallback completion point for built/preloaded items.
                MethodInfo spawn = AccessTools.Method("M_Level:OnSpawn");
                if (spawn != null)
                {
                    MethodInfo spawnAfter = typeof(DelusionsSpawnPatch).GetMethod("AfterLevelSpawn", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(spawn, null, new HarmonyMethod(spawnAfter), null, null, null);
                    WKLog.Info("Delusions: patched M_Level.OnSpawn.");
                }

                MethodInfo handInit = AccessTools.Method("HandItem:Initialize");
                if (handInit != null)
                {
                    MethodInfo handAfter = typeof(DelusionsSpawnPatch).GetMethod("AfterHandInitialize", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(handInit, null, new HarmonyMethod(handAfter), null, null, null);
                    WKLog.Info("Delusions: patched HandItem.Initialize.");
                }

                // Lifecycle hooks randomize the item; the probes log the item's backing assets.
                PatchItemLifecycle(harmony, "OnPickup");
                PatchItemLifecycle(harmony, "OnPlaceInInventory");
                PatchItemLifecycle(harmony, "OnPlaceInWorld");
                PatchItemLifecycle(harmony, "OnDrop");
                // InitializeInHand gets both this postfix probe and, below, a prefix that swaps
                // the hand asset, so the probe logs the hand asset as it stands after the swap.
                PatchItemDataProbe(harmony, "InitializeInHand");
                PatchItemDataProbe(harmony, "CreateDropObject");

                // Swap the hand-animation asset itself before InitializeInHand.
                PatchHandAssetSwap(harmony);

                MethodInfo setSprite = AccessTools.Method("Hand:SetSprite");
                if (setSprite != null)
                {
                    MethodInfo setAfter = typeof(DelusionsSpawnPatch).GetMethod("AfterSetSprite", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(setSprite, null, new HarmonyMethod(setAfter), null, null, null);
                    WKLog.Info("Delusions: patched Hand.SetSprite.");
                }

                // Preload before the gamemode starts and mark the run active when the save's selections include Delusions.
                MethodInfo startFresh = AccessTools.Method("M_Gamemode:StartFreshGamemode");
                if (startFresh != null)
                {
                    MethodInfo preload = typeof(DelusionsSpawnPatch).GetMethod("BeforeStartFresh", BindingFlags.Static | BindingFlags.NonPublic);
                    // A prefix, so the preload and activation happen before the gamemode's own
                    // start code runs.
                    harmony.Patch(startFresh, new HarmonyMethod(preload), null, null, null, null);
                    WKLog.Info("Delusions: patched M_Gamemode.StartFreshGamemode (preload).");
                }

                // After the player's hand animation runs, re-apply the chosen hand sprites.
                MethodInfo handAnim = AccessTools.Method("ENT_Player:HandAnimation");
                if (handAnim != null)
                {
                    MethodInfo handAnimAfter = typeof(DelusionsSpawnPatch).GetMethod("AfterHandAnimation", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(handAnim, null, new HarmonyMethod(handAnimAfter), null, null, null);
                    WKLog.Info("Delusions: patched ENT_Player.HandAnimation.");
                }
            }
            catch (Exception ex) { WKLog.Warn("Delusions spawn patch failed: " + ex.Message); }
        }
        /// <summary>
        /// Instance ids of Item_Object objects that need no more randomizing, either because
        /// RandomizeInstance returned true or because the Update retries ran out; shared by the
        /// Start, Update and lifecycle hooks.
        /// </summary>
        private static readonly HashSet<int> Done = new HashSet<int>();
        /// <summary>
        /// Sprite keys whose replacement has already been logged, compared ignoring case, so each
        /// key is logged once.
        /// </summary>
        private static readonly HashSet<string> LoggedHand = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cached replacement sprite per hand-sprite key, ignoring case; filled by HandSpriteFor
        /// and emptied for a key when its choice matches the sprite already shown.
        /// </summary>
        private static readonly Dictionary<string, Sprite> HandChoice = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds AfterItemLifecycle as a postfix to the named Item_Object method; a missing method
        /// is skipped without a log, unlike the probe helper, which warns.
        /// </summary>
        private static void PatchItemLifecycle(Harmony harmony, string methodName)
        {
            try
            {
                MethodInfo target = AccessTools.Method("Item_Object:" + methodName);
                if (target == null) { return; }
                MethodInfo after = typeof(DelusionsSpawnPatch).GetMethod("AfterItemLifecycle", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, null, new HarmonyMethod(after), null, null, null);
                WKLog.Info("Delusions: patched Item_Object." + methodName + ".");
            }
            catch (Exception ex) { WKLog.Warn("Delusions: Item_Object." + methodName + " patch failed: " + ex.Message); }
        }
        /// <summary>
        /// Adds AfterItemDataProbe as a postfix to the named method of Item, rather than of
        /// Item_Object.
        /// </summary>
        private static void PatchItemDataProbe(Harmony harmony, string methodName)
        {
            try
            {
                MethodInfo target = AccessTools.Method("Item:" + methodName);
                if (target == null) { WKLog.Warn("Delusions: Item." + methodName + " not found."); return; }
                MethodInfo after = typeof(DelusionsSpawnPatch).GetMethod("AfterItemDataProbe", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, null, new HarmonyMethod(after), null, null, null);
                WKLog.Info("Delusions: patched Item." + methodName + " (probe).");
            }
            catch (Exception ex) { WKLog.Warn("Delusions: Item." + methodName + " probe failed: " + ex.Message); }
        }
        // Swaps Item.handItemAsset before Item.InitializeInHand runs.
        private static void PatchHandAssetSwap(Harmony harmony)
        {
            try
            {
                MethodInfo target = AccessTools.Method("Item:InitializeInHand");
                if (target == null) { WKLog.Warn("Delusions: Item.InitializeInHand not found (hand swap)."); return; }
                MethodInfo before = typeof(DelusionsSpawnPatch).GetMethod("BeforeInitializeInHand", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, new HarmonyMethod(before), null, null, null, null);
                WKLog.Info("Delusions: patched Item.InitializeInHand (hand animation swap).");
            }
            catch (Exception ex) { WKLog.Warn("Delusions: hand swap patch failed: " + ex.Message); }
        }
        /// <summary>
        /// Replaces the item's handItemAsset field, through reflection, with a random hand asset
        /// from DelusionsEffect; as a prefix it changes the field before the original method body
        /// runs. Nothing changes when the effect is off, no asset is returned, the field is
        /// missing, or the field already holds that asset.
        /// </summary>
        private static void BeforeInitializeInHand(object __instance)
        {
            try
            {
                Item item = __instance as Item;
                if (item == null || !DelusionsEffect.ActiveForHooks) { return; }
                HandItem asset = DelusionsEffect.RandomHandAssetFor(item);
                if (asset == null) { return; }
                FieldInfo holder = typeof(Item).GetField("handItemAsset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (holder == null || ReferenceEquals(holder.GetValue(item), asset)) { return; }
                holder.SetValue(item, asset);
                // The log key prefers prefabName and falls back to itemName; LoggedHandSwap limits
                // the message to once per key, ignoring case.
                string key = DelusionsEffect.Key(string.IsNullOrEmpty(item.prefabName) ? item.itemName : item.prefabName);
                if (!string.IsNullOrEmpty(key) && LoggedHandSwap.Add(key)) { WKLog.Info("Delusions: hand animation '" + key + "' -> '" + asset.name + "'."); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions hand swap failed: " + ex.Message); }
        }
        private static readonly HashSet<string> LoggedHandSwap = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys already probed. Unlike the other log sets it uses the default comparer, so keys
        /// that differ only in case are probed separately.
        /// </summary>
        private static readonly HashSet<string> Probed = new HashSet<string>();
        /// <summary>
        /// Logs, once per key, the names of the item's itemAsset and handItemAsset fields read
        /// through reflection, with '&lt;null&gt;' for a missing field or empty value. Any
        /// exception is swallowed without a log.
        /// </summary>
        private static void AfterItemDataProbe(object __instance)
        {
            try
            {
                Item item = __instance as Item;
                if (item == null || !DelusionsEffect.ActiveForHooks) { return; }
                string key = DelusionsEffect.Key(string.IsNullOrEmpty(item.prefabName) ? item.itemName : item.prefabName);
                if (string.IsNullOrEmpty(key) || !Probed.Add(key)) { return; }
                FieldInfo f = typeof(Item).GetField("itemAsset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo fh = typeof(Item).GetField("handItemAsset", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                UnityEngine.Object asset = f == null ? null : f.GetValue(item) as UnityEngine.Object;
                UnityEngine.Object hand = fh == null ? null : fh.GetValue(item) as UnityEngine.Object;
                WKLog.Info("Delusions: probe " + key + " asset=" + (asset == null ? "<null>" : asset.name) + " hand=" + (hand == null ? "<null>" : hand.name) + ".");
            }
            catch { }
        }
        /// <summary>
        /// Shares Done with the Start and Update hooks, so an item already randomized is skipped,
        /// and a pickup, drop or placement retries an item whose earlier attempts failed.
        /// </summary>
        private static void AfterItemLifecycle(object __instance)
        {
            try
            {
                Item_Object obj = __instance as Item_Object;
                if (obj == null || !DelusionsEffect.ActiveForHooks) { return; }
                if (Done.Contains(obj.GetInstanceID())) { return; }
                if (DelusionsEffect.RandomizeInstance(obj)) { Done.Add(obj.GetInstanceID()); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions lifecycle failed: " + ex.Message); }
        }
        /// <summary>
        /// Number of Update-prefix tries per instance id; once an id is in Done it is no longer
        /// counted.
        /// </summary>
        private static readonly Dictionary<int, int> Attempts = new Dictionary<int, int>();

        /// <summary>
        /// Retries randomizing on each frame until it succeeds or eight tries have been made.
        /// Example: if RandomizeInstance returns false on the first seven frames, the eighth call
        /// raises the count to 8, the id joins Done whatever the result, and later frames return
        /// early.
        /// </summary>
        private static void BeforeItemUpdate(object __instance)
        {
            try
            {
                Item_Object obj = __instance as Item_Object;
                if (obj == null || !DelusionsEffect.ActiveForHooks) { return; }
                int id = obj.GetInstanceID();
                if (Done.Contains(id)) { return; }
                // The first visit of an id logs the object and the prefab name of its data, or '?'
                // when itemData is null.
                if (!Attempts.ContainsKey(id)) { Attempts[id] = 0; WKLog.Info("Delusions: update hook " + obj.name + " (data=" + (obj.itemData == null ? "?" : obj.itemData.prefabName) + ")."); }
                Attempts[id] = Attempts[id] + 1;
                if (DelusionsEffect.RandomizeInstance(obj)) { Done.Add(id); return; }
                if (Attempts[id] >= 8) { Done.Add(id); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions update hook failed: " + ex.Message); }
        }
        /// <summary>
        /// Runs on every level spawn, whether or not Delusions is active. It asks DelusionsEffect
        /// for a pass, then reads the instance's levelName field through reflection and passes it
        /// to LambdaCatalog.ObserveLevel, which gets null when the field is missing or not a
        /// string. Errors are ignored without a log.
        /// </summary>
        private static void AfterLevelSpawn(object __instance)
        {
            try
            {
                DelusionsEffect.RequestPass();
                string levelName = null;
                if (__instance != null)
                {
                    FieldInfo field = __instance.GetType().GetField("levelName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    levelName = field == null ? null : field.GetValue(__instance) as string;
                }
                LambdaCatalog.ObserveLevel(levelName);
            }
            catch { }
        }

        // Preloads all groups and marks the run active when the save's selected bindings include Delusions.
        private static void BeforeStartFresh(object __instance)
        {
            try
            {
                // Preloading runs on every fresh start, before the save is checked.
                DelusionsEffect.PreloadAllGroups();
                HashSet<string> selected = VanillaItemGrant.ReadSelectedFromSave(__instance);
                bool delusions = false;
                if (selected != null)
                {
                    // The match is a substring test ignoring case, so any selected id containing
                    // 'delusions', such as 'my_Delusions_binding', turns the effect on; null or
                    // empty ids are skipped.
                    foreach (string id in selected) { if (!string.IsNullOrEmpty(id) && id.ToLowerInvariant().Contains("delusions")) { delusions = true; break; } }
                }
                // ForceActive comes before SwapItemData, so the swap runs with the effect already
                // marked active.
                if (delusions) { DelusionsEffect.ForceActive(); DelusionsEffect.SwapItemData(); WKLog.Info("Delusions: run marked active from save data."); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions preload failed: " + ex.Message); }
        }

        // Randomizes the item a HandItem was initialized with.
        private static void AfterHandInitialize(object __instance)
        {
            try
            {
                if (__instance == null || !DelusionsEffect.ActiveForHooks) { return; }
                // The field is looked up on the runtime type of the instance, so a missing 'item'
                // field or a value that is not an Item leaves nothing to randomize.
                FieldInfo field = __instance.GetType().GetField("item", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Item item = field == null ? null : field.GetValue(__instance) as Item;
                if (item != null) { DelusionsEffect.RandomizeItem(item); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions hand randomize failed: " + ex.Message); }
        }

        // Re-apply a consistent per-key choice whenever a hand's sprite is written.
        private static void AfterSetSprite(object __instance)
        {
            try
            {
                if (__instance == null || !DelusionsEffect.ActiveForHooks) { return; }
                // Reads the hand's handSprite renderer through reflection; with no renderer or no
                // sprite shown, there is no key to use.
                FieldInfo field = __instance.GetType().GetField("handSprite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                SpriteRenderer renderer = field == null ? null : field.GetValue(__instance) as SpriteRenderer;
                if (renderer == null || renderer.sprite == null) { return; }
                // The key comes from the name of the sprite now shown, through
                // DelusionsEffect.Key.
                string key = DelusionsEffect.Key(renderer.sprite.name);
                if (string.IsNullOrEmpty(key)) { return; }
                Sprite chosen = null;

                // Retry a few times so the choice differs from the sprite currently shown.
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    Sprite candidate = HandSpriteFor(key);
                    if (candidate != null && candidate != renderer.sprite) { chosen = candidate; break; }
                    // Dropping the cached entry makes the next HandSpriteFor call draw a new
                    // sprite, and after four misses the sprite is left as it was. Example: if the
                    // cache holds the sprite already on screen, the first try fails, the entry is
                    // removed, and the second try draws a new one.
                    HandChoice.Remove(key);
                }
                if (chosen == null) { return; }
                renderer.sprite = chosen;
                if (!LoggedHand.Contains(key)) { LoggedHand.Add(key); WKLog.Info("Delusions: hand sprite '" + key + "' replaced (" + chosen.name + ")."); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions hand sprite failed: " + ex.Message); }
        }
        /// <summary>
        /// Walks the player's hands array through reflection and, for each hand with a shown
        /// sprite, applies the same per-key choice as AfterSetSprite, with three tries instead of
        /// four. Null hands, missing fields and empty keys are skipped one hand at a time.
        /// </summary>
        private static void AfterHandAnimation(object __instance)
        {
            try
            {
                if (__instance == null || !DelusionsEffect.ActiveForHooks) { return; }
                FieldInfo handsField = __instance.GetType().GetField("hands", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Array hands = handsField == null ? null : handsField.GetValue(__instance) as Array;
                if (hands == null) { return; }
                for (int i = 0; i < hands.Length; i++)
                {
                    object hand = hands.GetValue(i);
                    if (hand == null) { continue; }
                    FieldInfo spriteField = hand.GetType().GetField("handSprite", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    SpriteRenderer renderer = spriteField == null ? null : spriteField.GetValue(hand) as SpriteRenderer;
                    if (renderer == null || renderer.sprite == null) { continue; }
                    string key = DelusionsEffect.Key(renderer.sprite.name);
                    if (string.IsNullOrEmpty(key)) { continue; }
                    for (int attempt = 0; attempt < 3; attempt++)
                    {
                        Sprite chosen = HandSpriteFor(key);
                        if (chosen != null && chosen != renderer.sprite) { renderer.sprite = chosen; if (!LoggedHand.Contains(key)) { LoggedHand.Add(key); WKLog.Info("Delusions: hand sprite '" + key + "' -> '" + chosen.name + "'."); } break; }
                        HandChoice.Remove(key);
                    }
                }
            }
            catch (Exception ex) { WKLog.Warn("Delusions hand animation failed: " + ex.Message); }
        }
        /// <summary>
        /// An id joins Done only when randomizing succeeds, so a failed first try is left to the
        /// Update retries and the lifecycle hooks.
        /// </summary>
        private static void AfterStart(object __instance)
        {
            try
            {
                Item_Object obj = __instance as Item_Object;
                if (obj == null || !DelusionsEffect.ActiveForHooks) { return; }
                int id = obj.GetInstanceID();
                if (Done.Contains(id)) { return; }
                // Logs each instance that reaches this hook while not in Done; data shows the
                // prefab name of its item data, or '?' if itemData is null.
                WKLog.Info("Delusions: spawn hook " + obj.name + " (data=" + (obj.itemData == null ? "?" : obj.itemData.prefabName) + ").");
                if (DelusionsEffect.RandomizeInstance(obj)) { Done.Add(id); }
            }
            catch (Exception ex) { WKLog.Warn("Delusions spawn randomize failed: " + ex.Message); }
        }
    }

    // Sorts the vanilla denizen prefabs into name-based categories, built once on first use.
    internal static class DenizenCatalog
    {
        /// <summary>
        /// Each constant is a category key; Spooky and Face are also the substrings searched for in
        /// prefab names.
        /// </summary>
        internal const string Infected = "infected";
        internal const string Spooky = "spooky";
        internal const string Small = "small";
        internal const string Face = "face";
        internal const string Remains = "remains";

        /// <summary>
        /// Maps each category key to its prefabs, with each prefab at most once per list; a prefab
        /// may appear in several categories.
        /// </summary>
        private static readonly Dictionary<string, List<GameObject>> Sets = new Dictionary<string, List<GameObject>>();
        /// <summary>
        /// Set before Build does any work, so a failed or empty build is not repeated until Reset.
        /// </summary>
        private static bool _built;

        /// <summary>
        /// Clears the catalog so the next Get rebuilds it from the denizen database.
        /// </summary>
        internal static void Reset()
        {
            Sets.Clear();
            _built = false;
        }
        /// <summary>
        /// Builds the catalog on first use. A missing category yields a new empty list that is not
        /// stored, while a known category returns the stored list itself, so changes made by the
        /// caller change the catalog.
        /// </summary>
        internal static List<GameObject> Get(string category)
        {
            if (!_built) { Build(); }
            List<GameObject> list;
            if (!Sets.TryGetValue(category, out list)) { return new List<GameObject>(); }
            return list;
        }
        private static void Build()
        {
            _built = true;
            Sets.Clear();
            try
            {
                // Entries may be GameObjects or components; a component is replaced by its
                // gameObject, and anything else is skipped.
                IList denizens = VanillaAssets.Denizens();
                if (denizens == null) { WKLog.Warn("DenizenCatalog: denizen database unavailable."); return; }
                for (int i = 0; i < denizens.Count; i++)
                {
                    GameObject prefab = denizens[i] as GameObject;
                    if (prefab == null)
                    {
                        Component component = denizens[i] as Component;
                        prefab = component == null ? null : component.gameObject;
                    }
                    if (prefab == null) { continue; }
                    // Names are lowercased and each substring test is independent, so a name like
                    // 'mask_face' goes into both Spooky and Face, and short words such as 'rat' or
                    // 'tick' also match inside longer names.
                    string name = prefab.name.ToLowerInvariant();
                    if (name.Contains("phage") || name.Contains("barnacle") || name.Contains("fungus") || name.Contains("spore")) { Add(Infected, prefab); }
                    if (name.Contains("mask") || name.Contains(Spooky)) { Add(Spooky, prefab); }
                    if (name.Contains("critter") || name.Contains("crawler") || name.Contains("roach") || name.Contains("hopper") || name.Contains("rat") || name.Contains("bug") || name.Contains("grub") || name.Contains("slug") || name.Contains("gasbag") || name.Contains("vent") || name.Contains("tick") || name.Contains("swarm") || name.Contains("moth") || name.Contains("larva") || name.Contains("worm")) { Add(Small, prefab); }
                    if (name.Contains(Face)) { Add(Face, prefab); }
                    if (name.Contains("remain") || name.Contains("corpse") || name.Contains("skeleton") || name.Contains("dead")) { Add(Remains, prefab); }
                }
                WKLog.Info("DenizenCatalog: infected=" + Count(Infected) + " spooky=" + Count(Spooky) + " small=" + Count(Small) + " face=" + Count(Face) + " remains=" + Count(Remains) + ".");
                LogSamples(denizens);
            }
            catch (Exception ex) { WKLog.Warn("DenizenCatalog failed: " + ex.Message); }
        }
        // When a category came out empty, log the first few database names to help adjust the name filters.
        private static void LogSamples(IList denizens)
        {
            try
            {
                StringBuilder sample = new StringBuilder();
                int shown = 0;
                // Takes at most twelve names from the start of the database.
                for (int i = 0; denizens != null && i < denizens.Count && shown < 12; i++)
                {
                    GameObject prefab = VanillaAssets.AsGameObject(denizens[i]);
                    if (prefab == null) { continue; }
                    if (sample.Length > 0) { sample.Append(", "); }
                    sample.Append(prefab.name);
                    shown++;
                }
                bool anyEmpty = Count(Infected) == 0 || Count(Spooky) == 0 || Count(Small) == 0 || Count(Face) == 0 || Count(Remains) == 0;
                if (anyEmpty) { WKLog.Warn("DenizenCatalog: database sample [" + sample + "]."); }
            }
            catch { }
        }
        private static void Add(string category, GameObject prefab)
        {
            List<GameObject> list;
            if (!Sets.TryGetValue(category, out list))
            {
                list = new List<GameObject>();
                Sets[category] = list;
            }
            // Duplicate entries in the database are added once per category.
            if (!list.Contains(prefab)) { list.Add(prefab); }
        }
        private static int Count(string category)
        {
            List<GameObject> list;
            if (!Sets.TryGetValue(category, out list)) { return 0; }
            return list.Count;
        }
    }
}
