/*
 * Removes gold, platinum and ruby roaches as soon as they come alive while the evrovia_gold_rush
 * binding is active. Apply attaches the same AfterEnable postfix to up to three enable and start
 * methods. AfterEnable matches the object's lowercased name against the Precious list, then
 * deactivates and destroys any match.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Gold Rush: precious roaches (gold, platinum, ruby) are removed as
    // soon as they are enabled or started, whatever spawned them.
    internal static class GoldRushPatch
    {
        internal static void Apply(Harmony harmony)
        {
            // Counts the successful patches, from 0 to 3; only zero is treated as a failure.
            int n = 0;
            n += PatchTarget(harmony, "DEN_Roach:OnEnable");
            n += PatchTarget(harmony, "DEN_Roach:Start");
            n += PatchTarget(harmony, "Denizen:OnEnable");
            if (n == 0)
            {
                WKLog.Warn("GoldRush: no denizen spawn method found.");
                return;
            }
            WKLog.Info("GoldRush: patched " + n + " denizen hook(s).");
        }

        static int PatchTarget(Harmony harmony, string name)
        {
            try
            {
                MethodInfo m = AccessTools.Method(name);
                if (m == null) return 0;
                MethodInfo post = typeof(GoldRushPatch).GetMethod("AfterEnable",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(m, postfix: new HarmonyMethod(post));
                // Returns 1 for a patched hook and 0 for a missing target or a failed patch, so
                // Apply can sum the results.
                return 1;
            }
            catch (Exception e)
            {
                WKLog.Warn("GoldRush: " + name + " patch failed: " + e.Message);
                return 0;
            }
        }

        static void AfterEnable(object __instance)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_gold_rush")) return;
                Component c = __instance as Component;
                if (c == null) return;
                GameObject go = c.gameObject;
                if (go == null) return;
                string name = go.name.ToLowerInvariant();
                for (int i = 0; i < Precious.Length; i++)
                {
                    if (name.Contains(Precious[i]))
                    {
                        WKLog.Info("Gold Rush: removed " + go.name);
                        // Deactivating first takes the roach out of play at once, since Destroy
                        // only removes it at the end of the frame. Example:
                        // "Denizen_Roach_Gold(Clone)" lowercases to "denizen_roach_gold(clone)"
                        // and matches the first entry.
                        go.SetActive(false);
                        UnityEngine.Object.Destroy(go);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("GoldRush remove failed: " + e.Message);
            }
        }

        /// <summary>
        /// Entries are matched as substrings of the lowercased object name, so clone suffixes and
        /// name prefixes do not prevent a match.
        /// </summary>
        readonly static string[] Precious = new string[] {
            "denizen_roach_gold", "denizen_roach_platinum", "denizen_roach_flying_ruby",
            "roach_gold", "roach_platinum", "roach_ruby" };
    }
}
