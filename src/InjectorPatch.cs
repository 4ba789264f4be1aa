using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    internal static class InjectorPatch
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Only the plain Injector - not Antidote, Med Kit or Bandage, which
                // all share HandItem_Buff. A postfix on Use, identified by the
                // object's name, needs no knowledge of what that method does
                // internally.
                MethodInfo target = AccessTools.Method("HandItem_Buff:Use");
                // If the method is missing, injectors stay unpatched and the rest of the mod
                // carries on.
                if (target == null)
                {
                    WKLog.Warn("Injector: HandItem_Buff.Use not found.");
                    return;
                }

                // The string must match the postfix method's name below.
                MethodInfo postfix = typeof(InjectorPatch)
                    .GetMethod("AfterUse", BindingFlags.NonPublic | BindingFlags.Static);
                harmony.Patch(target, null, new HarmonyMethod(postfix));
                WKLog.Info("Injector: patched HandItem_Buff.Use.");
            }
            catch (Exception ex)
            {
                WKLog.Warn("Injector patch failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes each named infection buff from the player, leaving all other
        /// buffs where they are.
        /// </summary>
        private static void ClearInfections()
        {
            string[] ids =
            {
                "poisoned", "poisonDamage", "poisonStaminaDamage", "poisonDropHands",
                "poisonTimer", "intoxication", "gooped", "gooped_screen"
            };
            ENT_Player player = ENT_Player.GetPlayer();
            if (player == null)
            {
                return;
            }
            int cleared = 0;
            for (int i = 0; i < ids.Length; i++)
            {
                BuffService.Remove(player, ids[i]);
                cleared++;
            }
            WKLog.Info("Infected: injector cleared " + cleared + " infection buff id(s).");
        }

        /// <summary>
        /// Harmony fills the parameter by its name, so it must stay spelled __instance.
        /// </summary>
        private static void AfterUse(object __instance)
        {
            try
            {
                Component component = __instance as Component;
                if (component == null)
                {
                    return;
                }
                string name = component.gameObject.name;
                // Case-insensitive substring, so "Injector(Clone)" matches. Other HandItem_Buff
                // users are ignored here.
                if (name == null || name.ToLowerInvariant().Contains("injector") == false)
                {
                    return;
                }

                // The run timers are told that an injector was given.
                if (RunTimers.Instance != null)
                {
                    // The timers are told of every injector use, whatever the active bindings, and
                    // before any infection is cleared.
                    RunTimers.Instance.OnInjectorUsed();
                }

                // Infected: one injector clears the infection buffs.
                if (BindingState.IsActive("evrovia_infected"))
                {
                    ClearInfections();
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("Injector effect failed: " + ex.Message);
            }
        }
    }
}
