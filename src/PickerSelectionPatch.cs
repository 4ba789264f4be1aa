/*
 * Keeps BindingState in step with the trinket picker. Apply caches three reflection handles
 * through Resolve, then places the same postfix, After, on UI_TrinketPicker.SelectTrinket and
 * DeselectTrinket. After each such call the postfix reads the picker's whole selectedTrinkets list
 * and turns each trinket into a binding id. It then hands the complete list to
 * BindingState.SetIds, replacing the previous selection.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using TrinketAndBindingFramework;
using System.Collections.Generic;

namespace BrisaVio
{
    // Store the picker's selection as binding ids after every Select/Deselect.
    internal static class PickerSelectionPatch
    {
        /// <summary>
        /// Cached once by Resolve; if any of these three is null, After returns at once and
        /// selection changes are not forwarded.
        /// </summary>
        private static MethodInfo _findEntry;
        private static FieldInfo _entryId;
        private static FieldInfo _selected;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Resolve runs before the patches so the handles exist by the time the first
                // postfix fires; its log line shows which lookups succeeded.
                Resolve();
                Patch(harmony, "SelectTrinket");
                Patch(harmony, "DeselectTrinket");
                WKLog.Info("Selection: patched picker select/deselect.");
            }
            catch (Exception ex) { WKLog.Warn("Selection patch failed: " + ex.Message); }
        }

        private static void Resolve()
        {
            Type reg = typeof(TrinketAndBindingFramework.TrinketRegistry);
            _findEntry = reg.GetMethod("FindEntryForTrinket", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            Type picker = AccessTools.TypeByName("UI_TrinketPicker");
            if (picker != null)
                _selected = picker.GetField("selectedTrinkets", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type entry = reg.GetNestedType("Entry", BindingFlags.NonPublic | BindingFlags.Public);
            // GetField with only a name finds public fields, so id is found only when it is public
            // on Entry.
            _entryId = entry == null ? null : entry.GetField("id");
            WKLog.Info("Selection: findEntry=" + (_findEntry != null) + " selected=" + (_selected != null)
                + " entryId=" + (_entryId != null));
        }

        private static void Patch(Harmony harmony, string methodName)
        {
            try
            {
                Type picker = AccessTools.TypeByName("UI_TrinketPicker");
                Type trinket = AccessTools.TypeByName("Trinket");
                if (picker == null || trinket == null) return;
                // Only the overload taking a single Trinket is patched; each Patch call is
                // independent, so a missing SelectTrinket still lets DeselectTrinket be patched.
                MethodInfo m = picker.GetMethod(methodName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new Type[] { trinket }, null);
                if (m == null) { WKLog.Warn("Selection: UI_TrinketPicker." + methodName + "(Trinket) not found."); return; }
                MethodInfo post = typeof(PickerSelectionPatch).GetMethod("After", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(m, postfix: new HarmonyMethod(post));
                WKLog.Info("Selection: patched UI_TrinketPicker." + methodName + ".");
            }
            catch (Exception ex) { WKLog.Warn("Selection: patch " + methodName + " failed: " + ex.Message); }
        }

        // Postfix for UI_TrinketPicker.SelectTrinket(Trinket) and DeselectTrinket(Trinket):
        // read the current `selectedTrinkets` list and pass its ids to BindingState.
        // Trinkets registered with the framework give their entry id; any other trinket is
        // matched to a binding by its `title` field.
        private static void After(object __instance)
        {
            try
            {
                // Rebuilding from the full list on every call means a deselect needs no special
                // handling: the removed trinket is simply absent from the new list.
                if (__instance == null || _selected == null || _findEntry == null || _entryId == null) return;
                IEnumerable list = _selected.GetValue(__instance) as IEnumerable;
                if (list == null) return;
                List<string> ids = new List<string>();
                foreach (object t in list)
                {
                    if (t == null) continue;
                    // FindEntryForTrinket is static, hence the null target; a null result means
                    // the framework has no entry for this trinket.
                    object entry = _findEntry.Invoke(null, new object[] { t });
                    if (entry == null)
                    {
                        FieldInfo titleF = t.GetType().GetField("title", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        string title = titleF == null ? null : titleF.GetValue(t) as string;
                        if (!string.IsNullOrEmpty(title))
                        {
                            // The first binding whose Title matches, ignoring case, supplies the
                            // id; a trinket with no title or no matching binding adds nothing.
                            for (int i = 0; i < BindingDefs.All.Length; i++)
                            {
                                if (string.Equals(BindingDefs.All[i].Title, title, StringComparison.OrdinalIgnoreCase))
                                {
                                    ids.Add(BindingDefs.All[i].Id);
                                    break;
                                }
                            }
                        }
                        continue;
                    }
                    string id = _entryId.GetValue(entry) as string;
                    // Ids keep the list's order and are not deduplicated; an empty selection still
                    // calls SetIds with an empty list, clearing the stored ids.
                    if (!string.IsNullOrEmpty(id)) ids.Add(id);
                }
                BindingState.SetIds(ids);
                WKLog.Info("Selection: ids = " + (ids.Count == 0 ? "(none)" : string.Join(", ", ids.ToArray())));
            }
            catch (Exception ex) { WKLog.Warn("Selection: read failed: " + ex.Message); }
        }
    }
}
