/*
 * Gives the selected bindings their vanilla starting items by hooking game start and trinket
 * activation through Harmony. Before a fresh run starts, the guard set is cleared, the saved
 * trinket selection is read, and each selected table entry's prefab names are resolved into
 * Item_Object references. Those references are written by reflection into the runtime trinket's
 * itemsToGrant field. On every later Trinket.Activate, the list is refilled on a binding's first
 * activation in the run and emptied on repeats. Prefab lookups go through a shared
 * case-insensitive cache with several fallback sources. The audit and verify paths only count and
 * log what the inventory holds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using TrinketAndBindingFramework;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace BrisaVio
{
    // Starting items for the selected bindings are written into the runtime
    // trinkets' itemsToGrant right before M_Gamemode.StartFreshGamemode, so the
    // game's own Trinket.Activate hands them out.
    internal static class VanillaItemGrant
    {
        private const bool ManualGrantEnabled = false;

        // Trinket name -> vanilla Item_Object prefab names.
        private static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]>
        {
            { "evrovia_darkness",      new[] { "Item_Flashlight" } },
            { "evrovia_echo",          new[] { "Item_EntityScanner" } },
            { "evrovia_trinity",      new[] { "Item_Artifact_Rebar_Return" } },
            { "evrovia_face_to_face",  new[] { "Item_Rebar_Explosive", "Item_Rebar_Explosive" } },
            { "evrovia_candle_queen",  new[] { "Item_Injector" } },
        };

        /// <summary>
        /// Set on the first lookup that fails every source, so the list of database prefab names is
        /// logged at most once per process.
        /// </summary>
        private static bool _dumpedNames;
        /// <summary>
        /// Keyed by the requested name, ignoring case. Closest-match substitutes are stored here
        /// too, so later requests return the substitute without repeating the warning. Nothing in
        /// this class removes entries, so the cache also outlives Reset.
        /// </summary>
        private static readonly Dictionary<string, Item_Object> Cache =
            new Dictionary<string, Item_Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reset sets this to false, and GrantForActive returns at once while it is true.
        /// </summary>
        internal static bool Granted;
        /// <summary>
        /// Last human-readable outcome, overwritten by the factory delegate ("factory N" or
        /// "factory empty") and by Verify ("got/want present").
        /// </summary>
        internal static string Status = "not attempted";

        // Binding IDs whose trinket already granted its items during this run.
        private static readonly HashSet<string> ActivatedThisRun =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A factory that asks the game for the binding's vanilla starting items.
        /// </summary>
        internal static Func<List<Item_Object>> FactoryFor(string bindingId)
        {
            string[] names;
            // A binding without a table entry gets a null factory rather than one that returns an
            // empty list.
            if (!Table.TryGetValue(bindingId, out names)) return null;
            // Names are resolved only when the delegate runs, not when the factory is made.
            // Because Resolve caches by name, both evrovia_face_to_face entries yield the same
            // Item_Object reference twice in the list.
            return delegate()
            {
                List<Item_Object> result = new List<Item_Object>();
                for (int i = 0; i < names.Length; i++)
                {
                    Item_Object item = Resolve(names[i]);
                    // Unresolvable names are skipped, so the list can be shorter than the name
                    // array.
                    if (item != null) result.Add(item);
                }
                WKLog.Info("ItemGrant[factory]: " + bindingId + " -> " + result.Count
                    + " item(s) " + String.Join(",", names) + ".");
                Status = result.Count > 0 ? "factory " + result.Count : "factory empty";
                return result;
            };
        }

        /// <summary>
        /// Clears the per-run activate guard. Call when the player returns to
        /// the main menu, so the next fresh run starts from a clean slate.
        /// </summary>
        internal static void Reset()
        {
            // Only the run guard and the flag are reset; resolved prefabs stay in Cache.
            Granted = false;
            ActivatedThisRun.Clear();
        }

        // ---------------- observe-only audit ----------------

        internal static void AuditAndFix(ENT_Player player)
        {
            if (player == null) return;
            // Prefers the Inventory.instance singleton and falls back to ENT_Player.GetInventory.
            // The player argument itself is only null-checked.
            Inventory inventory = Inventory.instance != null ? Inventory.instance : ENT_Player.GetInventory();
            if (inventory == null) return;

            WKLog.Info("ItemAudit: bag now = " + ItemAudit.DescribeBag(inventory) + ".");

            foreach (KeyValuePair<string, string[]> pair in Table)
            {
                // Passing null as the save set means only BindingState.IsActive decides whether
                // the binding counts as selected.
                if (!IsSelected(pair.Key, null)) continue;
                Dictionary<string, int> want = new Dictionary<string, int>();
                for (int i = 0; i < pair.Value.Length; i++)
                {
                    int c;
                    // TryGetValue leaves c at 0 for a missing key, so this counts repeated names.
                    // The two Item_Rebar_Explosive entries of evrovia_face_to_face give want = 2.
                    want.TryGetValue(pair.Value[i], out c);
                    want[pair.Value[i]] = c + 1;
                }
                // Checked once per distinct prefab. The count comes from ItemAudit.Count by
                // itemData.itemName, so any items sharing that display name are counted together.
                foreach (KeyValuePair<string, int> w in want)
                {
                    Item_Object item = Resolve(w.Key);
                    // A name that cannot be resolved, or a prefab without itemData, is skipped
                    // without any log line.
                    if (item == null || item.itemData == null) continue;
                    string itemName = item.itemData.itemName;
                    int have = ItemAudit.Count(inventory, itemName);
                    // All three outcomes only log; nothing is added to or removed from the bag.
                    if (have > w.Value)
                    {
                        WKLog.Info("ItemAudit: " + pair.Key + " " + itemName
                                   + " have=" + have + " want=" + w.Value + " (extra kept, audit is observe-only).");
                        continue;
                    }
                    if (have < w.Value)
                    {
                        WKLog.Info("ItemAudit: " + pair.Key + " " + itemName
                                   + " have=" + have + " want=" + w.Value
                                   + " (vanilla grant may still be in flight).");
                        continue;
                    }
                    WKLog.Info("ItemAudit: " + pair.Key + " " + itemName + " ok (" + have + ").");
                }
            }
        }

        /// <summary>
        /// Runs the observe-only verification. No items are placed here.
        /// </summary>
        internal static int EnsurePresent(ENT_Player player)
        {
            // Always returns 0 after verifying.
            Verify(player);
            return 0;
        }

        /// <summary>
        /// Observation-only reporting of how many wanted items of the selected
        /// bindings are in the inventory.
        /// </summary>
        internal static void Verify(ENT_Player player)
        {
            if (player == null) return;
            Inventory inventory = Inventory.instance != null ? Inventory.instance : ENT_Player.GetInventory();
            if (inventory == null) return;
            int want = 0;
            int got = 0;
            foreach (KeyValuePair<string, string[]> pair in Table)
            {
                if (!IsSelected(pair.Key, null)) continue;
                // Every array entry adds one to want, including repeated names. Entries that
                // cannot be resolved count in want but never in got.
                for (int i = 0; i < pair.Value.Length; i++)
                {
                    want++;
                    Item_Object item = Resolve(pair.Value[i]);
                    // Presence is a tag check, done per entry. For evrovia_face_to_face, a single
                    // explosive rebar carrying a matching tag gives want=2 and got=2. Because
                    // HasItemWithAnyTag returns true whenever it cannot check, unverifiable
                    // entries also count as present.
                    if (item != null && item.itemData != null && HasItemWithAnyTag(inventory, item.itemData)) got++;
                }
            }
            Status = got + "/" + want + " present";
            WKLog.Info("ItemGrant: verify " + Status + " (manual grant disabled).");
        }

        /// <summary>
        /// Harmony wiring: wraps M_Gamemode.StartFreshGamemode and Trinket.Activate.
        /// </summary>
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // AccessTools resolves the "Type:Method" string at runtime. If StartFreshGamemode
                // is missing, the method returns before Trinket.Activate is patched as well.
                MethodInfo target = AccessTools.Method("M_Gamemode:StartFreshGamemode");
                if (target == null)
                {
                    WKLog.Warn("ItemGrant: M_Gamemode.StartFreshGamemode not found.");
                    return;
                }
                // The patch methods are looked up by name as private statics, so their names and
                // static-ness must stay in step with the methods below.
                MethodInfo postfix = typeof(VanillaItemGrant).GetMethod("AfterGameStart",
                    BindingFlags.NonPublic | BindingFlags.Static);
                MethodInfo prefix = typeof(VanillaItemGrant).GetMethod("BeforeGameStart",
                    BindingFlags.NonPublic | BindingFlags.Static);
                harmony.Patch(target, prefix: new HarmonyMethod(prefix), postfix: new HarmonyMethod(postfix));
                WKLog.Info("ItemGrant: patched M_Gamemode.StartFreshGamemode.");

                MethodInfo activate = AccessTools.Method("Trinket:Activate");
                // Patching Activate is optional; if the method is missing, the game-start patch
                // stays in place and nothing is logged for Activate.
                if (activate != null)
                {
                    MethodInfo after = typeof(VanillaItemGrant).GetMethod("AfterActivate",
                        BindingFlags.NonPublic | BindingFlags.Static);
                    MethodInfo before = typeof(VanillaItemGrant).GetMethod("BeforeActivate",
                        BindingFlags.NonPublic | BindingFlags.Static);
                    harmony.Patch(activate, prefix: new HarmonyMethod(before), postfix: new HarmonyMethod(after));
                    WKLog.Info("ItemGrant: patched Trinket.Activate (count guard + diagnostic).");
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged. Any patch applied before the exception remains
                // active.
                WKLog.Warn("ItemGrant patch failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills itemsToGrant of a table trinket on its first activation in a run
        /// and empties it on any later activation, so items are granted once.
        /// </summary>
        private static void BeforeActivate(object __instance)
        {
            try
            {
                // Harmony passes the patched instance through the parameter named __instance, so
                // that name must not change.
                Trinket trinket = __instance as Trinket;
                if (trinket == null) return;
                string id = LookupBindingId(trinket);
                // Only trinkets whose binding ID is a table key are touched; every other trinket
                // activates unchanged.
                if (id == null || !Table.ContainsKey(id)) return;
                FieldInfo field = typeof(Trinket).GetField("itemsToGrant",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null) return;
                // The first activation of an ID in a run adds it and continues. Any later
                // activation finds it already present and swaps in an empty list, so vanilla
                // Activate grants nothing. For example, evrovia_darkness gets the flashlight on
                // its first call and an empty list on its second.
                if (!ActivatedThisRun.Add(id))
                {
                    field.SetValue(trinket, new List<Item_Object>());
                    WKLog.Warn("ItemGrant: " + id + " activated again; suppressing duplicate grant.");
                    return;
                }
                // The list is rebuilt from the table here instead of relying on what
                // BeforeGameStart wrote, so the first activation grants the table items whatever
                // the field held before.
                List<Item_Object> items = new List<Item_Object>();
                foreach (string prefabName in Table[id])
                {
                    Item_Object item = Resolve(prefabName);
                    if (item != null) items.Add(item);
                }
                field.SetValue(trinket, items);
                WKLog.Info("ItemGrant: " + id + " activation will grant " + items.Count + " item(s).");
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: activation guard failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Binding ID for a trinket instance, recovered through
        /// TrinketRegistry.FindEntryForTrinket.
        /// </summary>
        private static string LookupBindingId(Trinket trinket)
        {
            try
            {
                // Reflection reaches FindEntryForTrinket whether it is public or not. It is
                // invoked as a static method with the trinket as its only argument.
                MethodInfo find = typeof(TrinketRegistry).GetMethod("FindEntryForTrinket",
                    BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (find == null) return null;
                object entry = find.Invoke(null, new object[] { trinket });
                if (entry == null) return null;
                // GetField without flags finds only a public field named id. A missing field or a
                // non-string value yields null.
                FieldInfo idField = entry.GetType().GetField("id");
                return idField == null ? null : idField.GetValue(entry) as string;
            }
            catch
            {
                // Any exception during the lookup is treated as "no binding", which makes
                // BeforeActivate leave the trinket alone.
                return null;
            }
        }

        private static void AfterActivate(object __instance)
        {
            try
            {
                Trinket trinket = __instance as Trinket;
                if (trinket == null) return;
                // Reads the list as it stands after vanilla Activate. After a suppressed repeat
                // the count is 0, so nothing is logged.
                int count = trinket.itemsToGrant == null ? 0 : trinket.itemsToGrant.Count;
                if (count > 0)
                {
                    WKLog.Info("ItemGrant: vanilla Activate '" + trinket.title + "' granted " + count + " item(s).");
                }
            }
            catch { }
        }

        private static void BeforeGameStart(object __instance)
        {
            try
            {
                // Cleared here as well as in Reset, so each fresh gamemode start begins with an
                // empty guard even without a trip to the main menu.
                ActivatedThisRun.Clear();
                // __instance is the gamemode being started. A null result leaves selection to
                // BindingState alone.
                HashSet<string> fromSave = ReadSelectedFromSave(__instance);
                int injected = 0;
                foreach (KeyValuePair<string, string[]> pair in Table)
                {
                    if (!IsSelected(pair.Key, fromSave)) continue;
                    Trinket trinket = TrinketRegistry.GetRuntimeTrinket(pair.Key);
                    if (trinket == null)
                    {
                        WKLog.Warn("ItemGrant: no runtime trinket for " + pair.Key + ".");
                        continue;
                    }
                    // Items are resolved before the field lookup, so when itemsToGrant cannot be
                    // found they are discarded and injected is not incremented.
                    List<Item_Object> items = new List<Item_Object>();
                    for (int i = 0; i < pair.Value.Length; i++)
                    {
                        Item_Object item = Resolve(pair.Value[i]);
                        if (item != null) items.Add(item);
                    }
                    FieldInfo field = typeof(Trinket).GetField("itemsToGrant",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        // Replaces whatever list the runtime trinket held with the resolved table
                        // items.
                        field.SetValue(trinket, items);
                        injected++;
                        WKLog.Info("ItemGrant: injected " + items.Count + " item(s) into runtime trinket "
                            + pair.Key + " before vanilla activation.");
                    }
                }
                if (injected == 0)
                {
                    WKLog.Info("ItemGrant: nothing to inject before vanilla activation.");
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant before game start failed: " + ex.Message);
            }
        }

        private static void AfterGameStart(object __instance)
        {
            try
            {
                // The save is read again after the start; here the result is only logged and
                // passed on.
                HashSet<string> fromSave = ReadSelectedFromSave(__instance);
                if (fromSave != null && fromSave.Count > 0)
                {
                    WKLog.Info("ItemGrant: save data selection = "
                        + String.Join(", ", new List<string>(fromSave).ToArray()) + ".");
                }
                ENT_Player player = ENT_Player.GetPlayer();
                GrantForActive(player, fromSave);
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant after game start failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the trinket names StatManager.saveData holds for the gamemode,
        /// or null when the save cannot be read this frame.
        /// </summary>
        internal static HashSet<string> ReadSelectedFromSave(object gamemode)
        {
            try
            {
                if (gamemode == null) return null;
                // Requires the exact GetGamemodeName(bool) signature, which is called with true.
                MethodInfo getName = gamemode.GetType().GetMethod("GetGamemodeName",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[] { typeof(bool) }, null);
                if (getName == null)
                {
                    WKLog.Warn("ItemGrant: M_Gamemode.GetGamemodeName(bool) not found.");
                    return null;
                }
                string gamemodeName = getName.Invoke(gamemode, new object[] { true }) as string;
                if (string.IsNullOrEmpty(gamemodeName))
                {
                    WKLog.Warn("ItemGrant: gamemode name is empty.");
                    return null;
                }
                // StatManager is found by type name at runtime, and saveData is read as a static
                // field whether it is public or not.
                Type statType = AccessTools.TypeByName("StatManager");
                FieldInfo saveDataField = statType == null
                    ? null
                    : statType.GetField("saveData", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                object saveData = saveDataField == null ? null : saveDataField.GetValue(null);
                if (saveData == null)
                {
                    WKLog.Warn("ItemGrant: StatManager.saveData is null.");
                    return null;
                }
                MethodInfo getTrinkets = saveData.GetType().GetMethod("GetGamemodeTrinkets",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[] { typeof(string) }, null);
                if (getTrinkets == null)
                {
                    WKLog.Warn("ItemGrant: SaveData.GetGamemodeTrinkets(string) not found.");
                    return null;
                }
                // Non-string and empty entries are dropped, and the set ignores case, so
                // duplicates differing only in case collapse. An empty stored list returns an
                // empty set, not null, which IsSelected treats the same as null.
                IEnumerable names =
                    getTrinkets.Invoke(saveData, new object[] { gamemodeName }) as IEnumerable;
                HashSet<string> found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (names != null)
                {
                    foreach (object entry in names)
                    {
                        string name = entry as string;
                        if (!string.IsNullOrEmpty(name)) found.Add(name);
                    }
                }
                WKLog.Info("ItemGrant: gamemode '" + gamemodeName + "' stores "
                    + found.Count + " trinket name(s): " + String.Join(", ", new List<string>(found).ToArray()) + ".");
                return found;
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: save data read failed: " + ex.Message);
                return null;
            }
        }

        internal static void GrantForActive(ENT_Player player)
        {
            GrantForActive(player, null);
        }

        internal static void GrantForActive(ENT_Player player, HashSet<string> fromSave)
        {
            // Observe-only: the game's own trinket activation hands out the items.
            if (Granted) return;
        }

        private static bool IsSelected(string id, HashSet<string> fromSave)
        {
            // The live binding state wins; the save is consulted only when the binding is not
            // active.
            if (BindingState.IsActive(id)) return true;
            if (fromSave == null || fromSave.Count == 0) return false;
            if (fromSave.Contains(id)) return true;

            // The save may store the binding's title instead of its ID.
            string title = null;
            // Linear search with a case-sensitive == on Id to find the binding's title.
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                if (BindingDefs.All[i].Id == id)
                {
                    title = BindingDefs.All[i].Title;
                    break;
                }
            }
            // Matching is by substring on the lowercased stored name. For example, a stored
            // "EVROVIA_ECHO" lowercases to "evrovia_echo" and contains the ID. The ID itself is
            // not lowercased, so this relies on table IDs being lowercase. Any stored name that
            // merely contains the ID or the lowercased title also counts.
            foreach (string stored in fromSave)
            {
                string lower = stored.ToLowerInvariant();
                if (lower.Contains(id) || (title != null && lower.Contains(title.ToLowerInvariant())))
                    return true;
            }
            return false;
        }

        private static bool GrantOne(Inventory inventory, string bindingId, string prefabName)
        {
            try
            {
                Item_Object prefab = Resolve(prefabName);
                if (prefab == null) return false;

                Item item = prefab.itemData;
                if (item == null)
                {
                    // itemData is normally deserialized by the time the prefab is
                    // resolved; a temporary instance covers the cold case.
                    Item_Object temporary = UnityEngine.Object.Instantiate(prefab);
                    item = temporary != null ? temporary.itemData : null;
                    if (temporary != null) UnityEngine.Object.Destroy(temporary.gameObject);
                }
                if (item == null)
                {
                    WKLog.Warn("ItemGrant: " + prefabName + " has no itemData.");
                    return false;
                }

                // Hands the inventory a clone made by GetClone(null, false), falling back to the
                // prefab's own Item when the clone is null.
                Item grant = item.GetClone(null, false);
                if (grant == null) grant = item;
                // insideUnitSphere has length at most 1, so the fixed drop position is offset by
                // at most 0.01 units.
                Vector3 dropPosition = new Vector3(-0.4f, 0.4f, 1f)
                    + UnityEngine.Random.insideUnitSphere * 0.01f;
                inventory.AddItemToInventoryScreen(dropPosition, grant, true, false, true);
                WKLog.Info("ItemGrant: " + bindingId + " -> " + prefabName + " (vanilla path).");

                // When the item is not in the inventory after the add, place it in the hand.
                if (!HasItemWithAnyTag(inventory, item))
                {
                    Item handItem = item.GetClone(null, false);
                    if (handItem == null) handItem = item;
                    inventory.AddItemToHand(handItem, 0);
                    WKLog.Info("ItemGrant: " + prefabName + " placed in hand (inventory fallback).");
                }

                return true;
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: " + prefabName + " failed: " + ex.Message);

                // Last resort: an item dropped in front of the player is visible
                // and picked up by contact.
                try
                {
                    // Spawns a prefab instance 1.2 units ahead of and 1 unit above the player's
                    // position. It returns true even though the item is not in the inventory.
                    Item_Object prefab = Resolve(prefabName);
                    ENT_Player player = ENT_Player.GetPlayer();
                    if (prefab != null && player != null)
                    {
                        Vector3 drop = player.transform.position
                            + player.transform.forward * 1.2f + Vector3.up * 1f;
                        UnityEngine.Object.Instantiate(prefab, drop, Quaternion.identity);
                        WKLog.Info("ItemGrant: dropped " + prefab.name + " in front of the player.");
                        return true;
                    }
                }
                catch { }
                return false;
            }
        }

        private static bool HasItemWithAnyTag(Inventory inventory, Item item)
        {
            // Anything that cannot be checked counts as present.
            try
            {
                // Missing tags, a missing HasItemWithTag method, or any exception all return true.
                // This includes the AmbiguousMatchException that GetMethod throws if
                // HasItemWithTag is overloaded.
                IEnumerable tags = ReadTags(item);
                if (tags == null) return true;
                MethodInfo hasTag = typeof(Inventory).GetMethod("HasItemWithTag",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (hasTag == null) return true;
                int checkedTags = 0;
                foreach (object value in tags)
                {
                    string tag = value as string;
                    if (string.IsNullOrEmpty(tag)) continue;
                    checkedTags++;
                    // HasItemWithTag is invoked with the tag and false. A match on any single tag
                    // counts as present.
                    if ((bool)hasTag.Invoke(inventory, new object[] { tag, false })) return true;
                }
                // If every tag was null or empty, for example a tag list of { "", null },
                // checkedTags stays 0 and the item counts as present.
                return checkedTags == 0;
            }
            catch { return true; }
        }

        private static IEnumerable ReadTags(Item item)
        {
            if (item == null) return null;
            // Reads itemTags from the item's runtime type, whether public or not. A value that is
            // not IEnumerable yields null.
            FieldInfo field = item.GetType().GetField("itemTags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? field.GetValue(item) as IEnumerable : null;
        }

        /// <summary>
        /// Finds a vanilla Item_Object by prefab name: the game's item database
        /// first, then AssetService, loaded assets, Addressables and finally the
        /// closest name match.
        /// </summary>
        private static Item_Object Resolve(string name)
        {
            Item_Object cached;
            // A cache hit may be a closest-match substitute. Failed lookups are not cached, so
            // each failing name rescans every source on every call.
            if (Cache.TryGetValue(name, out cached)) return cached;

            try
            {
                // 1) The game's own database.
                IList database = VanillaAssets.Items();
                // Without the game's database, resolution stops here and none of the later
                // fallbacks is tried.
                if (database == null)
                {
                    WKLog.Warn("ItemGrant: item database unavailable for " + name + ".");
                    return null;
                }
                for (int i = 0; i < database.Count; i++)
                {
                    Item_Object candidate = database[i] as Item_Object;
                    // Unity object names are compared exactly, ignoring case.
                    if (candidate != null && string.Equals(candidate.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        Cache[name] = candidate;
                        return candidate;
                    }
                }

                // 2) AssetService.
                UnityEngine.Object asset = AssetService.GetItem(name);
                Item_Object fromService = asset as Item_Object;
                if (fromService != null)
                {
                    Cache[name] = fromService;
                    WKLog.Info("ItemGrant: " + name + " resolved through CL_AssetManager.");
                    return fromService;
                }

                // 3) Any loaded Item_Object prefab.
                UnityEngine.Object[] loaded = Resources.FindObjectsOfTypeAll(typeof(Item_Object));
                for (int i = 0; i < loaded.Length; i++)
                {
                    Item_Object candidate = loaded[i] as Item_Object;
                    if (candidate != null && string.Equals(candidate.name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        Cache[name] = candidate;
                        WKLog.Info("ItemGrant: " + name + " resolved from loaded assets.");
                        return candidate;
                    }
                }

                // 4) Addressables.
                Item_Object fromAddressables = TryAddressableResolve(name);
                if (fromAddressables != null)
                {
                    Cache[name] = fromAddressables;
                    return fromAddressables;
                }

                // 5) Closest match, so a failure stays visible instead of silently blank.
                Item_Object closest = FindClosest(database, name);
                if (closest == null)
                {
                    UnityEngine.Object[] all = Resources.FindObjectsOfTypeAll(typeof(Item_Object));
                    closest = FindClosest(all, name);
                }
                if (closest != null)
                {
                    Cache[name] = closest;
                    WKLog.Warn("ItemGrant: '" + name + "' not found exactly, using closest match '" + closest.name + "'.");
                    return closest;
                }

                WKLog.Warn("ItemGrant: '" + name + "' not found (item database: "
                    + (database == null ? -1 : database.Count) + " entries).");
                // Lists at most 200 non-null database names, and only on the first complete
                // failure in the process.
                if (!_dumpedNames)
                {
                    _dumpedNames = true;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    int shown = 0;
                    for (int i = 0; i < database.Count && shown < 200; i++)
                    {
                        Item_Object candidate = database[i] as Item_Object;
                        if (candidate == null) continue;
                        if (sb.Length > 0) sb.Append(", ");
                        sb.Append(candidate.name);
                        shown++;
                    }
                    WKLog.Warn("ItemGrant: item prefab names (" + shown + "): " + sb);
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: resolve failed: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Searches Addressables for a key that contains the requested item's
        /// keyword and loads the first one that carries the Item_Object of that name.
        /// </summary>
        private static Item_Object TryAddressableResolve(string name)
        {
            int scanned = 0;
            // Keys are filtered by the keyword from Keyword, not by the full prefab name.
            string keyword = Keyword(name);

            try
            {
                foreach (IResourceLocator locator in Addressables.ResourceLocators)
                {
                    if (locator == null) continue;
                    foreach (object keyObject in locator.Keys)
                    {
                        string key = keyObject as string;
                        if (string.IsNullOrEmpty(key)) continue;
                        // Matching is a substring test on the lowercased key.
                        if (!key.ToLowerInvariant().Contains(keyword)) continue;

                        scanned++;
                        // The break leaves only the current locator's key loop. In each later
                        // locator, the first matching key raises scanned again and breaks, so at
                        // most 20 keys are loaded, while the logged count can exceed 20.
                        if (scanned > 20) break;
                        try
                        {
                            AsyncOperationHandle<GameObject> handle =
                                Addressables.LoadAssetAsync<GameObject>(key);
                            // WaitForCompletion blocks the calling thread until the load finishes.
                            GameObject loaded = handle.WaitForCompletion();
                            if (loaded == null) { Addressables.Release(handle); continue; }

                            Item_Object prefab = loaded.GetComponent<Item_Object>();
                            if (prefab == null) prefab = loaded.GetComponentInChildren<Item_Object>(true);
                            // Another item under the same keyword (plain rebar for the explosive
                            // one) is passed over and released.
                            if (prefab != null && string.Equals(prefab.name, name, StringComparison.OrdinalIgnoreCase))
                            {
                                WKLog.Info("ItemGrant: '" + name + "' resolved via Addressables key '"
                                    + key + "' (" + prefab.name + ").");
                                // The handle is not released on success, so the loaded asset stays
                                // alive while the cache holds the prefab.
                                return prefab;
                            }
                            Addressables.Release(handle);
                        }
                        catch (Exception ex)
                        {
                            // A failing key is logged and the scan moves on to the next key.
                            WKLog.Warn("ItemGrant: addressable key '" + key + "' failed: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: Addressables scan failed: " + ex.Message);
            }

            WKLog.Info("ItemGrant: Addressables had no match for '" + name
                + "' (tried " + scanned + " key(s)).");
            return null;
        }

        private static Item_Object FindClosest(IEnumerable source, string requested)
        {
            if (source == null) return null;
            // Every candidate must contain the keyword. When the request contains "explosive", the
            // first candidate that also contains "explosive" is returned at once. Otherwise, or if
            // none does, the first keyword match is returned.
            string keyword = Keyword(requested);
            bool wantsExplosive = requested.ToLowerInvariant().Contains("explosive");

            Item_Object best = null;
            foreach (object value in source)
            {
                Item_Object candidate = value as Item_Object;
                if (candidate == null) continue;
                string candidateName = candidate.name.ToLowerInvariant();
                if (!candidateName.Contains(keyword)) continue;
                if (wantsExplosive && candidateName.Contains("explosive")) return candidate;
                // For Item_Rebar_Explosive, a rebar candidate without "explosive" is kept only as
                // a fallback until an explosive one is seen.
                if (best == null) best = candidate;
            }
            return best;
        }

        private static string Keyword(string name)
        {
            // Checks run in this order and the first hit wins. For example,
            // Item_Artifact_Rebar_Return gives "rebar", Item_Injector gives "inject", and
            // Item_EntityScanner gives "scanner". A name matching none of them returns its whole
            // lowercased form, so candidates must then contain the full name.
            string n = name.ToLowerInvariant();
            if (n.Contains("flashlight")) return "flashlight";
            if (n.Contains("scanner")) return "scanner";
            if (n.Contains("spear")) return "spear";
            if (n.Contains("rebar")) return "rebar";
            if (n.Contains("inject")) return "inject";
            return n;
        }
    }
}
