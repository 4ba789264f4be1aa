/*
 * When the "evrovia_balanced_diet" binding is active, two Harmony patches on
 * PerkModule_HungerMeter limit what restores hunger. A postfix on Initialize strips disallowed
 * entries from its consumeBuffIDs list, and a prefix on OnConsume refuses any other type that
 * still arrives. Both decide with Allowed, a case-insensitive substring test for "food", "milk" or
 * "fruit". Each patch checks the binding when it runs, so a meter initialised before the binding
 * became active keeps its full list and relies on the prefix.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;

namespace BrisaVio
{
    // With Balanced Diet, only the food bar, milk and fruit restore hunger.
    internal static class BalancedDietEffect
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // The two patches are independent; if one target is missing, the other is still
                // installed.
                MethodInfo init = AccessTools.Method("PerkModule_HungerMeter:Initialize");
                if (init != null)
                {
                    MethodInfo after = typeof(BalancedDietEffect).GetMethod("AfterInitialize", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(init, postfix: new HarmonyMethod(after));
                }
                else
                {
                    WKLog.Warn("Balanced Diet: PerkModule_HungerMeter.Initialize not found.");
                }

                MethodInfo consume = AccessTools.Method("PerkModule_HungerMeter:OnConsume");
                if (consume != null)
                {
                    MethodInfo before = typeof(BalancedDietEffect).GetMethod("BeforeConsume", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(consume, prefix: new HarmonyMethod(before));
                }
                else
                {
                    WKLog.Warn("Balanced Diet: PerkModule_HungerMeter.OnConsume not found.");
                }
                WKLog.Info("Balanced Diet: hunger accepts only food bar, milk and fruit.");
            }
            catch (Exception ex)
            {
                WKLog.Warn("Balanced Diet patch failed: " + ex.Message);
            }
        }

        // Drops the disallowed types from the hunger meter's consume list.
        private static void AfterInitialize(object __instance)
        {
            try
            {
                // The list is edited in place and never restored, so switching the binding off
                // later does not bring removed types back.
                if (!BindingState.IsActive("evrovia_balanced_diet") || __instance == null)
                    return;
                FieldInfo field = __instance.GetType().GetField("consumeBuffIDs",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                IList list = field == null ? null : field.GetValue(__instance) as IList;
                if (list == null)
                    return;
                int removed = 0;
                // Walking backwards lets RemoveAt run without skipping the entry that shifts into
                // the freed index. A non-string entry reads as null and is removed.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    string type = list[i] as string;
                    if (!Allowed(type))
                    {
                        list.RemoveAt(i);
                        removed++;
                    }
                }
                WKLog.Info("Balanced Diet: hunger consume list filtered, removed " + removed + " type(s).");
            }
            catch (Exception ex)
            {
                WKLog.Warn("Balanced Diet filter failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony binds type to the original's parameter of the same name. Returning false skips
        /// OnConsume, so that type restores no hunger.
        /// </summary>
        private static bool BeforeConsume(string type)
        {
            if (!BindingState.IsActive("evrovia_balanced_diet"))
                return true;
            if (Allowed(type))
                return true;
            WKLog.Info("Balanced Diet: refused hunger restore from '" + type + "'.");
            return false;
        }

        private static bool Allowed(string type)
        {
            // Example: "FoodBar" lowers to "foodbar" and passes; null, empty and "Soda" fail.
            if (string.IsNullOrEmpty(type))
                return false;
            string lower = type.ToLowerInvariant();
            return lower.Contains("food") || lower.Contains("milk") || lower.Contains("fruit");
        }
    }
}
