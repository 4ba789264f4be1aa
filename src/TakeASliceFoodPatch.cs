using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Stacking mass speed as the player eats. The brake is the vanilla breakroom mechanic:
    // entering the breakroom removes the speed bonus from the mass forms and restarts the count.
    internal static class TakeASliceFoodPatch
    {
        /// <summary>
        /// Food used since the last breakroom entry or Reset. It sets the size of the bonus.
        /// </summary>
        private static int _foodEaten;
        /// <summary>
        /// Last breakroom state seen. Keeping it makes the reset fire once on entry, not on every
        /// tick spent inside.
        /// </summary>
        private static bool _wasInBreakroom;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo target = AccessTools.Method("HandItem_Food:Use");
                if (target == null)
                {
                    WKLog.Warn("TakeASlice: HandItem_Food.Use not found.");
                    return;
                }
                MethodInfo replacement = typeof(TakeASliceFoodPatch).GetMethod(
                    "AfterUse",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, postfix: new HarmonyMethod(replacement));
                WKLog.Info("TakeASlice: patched HandItem_Food.Use.");
            }
            catch (Exception exception)
            {
                WKLog.Warn("TakeASlice patch failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Clears both fields, so the next run counts from zero and starts out treated as outside
        /// the breakroom.
        /// </summary>
        internal static void Reset()
        {
            _foodEaten = 0;
            _wasInBreakroom = false;
        }

        // Breakroom check. On entering the breakroom, the mass forms' speed bonus is removed
        // and the food count starts over.
        internal static void TickBreakroom()
        {
            if (!BindingState.IsActive("evrovia_take_a_slice"))
            {
                return;
            }
            bool inBreakroom = MassForms.InBreakroom();
            // Only a change of state acts. Leaving the breakroom just records the new state.
            if (inBreakroom == _wasInBreakroom)
            {
                return;
            }
            _wasInBreakroom = inBreakroom;
            if (!inBreakroom)
            {
                return;
            }
            int count = 0;
            List<Component> instances = MassForms.Instances();
            for (int index = 0; index < instances.Count; index++)
            {
                GameEntity entity = instances[index] as GameEntity;
                if (entity != null)
                {
                    // Only the GameEntity forms returned by MassForms.Instances are cleared here.
                    BuffService.Remove(entity, "evrovia_take_a_slice_food");
                    count++;
                }
            }
            _foodEaten = 0;
            WKLog.Info("Take A Slice: breakroom entered, mass speed reset on " + count + " form(s).");
        }

        private static void AfterUse(object __instance)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_take_a_slice"))
                {
                    return;
                }
                _foodEaten++;
                // step is the total bonus, not an increment: the third food gives 0.03. It is
                // applied under a single buff id each time.
                float step = 0.01f * _foodEaten;

                int count = 0;
                // The mass forms in the scene, the same set that a breakroom entry clears; prefab
                // assets are left out, or every later spawn (and later run) would inherit the bonus.
                List<Component> instances = MassForms.Instances();
                for (int index = 0; index < instances.Count; index++)
                {
                    GameEntity entity = instances[index] as GameEntity;
                    if (entity == null)
                    {
                        continue;
                    }
                    string lowered = entity.gameObject.name.ToLowerInvariant();
                    // Matching is by substring of the lowercased object name, so a mass form whose
                    // name contains one of these words receives the bonus.
                    if (lowered.Contains("mass") || lowered.Contains("deathfloor") || lowered.Contains("face") || lowered.Contains("hunter"))
                    {
                        // The long duration keeps the bonus in place until a breakroom entry
                        // removes it.
                        BuffService.Apply(entity, "evrovia_take_a_slice_food", new[] { "massSpeedMult" }, new[] { step }, 99999f);
                        count++;
                    }
                }
                WKLog.Info(
                    "Take A Slice: food #" + _foodEaten + ", massSpeedMult +" + step
                    + " on " + count + " mass entity(ies).");
            }
            catch (Exception exception)
            {
                WKLog.Warn("TakeASlice failed: " + exception.Message);
            }
        }
    }
}
