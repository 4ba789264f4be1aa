/*
 * Spawns a copy of a looked-up prefab half a unit above crate-like props when they are destroyed,
 * while the jackpot binding is active. Apply attaches AfterKill as a Harmony postfix; AfterKill
 * checks the binding, the name filter and a random roll before asking FindJack for the prefab.
 * FindJack searches once and caches whatever it finds, null included. Exceptions on both paths
 * become log warnings and never reach the game's Kill call.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // "Do Crates Ever Get Opened Now?" - smashing a crate has a 5% chance to
    // birth Jack on the spot. Hooked through CL_Prop.Kill (the exact vanilla
    // breakable-prop death call), filtered to props that look like crates/boxes.
    internal static class JackpotPatch
    {
        private static GameObject _jackPrefab;
        /// <summary>
        /// Set even when every search fails, so a missing prefab is not searched for again on each
        /// broken crate.
        /// </summary>
        private static bool _looked;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo target = AccessTools.Method("CL_Prop:Kill");
                if (target == null) { WKLog.Warn("Jackpot: CL_Prop.Kill not found."); return; }
                // The postfix is found by its name string and needs the NonPublic and Static
                // flags, so renaming AfterKill or making it an instance method breaks the patch.
                MethodInfo after = typeof(JackpotPatch).GetMethod("AfterKill",
                    System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                harmony.Patch(target, postfix: new HarmonyMethod(after));
                WKLog.Info("Jackpot: patched CL_Prop.Kill.");
            }
            catch (Exception ex) { WKLog.Warn("Jackpot patch failed: " + ex.Message); }
        }

        private static void AfterKill(object __instance)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_jackpot")) return;
                Component prop = __instance as Component;
                if (prop == null) return;
                // Lower-casing makes the substring checks case-insensitive; for example
                // "WoodenCrate_02" becomes "woodencrate_02" and matches "crate".
                string name = (prop.gameObject.name ?? string.Empty).ToLowerInvariant();
                bool crateLike = name.Contains("box") || name.Contains("crate")
                              || name.Contains("chest") || name.Contains("locker") || name.Contains("case");
                if (!crateLike) return;

                // Random.value lies in [0,1], so the roll passes only for values at or below 0.05.
                if (UnityEngine.Random.value > 0.05f) return; // 5%
                GameObject jack = FindJack();
                if (jack == null) return;
                UnityEngine.Object.Instantiate(jack, prop.transform.position + Vector3.up * 0.5f,
                    Quaternion.identity);
                WKLog.Info("Jackpot: Jack appeared at " + prop.name + ".");
            }
            catch (Exception ex) { WKLog.Warn("Jackpot failed: " + ex.Message); }
        }

        private static GameObject FindJack()
        {
            if (_looked) return _jackPrefab;
            _looked = true;
            // Sources are tried in a fixed order: the vanilla entity list, then the vanilla
            // denizen list, then two asset keys. The first non-null result wins.
            _jackPrefab = VanillaAssets.FindPrefab(VanillaAssets.Entities(), "jack");
            if (_jackPrefab == null)
                _jackPrefab = VanillaAssets.FindPrefab(VanillaAssets.Denizens(), "jack");
            if (_jackPrefab == null) _jackPrefab = AssetService.GetPrefab("Entity_Jack");
            if (_jackPrefab == null) _jackPrefab = AssetService.GetPrefab("denizen_jack");
            WKLog.Info("Jackpot: Jack prefab = " + (_jackPrefab == null ? "<none>" : _jackPrefab.name));
            return _jackPrefab;
        }
    }
}
