/*
 * Adds a Harmony postfix to CL_Handhold.Initialize that rewrites each handhold after it
 * initializes, while the evrovia_unstable binding is active. The postfix sets the color type to
 * the enum's value 1, clears secure, scales dragMult, strainRate and velocityMult, swaps the
 * material, and attaches a configured CL_Handhold_Breakable component. Game types are reached by
 * name, and fields are set through helpers that skip a missing or differently typed field, so a
 * renamed field drops only that one change. Exceptions inside the postfix are caught and logged,
 * so they do not escape into Initialize.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Unstable: every handhold becomes the breakable variant. Applied after
    // CL_Handhold.Initialize runs.
    internal static class UnstablePatch
    {
        /// <summary>
        /// Limits the success message to the first handhold changed. Nothing in this class resets
        /// it.
        /// </summary>
        private static bool _logged;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo target = AccessTools.Method("CL_Handhold:Initialize");
                if (target == null)
                {
                    WKLog.Warn("Unstable: CL_Handhold.Initialize not found.");
                    return;
                }
                MethodInfo replacement = typeof(UnstablePatch).GetMethod(
                    "AfterInitialize",
                    BindingFlags.Static | BindingFlags.NonPublic);
                // Because this is a postfix, the changes below overwrite whatever Initialize has
                // just set instead of being overwritten by it.
                harmony.Patch(target, postfix: new HarmonyMethod(replacement));
                WKLog.Info("Unstable: patched CL_Handhold.Initialize.");
            }
            catch (Exception exception)
            {
                WKLog.Warn("Unstable patch failed: " + exception.Message);
            }
        }

        private static void AfterInitialize(object __instance)
        {
            try
            {
                // The binding is checked at each handhold's initialization, so a handhold
                // initialized while the binding was off keeps its vanilla state.
                if (!BindingState.IsActive("evrovia_unstable") || __instance == null)
                {
                    return;
                }
                Type type = __instance.GetType();

                FieldInfo colorField = type.GetField("handholdColorType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (colorField != null && colorField.FieldType.IsEnum)
                {
                    // Enum.ToObject makes a value of the field's own enum type from the raw 1.
                    // This must run before ApplyYellowMaterial, which reads the field back to
                    // choose the material.
                    colorField.SetValue(__instance, Enum.ToObject(colorField.FieldType, 1));
                }

                SetBool(__instance, type, "secure", false);
                // Multiply scales the current value: a dragMult of 1.0 becomes 1.4, and a second
                // run on the same handhold would give 1.96.
                Multiply(__instance, type, "dragMult", 1.4f);
                Multiply(__instance, type, "strainRate", 1.4f);
                Multiply(__instance, type, "velocityMult", 1.2f);
                ApplyYellowMaterial(__instance, type);
                // AddBreakable returns early when the GameObject already has the component, so a
                // repeated Initialize does not stack breakable components.
                AddBreakable(__instance, type);

                if (!_logged)
                {
                    _logged = true;
                    WKLog.Info("Unstable: handholds switched to the breakable variant.");
                }
            }
            catch (Exception exception)
            {
                WKLog.Warn("Unstable apply failed: " + exception.Message);
            }
        }

        // Swaps the handhold's renderer to the shared material that matches its color type.
        private static void ApplyYellowMaterial(object handhold, Type type)
        {
            // Calls GetSharedHandholdMaterial with the renderer's current shared material and the
            // color type just written, and puts the result on the renderer. A null result keeps
            // the old material.
            try
            {
                FieldInfo rendererField = type.GetField("handholdRenderer", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                FieldInfo colorField = type.GetField("handholdColorType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Renderer renderer = rendererField == null ? null : rendererField.GetValue(handhold) as Renderer;
                if (renderer == null || colorField == null)
                {
                    return;
                }
                // FXManager and its method are looked up by name. If either is missing, the
                // handhold's look is unchanged, and the empty catch keeps a material failure from
                // blocking AddBreakable.
                Type fxManager = AccessTools.TypeByName("FXManager");
                MethodInfo material = fxManager == null ? null : fxManager.GetMethod(
                    "GetSharedHandholdMaterial",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (material == null)
                {
                    return;
                }
                object swapped = material.Invoke(null, new object[] { renderer.sharedMaterial, colorField.GetValue(handhold) });
                if (swapped != null)
                {
                    renderer.material = swapped as Material;
                }
            }
            catch
            {
            }
        }

        private static void AddBreakable(object handhold, Type handholdType)
        {
            try
            {
                // Only a handhold that is a Unity Component has a GameObject to attach to;
                // anything else is skipped.
                Component component = handhold as Component;
                if (component == null)
                {
                    return;
                }
                Type breakableType = AccessTools.TypeByName("CL_Handhold_Breakable");
                if (breakableType == null)
                {
                    WKLog.Warn("Unstable: CL_Handhold_Breakable not found.");
                    return;
                }
                // One breakable per GameObject: an existing one, whether added by the game or by
                // an earlier call, keeps its own settings.
                if (component.GetComponent(breakableType) != null)
                {
                    return;
                }
                Component breakable = component.gameObject.AddComponent(breakableType);
                if (breakable == null)
                {
                    return;
                }
                // Each value is written only if the field exists with exactly that type. A
                // maxHoldTime declared as double, for example, would be skipped and keep its
                // default.
                SetFloat(breakable, breakableType, "maxHoldTime", 6f);
                SetBool(breakable, breakableType, "useTotalHoldTime", true);
                SetBool(breakable, breakableType, "drainTotalHoldTime", true);
                SetFloat(breakable, breakableType, "slipSpeed", 1.2f);
                SetFloat(breakable, breakableType, "handShakeHoldTime", 2f);
                SetFloat(breakable, breakableType, "handShakeAmount", 0.05f);
                SetFloat(breakable, breakableType, "holdShakeAmount", 0.03f);
                SetFloat(breakable, breakableType, "holdShakeRate", 1f);
                SetBool(breakable, breakableType, "hideOnBreak", true);
            }
            catch (Exception exception)
            {
                WKLog.Warn("Unstable breakable failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Each helper looks up an instance field of any access level on the given type and writes
        /// only when the field's type matches exactly, so a missing or retyped field is skipped
        /// without error.
        /// </summary>
        private static void SetFloat(object target, Type type, string name, float value)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null && field.FieldType == typeof(float))
            {
                field.SetValue(target, value);
            }
        }

        private static void SetBool(object target, Type type, string name, bool value)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null && field.FieldType == typeof(bool))
            {
                field.SetValue(target, value);
            }
        }

        private static void Multiply(object target, Type type, string name, float factor)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null && field.FieldType == typeof(float))
            {
                // Reads and then writes the field: a current 0.5 with factor 1.4 becomes 0.7.
                field.SetValue(target, ((float)field.GetValue(target)) * factor);
            }
        }
    }
}
