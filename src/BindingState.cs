/*
 * Keeps the set of active mod bindings and answers IsActive for the effect classes. An id is
 * active when it is in ActiveIds, or when its title from BindingDefs is in ActiveTitles. ActiveIds
 * is filled per definition from TrinketRegistry.IsSelected or replaced whole by SetIds;
 * ActiveTitles is read from the picker's selectedTrinkets. Init must run first: it fills
 * TitleById, and without that the title fallback never matches. RefreshFromPicker rebuilds both
 * views from a picker object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TrinketAndBindingFramework;
using UnityEngine;

namespace BrisaVio
{
    // Tracks the selected bindings: by id through TrinketRegistry.IsSelected, and by title from
    // the picker's selected list as a fallback.
    internal static class BindingState
    {
        /// <summary>
        /// Case-insensitive like ActiveTitles, while TitleById uses the default comparer. So the id
        /// given to IsActive must match a definition's id exactly for the title fallback to apply.
        /// </summary>
        private static readonly HashSet<string> ActiveIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> ActiveTitles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> TitleById = new Dictionary<string, string>();
        private static MethodInfo _isSelected;
        /// <summary>
        /// Limits IsSelected failure warnings to one per refresh; RefreshFromPicker resets it.
        /// </summary>
        private static bool _registryQueryFailed;

        internal static void Init()
        {
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                BindingDef def = BindingDefs.All[i];
                TitleById[def.Id] = def.Title;
            }
            ResolveRegistry();
        }

        private static void ResolveRegistry()
        {
            try
            {
                _isSelected = typeof(TrinketRegistry).GetMethod("IsSelected",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                WKLog.Info("BindingState: TrinketRegistry.IsSelected = " + (_isSelected != null));
            }
            catch (Exception ex)
            {
                WKLog.Warn("BindingState: registry lookup failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears titles and asks again for every id, so an id no longer selected leaves the set.
        /// </summary>
        internal static void RefreshFromPicker(object __instance)
        {
            object picker = __instance;
            // A null picker leaves both sets as they were.
            if (picker == null)
                return;

            ActiveTitles.Clear();
            _registryQueryFailed = false;
            QueryById(picker);
            QueryByTitle(picker);

            WKLog.Info("Selected bindings: " + Describe());
        }

        private static void QueryById(object picker)
        {
            if (_isSelected == null)
                ResolveRegistry();
            if (_isSelected == null)
                return;
            for (int i = 0; i < BindingDefs.All.Length; i++)
            {
                BindingDef def = BindingDefs.All[i];
                try
                {
                    // IsSelected is invoked as a static method with (picker, id). Only a boxed
                    // true adds the id; any other result removes it.
                    object result = _isSelected.Invoke(null, new object[] { picker, def.Id });
                    if (result is bool && (bool)result)
                        ActiveIds.Add(def.Id);
                    else
                        ActiveIds.Remove(def.Id);
                }
                catch (Exception ex)
                {
                    // On an exception the id keeps its previous state, and only the first failure
                    // in a refresh is logged.
                    if (!_registryQueryFailed)
                    {
                        _registryQueryFailed = true;
                        WKLog.Warn("BindingState: IsSelected(" + def.Id + ") failed: " + ex.Message);
                    }
                }
            }
        }

        private static void QueryByTitle(object picker)
        {
            try
            {
                FieldInfo selectedField = picker.GetType().GetField("selectedTrinkets",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (selectedField == null)
                    return;
                IEnumerable selected = selectedField.GetValue(picker) as IEnumerable;
                if (selected == null)
                    return;
                foreach (object trinket in selected)
                {
                    // Titles are only added here, after RefreshFromPicker has cleared the set;
                    // null or empty titles are skipped.
                    string title = ReadTitle(trinket);
                    if (!string.IsNullOrEmpty(title))
                        ActiveTitles.Add(title);
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("BindingState: title fallback failed: " + ex.Message);
            }
        }

        private static string ReadTitle(object trinket)
        {
            if (trinket == null)
                return null;
            // A string title field wins. Otherwise a UnityEngine.Object's name is used, and
            // Unity's overloaded null check makes a destroyed object yield null.
            FieldInfo titleField = trinket.GetType().GetField("title",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (titleField != null)
            {
                object value = titleField.GetValue(trinket);
                if (value is string)
                    return (string)value;
            }
            UnityEngine.Object asObject = trinket as UnityEngine.Object;
            return asObject != null ? asObject.name : null;
        }

        // Replaces the active id set.
        internal static void SetIds(IEnumerable<string> ids)
        {
            HashSet<string> next = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (ids != null)
            {
                foreach (string id in ids)
                    if (!string.IsNullOrEmpty(id))
                        next.Add(id);
            }

            // The sets are equal when the counts match and every new id is already present, so
            // case differences alone are not a change. Example: {"a","b"} replacing {"A","b"} logs
            // nothing, though the stored spelling becomes the new one.
            bool changed = next.Count != ActiveIds.Count;
            if (!changed)
            {
                foreach (string id in next)
                    if (!ActiveIds.Contains(id))
                    {
                        changed = true;
                        break;
                    }
            }

            // Titles are left alone, so a binding matched by title stays active after SetIds.
            ActiveIds.Clear();
            foreach (string id in next)
                ActiveIds.Add(id);

            if (changed)
                WKLog.Info("BindingState: selection now has " + ActiveIds.Count + " id(s): " + Describe() + ".");
        }

        internal static bool IsActive(string id)
        {
            if (ActiveIds.Contains(id))
                return true;
            string title;
            // A null id gives false from the set check, but Dictionary.TryGetValue throws
            // ArgumentNullException for it.
            if (TitleById.TryGetValue(id, out title) && ActiveTitles.Contains(title))
                return true;
            return false;
        }

        internal static string Describe()
        {
            // Ids take precedence: titles are shown only when no id is active, and set order is
            // unspecified.
            if (ActiveIds.Count > 0)
                return "ids: " + string.Join(", ", new List<string>(ActiveIds).ToArray());
            if (ActiveTitles.Count > 0)
                return "titles: " + string.Join(", ", new List<string>(ActiveTitles).ToArray());
            return "(none)";
        }

        internal static int ActiveCount
        {
            // A binding found both by id and by title counts twice, so one such binding gives 2.
            get { return ActiveIds.Count + ActiveTitles.Count; }
        }
    }
}
