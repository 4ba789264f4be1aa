using System;
using System.Collections;
using UnityEngine;

namespace BrisaVio
{
    // Frostbite's food half: the milk prefab from the item database,
    // and a check of whether a given item counts as food.
    internal static class FrostbiteFood
    {
        static GameObject _milk;
        static bool _looked;

        internal static GameObject MilkPrefab()
        {
            // The search runs once; a failed or empty search is cached as null too, so later calls
            // never rescan.
            if (_looked) return _milk;
            _looked = true;
            try
            {
                IList items = VanillaAssets.Items();
                if (items == null) return null;
                for (int i = 0; i < items.Count; i++)
                {
                    GameObject go = VanillaAssets.AsGameObject(items[i]);
                    if (go == null) continue;
                    string n = go.name.ToLowerInvariant();
                    // The first item whose name contains "milk" wins, in item database order.
                    if (n.Contains("milk")) { _milk = go; break; }
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite: milk lookup failed: " + e.Message);
            }
            WKLog.Info("Frostbite: milk prefab = " + (_milk == null ? "<none>" : _milk.name));
            return _milk;
        }

        // an item counts as food when its name holds one of the food words
        internal static bool IsFood(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string lower = name.ToLowerInvariant();
            // Plain substring match: "can_" needs the underscore, so "canned" does not count but
            // "can_beans" does.
            string[] foods = new string[] { "food", "ration", "apple", "banana", "pear", "berry", "meat", "bread", "snack", "can_", "soup" };
            for (int i = 0; i < foods.Length; i++)
                if (lower.Contains(foods[i])) return true;
            return false;
        }
    }
}
