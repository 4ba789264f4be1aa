/*
 * Finds item prefabs in the list VanillaAssets.Items returns, by one keyword, by a set of
 * keywords, or by exact and then partial name, with AssetService.GetItem as a further lookup. Each
 * copy is added by invoking Inventory.AddItemToInventoryCenter with the prefab's itemData. Resolve
 * looks that method up once and caches it, and every grant path calls Resolve first, returning
 * false when the method cannot be found. The inventory comes from ENT_Player.GetInventory; the
 * player argument is only checked for null. Each path returns true once the add calls complete and
 * false on any miss or caught exception.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Adds items from the game's item database to the player's existing
    /// inventory through Inventory.AddItemToInventoryCenter.
    /// </summary>
    internal static class ItemGrantService
    {
        /// <summary>
        /// Cached after the first successful Resolve. A failed lookup stays null, so Resolve tries
        /// again on the next call.
        /// </summary>
        private static MethodInfo _addToInventory;
        /// <summary>
        /// Taken from the runtime type of the first prefab granted and reused for all later
        /// prefabs. A prefab of an unrelated type makes GetValue throw, which the catch turns into
        /// false.
        /// </summary>
        private static FieldInfo _itemDataField;

        private static bool Resolve()
        {
            if (_addToInventory != null)
            {
                return true;
            }
            // Types are found by simple name through AccessTools, searching the loaded assemblies.
            Type inventoryType = AccessTools.TypeByName("Inventory");
            Type itemType = AccessTools.TypeByName("Item");
            if (inventoryType == null || itemType == null)
            {
                WKLog.Warn("ItemGrant: Inventory/Item types missing.");
                return false;
            }
            // The grant methods live directly on Inventory.
            _addToInventory = inventoryType.GetMethod("AddItemToInventoryCenter",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { itemType }, null);
            WKLog.Info("ItemGrant: add=" + (_addToInventory != null));
            return _addToInventory != null;
        }

        /// <summary>
        /// Grants the first item in the database whose lower-cased name contains
        /// the keyword. Matching is by substring rather than exact name, so
        /// differing spellings of the same item still resolve.
        /// </summary>
        internal static bool GrantByKeyword(ENT_Player player, string keyword, int count)
        {
            if (player == null || !Resolve())
            {
                return false;
            }
            IList candidates = VanillaAssets.Items();
            if (candidates == null)
            {
                WKLog.Warn("ItemGrant: no item database.");
                return false;
            }
            object prefab = null;
            string name = null;
            // Database order decides which item wins: the first object whose lower-cased name
            // contains the keyword is granted.
            for (int i = 0; i < candidates.Count; i++)
            {
                object item = candidates[i];
                // Entries that are not Unity objects are skipped because the match needs their
                // name.
                UnityEngine.Object candidateObject = item as UnityEngine.Object;
                if (candidateObject == null)
                {
                    continue;
                }
                string lower = candidateObject.name.ToLowerInvariant();
                // Only the candidate name is lower-cased, so the keyword must already be lower
                // case to match at all.
                if (lower.Contains(keyword))
                {
                    prefab = item;
                    name = candidateObject.name;
                    break;
                }
            }
            if (prefab == null)
            {
                WKLog.Warn("ItemGrant: no item name contains '" + keyword + "'.");
                return false;
            }
            try
            {
                if (_itemDataField == null)
                {
                    _itemDataField = prefab.GetType().GetField("itemData",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }
                object data = _itemDataField == null ? null : _itemDataField.GetValue(prefab);
                if (data == null)
                {
                    return false;
                }
                // The inventory is read from ENT_Player.GetInventory, not from the player passed
                // in.
                Inventory inventory = ENT_Player.GetInventory();
                if (inventory == null)
                {
                    return false;
                }
                // A count of zero or less adds nothing but still reports success.
                for (int i = 0; i < count; i++)
                {
                    _addToInventory.Invoke(inventory, new object[] { data });
                }
                WKLog.Info("ItemGrant: granted " + count + "x " + name + ".");
                return true;
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: keyword grant failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Grants the first item whose name contains every keyword, used to pick
        /// a specific variant such as an ammo type. Like GrantByKeyword it only
        /// looks at the item database.
        /// </summary>
        internal static bool GrantByAllKeywords(ENT_Player player, string[] keywords, int count)
        {
            // A null or empty keyword list fails at once instead of matching every item.
            if (player == null || !Resolve() || keywords == null || keywords.Length == 0)
            {
                return false;
            }
            IList candidates = VanillaAssets.Items();
            if (candidates == null)
            {
                return false;
            }
            for (int i = 0; i < candidates.Count; i++)
            {
                object item = candidates[i];
                UnityEngine.Object candidateObject = item as UnityEngine.Object;
                if (candidateObject == null)
                {
                    continue;
                }
                string lower = candidateObject.name.ToLowerInvariant();
                bool all = true;
                for (int k = 0; k < keywords.Length; k++)
                {
                    // Keywords are compared as given against the lowered name, so they must be
                    // lower case. With "ammo" and "shotgun", a name like "Ammo_Shotgun" matches
                    // because both appear in it.
                    if (lower.Contains(keywords[k]) == false)
                    {
                        all = false;
                        break;
                    }
                }
                if (all == false)
                {
                    continue;
                }
                // The first full match is granted and its result returned directly. A failed grant
                // of that item does not move on to later candidates.
                return GrantPrefab(player, item, count, candidateObject.name);
            }
            WKLog.Warn("ItemGrant: no item name contains all of " + string.Join(",", keywords) + ".");
            return false;
        }

        private static bool GrantPrefab(ENT_Player player, object prefab, int count, string name)
        {
            // Shared by GrantByAllKeywords and Grant. It performs the same itemData and add steps
            // as GrantByKeyword.
            try
            {
                if (_itemDataField == null)
                {
                    _itemDataField = prefab.GetType().GetField("itemData",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }
                object data = _itemDataField == null ? null : _itemDataField.GetValue(prefab);
                if (data == null)
                {
                    return false;
                }
                Inventory inventory = ENT_Player.GetInventory();
                if (inventory == null)
                {
                    return false;
                }
                for (int i = 0; i < count; i++)
                {
                    _addToInventory.Invoke(inventory, new object[] { data });
                }
                WKLog.Info("ItemGrant: granted " + count + "x " + name + ".");
                return true;
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant: grant failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds an item prefab by its full name in the game's item database,
        /// before falling back to a loose name match.
        /// </summary>
        internal static object FindPrefabInDatabase(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            IList candidates = VanillaAssets.Items();
            if (candidates == null)
            {
                return null;
            }
            // Both passes compare lower-cased names, so even the exact pass ignores case.
            string wanted = name.ToLowerInvariant();
            for (int i = 0; i < candidates.Count; i++)
            {
                object item = candidates[i];
                UnityEngine.Object candidateObject = item as UnityEngine.Object;
                if (candidateObject == null)
                {
                    continue;
                }
                if (candidateObject.name.ToLowerInvariant() == wanted)
                {
                    return item;
                }
            }
            // The partial pass runs only when no exact match exists, so "Rope" prefers an item
            // named "rope" over "Rope Coil" even if the coil comes first in the list.
            for (int i = 0; i < candidates.Count; i++)
            {
                object item = candidates[i];
                UnityEngine.Object candidateObject = item as UnityEngine.Object;
                if (candidateObject == null)
                {
                    continue;
                }
                if (candidateObject.name.ToLowerInvariant().Contains(wanted))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the base name first, then each fallback, looking each up in the
        /// item database and then through the asset service. Returns true on
        /// the first that grants.
        /// </summary>
        internal static bool Grant(ENT_Player player, string baseName, string[] fallbacks)
        {
            if (player == null || !Resolve())
            {
                return false;
            }
            // fallbacks must not be null. An empty array means only baseName is tried.
            string[] names = new string[1 + fallbacks.Length];
            names[0] = baseName;
            Array.Copy(fallbacks, 0, names, 1, fallbacks.Length);

            for (int n = 0; n < names.Length; n++)
            {
                try
                {
                    // Each name is looked up in the item database first, then through
                    // AssetService.GetItem.
                    object prefab = FindPrefabInDatabase(names[n]);
                    if (prefab == null)
                    {
                        prefab = AssetService.GetItem(names[n]);
                    }
                    if (prefab == null)
                    {
                        continue;
                    }
                    // Only one copy is granted. If a name's prefab fails to grant, the loop moves
                    // on to the next name.
                    if (GrantPrefab(player, prefab, 1, names[n]))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one name is logged, and the remaining names are still
                    // tried.
                    WKLog.Warn("ItemGrant: " + names[n] + " failed: " + ex.Message);
                }
            }
            WKLog.Warn("ItemGrant: none of the candidate names resolved for " + baseName + ".");
            return false;
        }
    }
}
