/*
 * Hooks Item_Object's Start, or Awake when Start is not found, with a Harmony postfix, so every
 * item object runs AfterSpawn after its own initialisation. AfterSpawn reads itemData and itemName
 * by reflection. When Pacifism is active and the name marks the item as a weapon or tool, the
 * object is destroyed. Otherwise, under Frostbite, food is replaced by spawning the milk prefab in
 * its place and destroying the original. Failures while patching or filtering are caught and
 * logged.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Acts on an item the moment a level creates it, before the player can use
    /// it: under Pacifism weapons and tools are removed, under Frostbite food is
    /// replaced with milk.
    /// </summary>
    internal static class ItemFilterPatch
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Start is preferred. Awake is used only when no Start method is found on the
                // type.
                MethodInfo target = AccessTools.Method("Item_Object:Start");
                if (target == null)
                {
                    target = AccessTools.Method("Item_Object:Awake");
                }
                if (target == null)
                {
                    WKLog.Warn("ItemFilter: Item_Object.Start/Awake not found.");
                    return;
                }

                MethodInfo postfix = typeof(ItemFilterPatch)
                    .GetMethod("AfterSpawn", BindingFlags.NonPublic | BindingFlags.Static);
                // Only a postfix is given, so the patched method's own body runs before AfterSpawn
                // sees the item.
                harmony.Patch(target, null, new HarmonyMethod(postfix));
                WKLog.Info("ItemFilter: patched " + target.DeclaringType.FullName + "." + target.Name);
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemFilter patch failed: " + ex.Message);
            }
        }

        private static void AfterSpawn(object __instance)
        {
            try
            {
                // Harmony supplies the patched object through the __instance parameter name.
                // Anything that is not a Component is ignored.
                Component component = __instance as Component;
                if (component == null)
                {
                    return;
                }
                // Objects without itemData are left alone, so neither filter applies to them.
                object data = ReadField(__instance, "itemData");
                if (data == null)
                {
                    return;
                }
                string itemName = ReadString(data, "itemName");
                // Tags are flattened to a space-separated string with a trailing space, so tags A
                // and B give "A B ".
                string tags = JoinTags(ReadField(data, "itemTags"));

                // Pacifism is checked first and returns after destroying, so an item removed here
                // is never also replaced by milk.
                if (BindingState.IsActive("evrovia_pacifism") && IsWeaponOrTool(data, itemName, tags))
                {
                    WKLog.Info("Pacifism: removed " + itemName);
                    UnityEngine.Object.Destroy(component.gameObject);
                    return;
                }

                // Frostbite tests the GameObject name, which can carry Unity's clone suffix, not
                // the itemName read above.
                if (BindingState.IsActive("evrovia_frostbite")
                    && FrostbiteFood.IsFood(component.gameObject.name))
                {
                    GameObject milk = FrostbiteFood.MilkPrefab();
                    // Without a milk prefab the food item is kept, so food is removed only when a
                    // replacement can be spawned.
                    if (milk != null)
                    {
                        // The milk copy takes the food's position, rotation and parent, so it
                        // appears in the same spot in the level hierarchy.
                        UnityEngine.Object.Instantiate(milk,
                            component.transform.position, component.transform.rotation,
                            component.transform.parent);
                        WKLog.Info("Frostbite: replaced " + component.gameObject.name + " with milk.");
                        UnityEngine.Object.Destroy(component.gameObject);
                    }
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemFilter failed: " + ex.Message);
            }
        }

        private static bool IsPreciousRoach(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            string lower = name.ToLowerInvariant();
            if (!lower.Contains("roach"))
            {
                return false;
            }
            return lower.Contains("gold") || lower.Contains("platinum") || lower.Contains("ruby");
        }

        private static bool IsWeaponOrTool(object data, string name, string tags)
        {
            // Matched by name only; the item data and tags are not consulted.
            string lower = name == null ? string.Empty : name.ToLowerInvariant();
            // Substring test on the lower-cased name, so any name containing "gun" or "hammer"
            // counts, and a null name matches nothing.
            return lower.Contains("hammer") || lower.Contains("gun");
        }


        private static string JoinTags(object tags)
        {
            // A null or non-enumerable value gives an empty string. Null tags inside the
            // collection are skipped.
            IEnumerable enumerable = tags as IEnumerable;
            if (enumerable == null)
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (object tag in enumerable)
            {
                if (tag != null)
                {
                    sb.Append(tag.ToString());
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }

        private static object ReadField(object target, string name)
        {
            FieldInfo field = target.GetType().GetField(
                name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? null : field.GetValue(target);
        }

        private static string ReadString(object target, string name)
        {
            object value = ReadField(target, name);
            // A field holding a non-string value reads as null, just like a missing field.
            return value as string;
        }
    }
}
