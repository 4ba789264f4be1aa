/*
 * Makes LAMBDA denizens detect the player regardless of line of sight while the
 * evrovia_hostility_from_periphery binding is active. Apply installs a postfix on
 * Denizen.CanSeeTarget. For denizens that LambdaCatalog identifies, the postfix overwrites the
 * game's result with true; every other result is left as the game computed it.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Hostility from the periphery: while the binding is active the
    // LAMBDA denizens see the player from anywhere.
    internal static class HostilityPatch
    {
        static bool _inLambda;

        static float _nextCheck;

        static bool _loggedArea;

        /// <summary>
        /// Set once the first forced result is logged, so the message appears only once per game
        /// process.
        /// </summary>
        static bool _loggedEngage;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo m = AccessTools.Method("Denizen:CanSeeTarget");
                if (m == null)
                {
                    WKLog.Warn("Hostility: Denizen.CanSeeTarget not found.");
                    return;
                }
                MethodInfo post = typeof(HostilityPatch).GetMethod("AfterSeeTarget",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(m, postfix: new HarmonyMethod(post));
                WKLog.Info("Hostility: patched Denizen.CanSeeTarget (LAMBDA gate).");
            }
            catch (Exception e)
            {
                WKLog.Warn("Hostility patch failed: " + e.Message);
            }
        }

        // "LAMBDA denizens are hostile without line of sight": for a
        // LAMBDA denizen CanSeeTarget is forced to true while the
        // binding is active.
        static void AfterSeeTarget(object __instance, ref bool __result)
        {
            if (!BindingState.IsActive("evrovia_hostility_from_periphery")) return;
            if (!LambdaCatalog.IsLambda(__instance as Component)) return;
            __result = true;
            if (!_loggedEngage)
            {
                _loggedEngage = true;
                WKLog.Info("Hostility: LAMBDA denizens now see the player from anywhere.");
            }
        }

        /// <summary>
        /// Reports whether the player is in a LAMBDA area, judged first from the current level name
        /// and then from scene objects.
        /// </summary>
        static bool InLambdaArea()
        {
            try
            {
                string level = MassForms.CurrentLevelName();
                if (!string.IsNullOrEmpty(level) && level.ToLowerInvariant().Contains("lambda"))
                    return true;
                // fall back: any scene object named "lambda" counts
                UnityEngine.Object[] all = Resources.FindObjectsOfTypeAll(typeof(GameObject));
                for (int i = 0; i < all.Length; i++)
                {
                    GameObject go = all[i] as GameObject;
                    if (go == null) continue;
                    // Only objects with a valid scene are counted, which excludes the prefabs and
                    // other assets that FindObjectsOfTypeAll also returns. Any exception makes the
                    // method report false.
                    if (go.scene.IsValid() && go.name.ToLowerInvariant().Contains("lambda"))
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
