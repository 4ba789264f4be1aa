/*
 * Gives the rest of the mod one call for pausing and one query for the pause state. SetPaused uses
 * the game manager's own Pause and UnPause, reached through its static gMan field. It falls back
 * to setting Time.timeScale when any step of that path is missing or throws. IsPaused reads the
 * Paused flag when Apply managed to patch SetPause(bool), and otherwise infers the state from
 * timeScale.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Pauses the game through CL_GameManager.Pause/UnPause, falling back to Time.timeScale.
    // A prefix on the game's SetPause(bool) keeps track of the current pause state.
    internal static class PauseState
    {
        /// <summary>
        /// True only once the prefix is installed; it decides whether IsPaused trusts Paused or
        /// looks at timeScale.
        /// </summary>
        internal static bool Hooked;
        /// <summary>
        /// Written by SetPaused on the game-manager path and by the prefix whenever the game's
        /// SetPause runs.
        /// </summary>
        internal static bool Paused;

        private static MethodInfo _setPause;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo m = FindSetPause();
                if (m == null)
                {
                    WKLog.Warn("PauseState: SetPause(bool) not found, falling back to Time.timeScale.");
                    return;
                }
                MethodInfo pre = typeof(PauseState).GetMethod("Prefix", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(m, prefix: new HarmonyMethod(pre));
                Hooked = true;
                WKLog.Info("PauseState: hooked " + m.DeclaringType.FullName + ".SetPause");
            }
            catch (Exception ex) { WKLog.Warn("PauseState hook failed: " + ex.Message); }
        }

        internal static bool IsPaused
        {
            get
            {
                if (Hooked) return Paused;
                // Uses the same 0.01 threshold the one-hand prompt uses to decide whether the game
                // has resumed.
                return Time.timeScale <= 0.01f;
            }
        }

        internal static void SetPaused(bool paused)
        {
            try
            {
                // Pause through the game manager and hide the pause menu it opens.
                Type gmType = AccessTools.TypeByName("CL_GameManager");
                if (gmType != null)
                {
                    FieldInfo instField = gmType.GetField("gMan", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    object gm = instField == null ? null : instField.GetValue(null);
                    if (gm != null)
                    {
                        MethodInfo call = gmType.GetMethod(paused ? "Pause" : "UnPause",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (call != null)
                        {
                            call.Invoke(gm, null);
                            if (paused)
                            {
                                FieldInfo menuField = gmType.GetField("pauseMenu", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                GameObject menu = menuField == null ? null : menuField.GetValue(gm) as GameObject;
                                if (menu != null) menu.SetActive(false);
                            }
                            Paused = paused;
                            WKLog.Info("PauseState: CL_GameManager." + (paused ? "Pause" : "UnPause") + "().");
                            // Returning here skips the timeScale fallback, so only one of the two
                            // mechanisms is applied per call.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex) { WKLog.Warn("PauseState: SetPaused failed: " + ex.Message); }
            // Reached when CL_GameManager, its gMan instance or the Pause or UnPause method is
            // missing, or when that path throws; Paused is not written on this path.
            Time.timeScale = paused ? 0f : 1f;
            WKLog.Warn("PauseState: fell back to Time.timeScale=" + Time.timeScale + ".");
        }

        // The hook also fires for pauses this class did not start, so only remember the last value.
        private static void Prefix(bool __0)
        {
            // __0 is Harmony's name for the first argument by position, so the parameter's
            // declared name does not matter; the prefix returns nothing, so the game's method
            // always runs afterwards.
            Paused = __0;
        }

        // SetPause is searched for by name and signature (one bool parameter) across all
        // loaded assemblies.
        private static MethodInfo FindSetPause()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies are skipped, and assemblies or types that fail to enumerate
                // are passed over, so one broken assembly cannot stop the search.
                if (asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch { continue; }
                for (int t = 0; t < types.Length; t++)
                {
                    MethodInfo[] methods;
                    // DeclaredOnly keeps inherited methods from being seen again on every
                    // subclass.
                    try { methods = types[t].GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance); }
                    catch { continue; }
                    for (int i = 0; i < methods.Length; i++)
                    {
                        MethodInfo m = methods[i];
                        if (m.Name != "SetPause") continue;
                        ParameterInfo[] p = m.GetParameters();
                        // The first match wins, in assembly enumeration order; overloads with
                        // other parameters are ignored.
                        if (p.Length == 1 && p[0].ParameterType == typeof(bool)) return m;
                    }
                }
            }
            return null;
        }
    }
}
