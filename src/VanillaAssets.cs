/*
 * Reaches the game's combined asset database through reflection and exposes its trinket, perk,
 * item, level, denizen and entity lists as untyped IList values. Each accessor calls Resolve,
 * which caches the database object and three FieldInfos on first success and tries again on each
 * later call until then. GrantTrinketContent walks a trinket's perks, items and pouch count and
 * hands them to the player, skipping perk ids already recorded in a set that ResetGrants clears.
 * FindPrefab and AsGameObject let callers pick a prefab out of any of these lists by a name
 * keyword.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Access to the game's own asset database: vanilla trinkets and the prefabs their
    // contents come from.
    internal static class VanillaAssets
    {
        /// <summary>
        /// Set on the first successful Resolve; nothing here clears it, so a later change of the
        /// database object is not picked up.
        /// </summary>
        private static object _database;
        private static Type _databaseType;
        private static FieldInfo _trinkets;
        private static FieldInfo _perks;
        private static FieldInfo _items;
        /// <summary>
        /// Shared by every GrantTrinketContent call, so a perk granted by two trinkets is given
        /// once until ResetGrants runs.
        /// </summary>
        private static readonly HashSet<string> GrantedPerks = new HashSet<string>();

        internal static void ResetGrants()
        {
            GrantedPerks.Clear();
        }

        private static object ReadField(object target, string name)
        {
            // Searches the object's runtime type. A missing field gives null instead of an
            // exception.
            FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : field.GetValue(target);
        }

        internal static bool Resolve()
        {
            // Returns at once after the first success. If the accessor returns null, _database
            // stays null and the next call tries again.
            if (_database != null)
            {
                return true;
            }
            try
            {
                Type assetManager = AccessTools.TypeByName("CL_AssetManager");
                if (assetManager == null)
                {
                    return false;
                }
                MethodInfo method = assetManager.GetMethod(
                    "GetFullCombinedAssetDatabase",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                _databaseType = AccessTools.TypeByName("WKAssetDatabase");
                if (method == null || _databaseType == null)
                {
                    WKLog.Warn("VanillaAssets: database accessor missing.");
                    return false;
                }
                // A static method, so it is invoked with no instance and no arguments.
                _database = method.Invoke(null, null);
                if (_database == null)
                {
                    return false;
                }
                // Only these three are cached. Levels, Denizens and Entities look up their field
                // on every call.
                _trinkets = Field("trinketAssets");
                _perks = Field("perkAssets");
                _items = Field("itemPrefabs");
                WKLog.Info(
                    "VanillaAssets: trinkets=" + Count(_trinkets)
                    + " perks=" + Count(_perks)
                    + " items=" + Count(_items));
                return true;
            }
            catch (Exception exception)
            {
                WKLog.Warn("VanillaAssets failed: " + exception.Message);
                return false;
            }
        }

        private static FieldInfo Field(string name)
        {
            return _databaseType.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static int Count(FieldInfo field)
        {
            // Used for logging: a missing field or a value that is not an IList counts as 0, so
            // the log shows "trinkets=0" instead of failing.
            IList list = field == null ? null : field.GetValue(_database) as IList;
            return list == null ? 0 : list.Count;
        }

        internal static IList Trinkets()
        {
            return Resolve() ? _trinkets.GetValue(_database) as IList : null;
        }

        internal static IList Perks()
        {
            return Resolve() ? _perks.GetValue(_database) as IList : null;
        }

        internal static IList Items()
        {
            return Resolve() ? _items.GetValue(_database) as IList : null;
        }

        internal static IList Levels()
        {
            if (!Resolve())
            {
                return null;
            }
            // Unlike Trinkets, Perks and Items, a missing field here is tested for and gives null.
            FieldInfo field = _databaseType.GetField("levelAssets", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : field.GetValue(_database) as IList;
        }

        internal static IList Denizens()
        {
            if (!Resolve())
            {
                return null;
            }
            FieldInfo field = _databaseType.GetField("denizenPrefabs", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : field.GetValue(_database) as IList;
        }

        internal static IList Entities()
        {
            if (!Resolve())
            {
                return null;
            }
            FieldInfo field = _databaseType.GetField("entityPrefabs", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : field.GetValue(_database) as IList;
        }

        internal static UnityEngine.GameObject AsGameObject(object entry)
        {
            if (entry == null)
            {
                return null;
            }
            // Database lists may hold GameObjects or components on them. Both reduce to the
            // GameObject; anything else gives null.
            GameObject go = entry as GameObject;
            if (go != null)
            {
                return go;
            }
            Component component = entry as Component;
            return component != null ? component.gameObject : null;
        }

        // First prefab whose lowercased name contains the keyword.
        internal static UnityEngine.GameObject FindPrefab(IList list, string keyword)
        {
            if (list == null)
            {
                return null;
            }
            for (int index = 0; index < list.Count; index++)
            {
                GameObject go = AsGameObject(list[index]);
                if (go == null)
                {
                    continue;
                }
                // Only the prefab name is lowercased, not keyword, so callers must pass keyword in
                // lowercase: "hunter" matches "Hunter_Prefab" but "Hunter" matches nothing. The
                // first match in list order wins.
                string lowered = go.name.ToLowerInvariant();
                if (lowered.Contains(keyword))
                {
                    return go;
                }
            }
            return null;
        }

        // Grants a vanilla trinket's perks, items and pouches.
        internal static void GrantTrinketContent(ENT_Player player, object trinket)
        {
            try
            {
                if (trinket == null)
                {
                    return;
                }
                Type trinketType = trinket.GetType();

                IList perks = null;
                // GetField with no binding flags finds only public fields. The other lookups in
                // this class also search non-public ones.
                FieldInfo perksField = trinketType.GetField("perksToGrant");
                if (perksField != null)
                {
                    perks = perksField.GetValue(trinket) as IList;
                }
                if (perks != null)
                {
                    MethodInfo addPerk = FindAddPerk();
                    // A null addPerk ends this loop at once, so no perks are granted, but items
                    // and pouches still are.
                    for (int index = 0; index < perks.Count && addPerk != null; index++)
                    {
                        object perk = perks[index];
                        if (perk == null)
                        {
                            continue;
                        }
                        // Each perk id is granted once until the grants are reset.
                        string perkId = ReadField(perk, "id") as string;
                        // Add returns false for an id already in the set. A perk with a null or
                        // empty id skips the set and is granted every time.
                        if (!string.IsNullOrEmpty(perkId) && !GrantedPerks.Add(perkId))
                        {
                            continue;
                        }
                        // Arguments are built from AddPerk's parameter types: the perk wherever
                        // the type accepts it, 1 for an int, true for a bool, and null for
                        // anything else. A (perk type, int) signature, for example, gets (perk,
                        // 1).
                        ParameterInfo[] parameters = addPerk.GetParameters();
                        object[] args = new object[parameters.Length];
                        for (int parameter = 0; parameter < parameters.Length; parameter++)
                        {
                            Type type = parameters[parameter].ParameterType;
                            if (type.IsInstanceOfType(perk))
                            {
                                args[parameter] = perk;
                            }
                            else if (type == typeof(int))
                            {
                                args[parameter] = 1;
                            }
                            else if (type == typeof(bool))
                            {
                                args[parameter] = true;
                            }
                        }
                        addPerk.Invoke(player, args);
                    }
                }

                IList items = null;
                FieldInfo itemsField = trinketType.GetField("itemsToGrant");
                if (itemsField != null)
                {
                    items = itemsField.GetValue(trinket) as IList;
                }
                if (items != null)
                {
                    // GetInventory is called statically, so items go to the inventory it returns
                    // and not to one taken from the player argument.
                    Inventory inventory = ENT_Player.GetInventory();
                    if (inventory != null)
                    {
                        MethodInfo add = inventory.GetType().GetMethod(
                            "AddItemToInventoryCenter",
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        for (int index = 0; index < items.Count; index++)
                        {
                            object tuple = items[index];
                            if (tuple == null)
                            {
                                continue;
                            }
                            // Each entry is read through its itemData field. Entries without that
                            // field, or with a null value, are skipped.
                            FieldInfo dataField = tuple.GetType().GetField("itemData", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            object itemData = dataField == null ? null : dataField.GetValue(tuple);
                            if (itemData != null && add != null)
                            {
                                add.Invoke(inventory, new[] { itemData });
                            }
                        }
                    }
                }

                object pouches = ReadField(trinket, "pouchesToGrant");
                // The boxed value must be an int before the cast, so a missing field (null) or any
                // other type grants no pouches. A value of 2 calls AddExtraPouch twice.
                if (pouches is int && (int)pouches > 0)
                {
                    Inventory inventory = ENT_Player.GetInventory();
                    if (inventory != null)
                    {
                        for (int count = 0; count < (int)pouches; count++)
                        {
                            inventory.AddExtraPouch();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining grants. Anything granted before it stays
                // granted.
                WKLog.Warn("VanillaAssets grant failed: " + exception.Message);
            }
        }

        private static MethodInfo FindAddPerk()
        {
            // Returns the first method named AddPerk that has at least one parameter, in
            // reflection order. Because GetMethods gives no guaranteed order, the chosen overload
            // is not fixed when several exist.
            MethodInfo[] methods = typeof(ENT_Player).GetMethods(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int index = 0; index < methods.Length; index++)
            {
                if (methods[index].Name == "AddPerk" && methods[index].GetParameters().Length > 0)
                {
                    return methods[index];
                }
            }
            return null;
        }
    }
}
