/*
 * Restyles and extends the game's hunger meter while the evrovia_frostbite binding is active.
 * Apply hooks PerkModule_HungerMeter.Initialize with a postfix that swaps the meter image for a
 * cookie sprite. It also hooks OnConsume with a prefix that adds milk, food and cookie consume
 * types to the meter's consumeBuffIDs list before the game's method runs. The sprite is resolved
 * once through CookieSprite and its fallbacks, then cached in the two static fields.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaVio
{
    // Frostbite's hunger meter: the meter icon is switched to a cookie
    // sprite, and milk / food / cookie consume types are added to the
    // types the meter accepts.
    internal static class FrostbiteHungerPatch
    {
        /// <summary>
        /// Holds the cached sprite, which may be null; _looked records that the lookup already ran,
        /// so a null result is cached too and not retried.
        /// </summary>
        static Sprite _cookie;
        static bool _looked;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Initialize is required: when it is missing, Apply returns before OnConsume is
                // looked at, so neither hook is installed.
                MethodInfo init = AccessTools.Method("PerkModule_HungerMeter:Initialize");
                if (init == null)
                {
                    WKLog.Warn("Frostbite UI: PerkModule_HungerMeter.Initialize not found.");
                    return;
                }
                MethodInfo post = typeof(FrostbiteHungerPatch).GetMethod("AfterInitialize",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(init, postfix: new HarmonyMethod(post));

                // OnConsume is optional; without it the meter still gets the cookie sprite.
                MethodInfo consume = AccessTools.Method("PerkModule_HungerMeter:OnConsume");
                if (consume != null)
                {
                    MethodInfo pre = typeof(FrostbiteHungerPatch).GetMethod("BeforeConsume",
                        BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(consume, prefix: new HarmonyMethod(pre));
                    WKLog.Info("Frostbite UI: patched PerkModule_HungerMeter.OnConsume.");
                }
                WKLog.Info("Frostbite UI: patched PerkModule_HungerMeter.Initialize.");
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite UI patch failed: " + e.Message);
            }
        }

        // Runs after the meter is initialized; with the binding inactive
        // the meter is left as it is.
        static void AfterInitialize(object __instance)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_frostbite") || __instance == null)
                    return;

                Sprite sprite = CookieSprite();
                if (sprite == null) return;

                FieldInfo f = __instance.GetType().GetField("hungerMeterObject", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // The field must hold a UnityEngine.UI.Image; any other value yields null and the
                // meter is left untouched.
                Image meter = f == null ? null : f.GetValue(__instance) as Image;
                if (meter == null) return;
                meter.sprite = sprite;
                // Simple drawing with preserved aspect shows the whole sprite at its own
                // proportions inside the meter's rect.
                meter.type = Image.Type.Simple;
                meter.preserveAspect = true;
                WKLog.Info("Frostbite UI: hunger meter switched to " + sprite.name + ".");
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite UI failed: " + e.Message);
            }
        }

        // while the binding is active, consume types holding "milk",
        // "food" or "cookie" are added to the meter's accepted types
        static void BeforeConsume(object __instance, string type)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_frostbite") || __instance == null || string.IsNullOrEmpty(type))
                    return;
                string lower = type.ToLowerInvariant();
                // Example: type "Milk_Carton" lowercases to "milk_carton", passes this check, and
                // is added in its original casing; "Water" returns here.
                if (!lower.Contains("milk") && !lower.Contains("food") && !lower.Contains("cookie"))
                    return;
                FieldInfo f = __instance.GetType().GetField("consumeBuffIDs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IList ids = f == null ? null : f.GetValue(__instance) as IList;
                // The Contains check keeps repeated consumes of the same type from adding
                // duplicates.
                if (ids != null && !ids.Contains(type))
                {
                    ids.Add(type);
                    WKLog.Info("Frostbite UI: hunger now accepts consume type " + type + ".");
                }
            }
            catch
            {
            }
        }

        static Sprite CookieSprite()
        {
            if (_looked) return _cookie;
            _looked = true;
            // Lookup order is the "cookie" asset, then "biscuit", then an item icon from the item
            // database; the first non-null result wins.
            _cookie = AssetService.GetSprite("cookie");
            if (_cookie == null) _cookie = AssetService.GetSprite("biscuit");
            if (_cookie == null) _cookie = CookieItemSprite();
            WKLog.Info("Frostbite UI: cookie sprite = " + (_cookie == null ? "<none>" : _cookie.name));
            return _cookie;
        }

        // fallback: the sprite of a cookie / biscuit item from the item
        // database.
        static Sprite CookieItemSprite()
        {
            try
            {
                IList items = VanillaAssets.Items();
                if (items == null) return null;
                for (int i = 0; i < items.Count; i++)
                {
                    Component c = items[i] as Component;
                    if (c == null) continue;
                    string n = c.gameObject.name.ToLowerInvariant();
                    // Items are matched by game-object name. A matching item with no Item_Object,
                    // item data or normal sprite is skipped, and the search goes on.
                    if (!n.Contains("cookie") && !n.Contains("biscuit")) continue;
                    Item_Object item = c as Item_Object;
                    if (item != null && item.itemData != null && item.itemData.normalSprite != null)
                    {
                        WKLog.Info("Frostbite UI: using icon of " + c.gameObject.name + ".");
                        return item.itemData.normalSprite;
                    }
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Frostbite UI: cookie icon lookup failed: " + e.Message);
            }
            return null;
        }
    }
}
