/*
 * Turns ordinary handholds into the game's icy variant while the evrovia_nerotmesis binding is
 * active. Apply puts a postfix on CL_Handhold.Initialize, so each handhold that initialises passes
 * through AfterInitialize. AfterInitialize adds a CL_Handhold_Icy component, overrides four of its
 * float fields by reflection and tints the handhold's renderer blue. The binding is checked on
 * each call, so switching it only affects handholds initialised afterwards.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // evrovia_nerotmesis: after vanilla CL_Handhold.Initialize, add CL_Handhold_Icy so the
    // handholds become the icy, slippery variant.
    internal static class NerotmesisPatch
    {
        /// <summary>
        /// Set after the first successful conversion so the info message is logged once rather than
        /// once per handhold.
        /// </summary>
        private static bool _logged;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Looked up by name; if the game has no such method the patch is skipped with a
                // warning and AfterInitialize never runs.
                MethodInfo init = AccessTools.Method("CL_Handhold:Initialize");
                if (init == null) { WKLog.Warn("Nerotmesis: CL_Handhold.Initialize not found."); return; }
                MethodInfo post = typeof(NerotmesisPatch).GetMethod("AfterInitialize", BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(init, postfix: new HarmonyMethod(post));
                WKLog.Info("Nerotmesis: patched CL_Handhold.Initialize (icy handholds).");
            }
            catch (Exception ex) { WKLog.Warn("Nerotmesis patch failed: " + ex.Message); }
        }

        private static void AfterInitialize(object __instance)
        {
            try
            {
                // Checked on every call rather than at patch time, so handholds initialised while
                // the binding is off stay untouched.
                if (!BindingState.IsActive("evrovia_nerotmesis") || __instance == null) return;
                Component c = __instance as Component;
                if (c == null) return;

                Type iceType = AccessTools.TypeByName("CL_Handhold_Icy");
                if (iceType == null) { WKLog.Warn("Nerotmesis: CL_Handhold_Icy not found."); return; }
                // Prevents stacking a second icy component if Initialize runs again on the same
                // handhold.
                if (c.GetComponent(iceType) != null) return;

                Component ice = c.gameObject.AddComponent(iceType);
                if (ice == null) return;
                // Nerotmesis tuning: the blue handholds let go again instead of being permanent.
                SetFloat(ice, iceType, "maxHoldTime", 3.5f);
                SetFloat(ice, iceType, "slipSpeed", 1.2f);
                SetFloat(ice, iceType, "handShakeHoldTime", 1.5f);
                SetFloat(ice, iceType, "handShakeAmount", 0.06f);

                TintBlue(c);

                if (!_logged)
                {
                    _logged = true;
                    WKLog.Info("Nerotmesis: handholds converted to the icy (blue, slippery) variant.");
                }
            }
            catch (Exception ex) { WKLog.Warn("Nerotmesis apply failed: " + ex.Message); }
        }

        // Recolour the handhold's material pale blue, through _Color or, if the shader lacks it,
        // _BaseColor.
        private static void TintBlue(Component handhold)
        {
            try
            {
                // Only the first renderer found on the handhold or its children is tinted; reading
                // material gives that renderer its own material instance, so other objects sharing
                // the material keep their colour.
                Renderer r = handhold.GetComponentInChildren<Renderer>();
                if (r == null) return;
                Material m = r.material;
                if (m == null) return;
                Color blue = new Color(0.45f, 0.75f, 1f);
                if (m.HasProperty("_Color")) m.SetColor("_Color", blue);
                else if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", blue);
            }
            catch { }
        }

        private static void SetFloat(object target, Type type, string name, float value)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Fields that are missing or not of type float are skipped silently, leaving the
            // component's own value in place.
            if (f != null && f.FieldType == typeof(float)) f.SetValue(target, value);
        }
    }
}
