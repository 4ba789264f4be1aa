/*
 * ManualSpawn drops a prefab at a random ground point near the player. MassAuraPatch cancels
 * damage to denizens within 5 units of any Mass instance while its binding is active. Apply
 * attaches BeforeDamage as a Harmony prefix, falling back from Denizen.Damage to
 * GameEntity.Damage. When the prefix returns false, Harmony skips the original method. On an
 * exception the spawn returns null and the prefix lets the damage through.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    internal static class ManualSpawn
    {
        // Drop a prefab a few metres above a random point near the player and
        // snap it to the ground. Purely physical - no level logic is touched.
        internal static GameObject NearPlayer(GameObject prefab, ENT_Player player, float radius, string owner)
        {
            if (prefab == null || player == null) return null;
            try
            {
                Vector3 offset = UnityEngine.Random.insideUnitSphere * radius;
                // Zeroing y keeps only the horizontal offset, so a radius of 6 lands within 6
                // units of the player on the ground plane.
                offset.y = 0f;
                Vector3 origin = player.transform.position + offset;
                origin.y += 4f;
                RaycastHit h;
                // The ray starts 4 units up, reaches 30 units down, hits every layer and ignores
                // triggers. On a miss the prefab is placed at that raised origin.
                if (Physics.Raycast(origin, Vector3.down, out h, 30f, -1, QueryTriggerInteraction.Ignore))
                    origin = h.point + Vector3.up * 0.2f;
                GameObject spawned = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
                WKLog.Info(owner + ": spawned " + prefab.name + " near the player.");
                return spawned;
            }
            catch (Exception ex)
            {
                WKLog.Warn(owner + ": spawn failed: " + ex.Message);
                return null;
            }
        }
    }

    internal static class MassAuraPatch
    {
        // Beard of Mass: no denizen within 5m of the Mass can take damage. The
        // Denizen damage entry is prefixed and skipped when the victim stands
        // in the aura.
        private static MethodInfo _massTarget;
        /// <summary>
        /// Next unscaled time at which the aura message may be logged again, limiting it to once
        /// per 5 seconds.
        /// </summary>
        private static float _nextLog;

        internal static void Apply(Harmony harmony)
        {
            try
            {
                MethodInfo target = AccessTools.Method("Denizen:Damage");
                if (target == null) target = AccessTools.Method("GameEntity:Damage");
                if (target == null)
                {
                    WKLog.Warn("Run Away: damage entry point not found.");
                    return;
                }
                MethodInfo before = typeof(MassAuraPatch).GetMethod("BeforeDamage",
                    BindingFlags.Static | BindingFlags.NonPublic);
                harmony.Patch(target, prefix: new HarmonyMethod(before));
                WKLog.Info("Run Away: patched " + target.DeclaringType.Name + ".Damage for the 5m aura.");
            }
            catch (Exception ex) { WKLog.Warn("Run Away patch failed: " + ex.Message); }
        }

        private static bool BeforeDamage(object __instance)
        {
            try
            {
                if (!BindingState.IsActive("evrovia_run_away")) return true;
                Component victim = __instance as Component;
                // Objects outside a valid scene take damage normally.
                if (victim == null || !victim.gameObject.scene.IsValid()) return true;
                Type denizenType = AccessTools.TypeByName("Denizen");
                // Under the GameEntity fallback, non-denizen entities reach this check and are
                // left alone.
                if (denizenType == null || victim.GetComponent(denizenType) == null) return true;

                List<Component> masses = MassForms.Instances();
                for (int i = 0; i < masses.Count; i++)
                {
                    // Uses straight 3D distance, inclusive: a denizen 5.0 units away, even
                    // straight above the Mass, is protected.
                    if (Vector3.Distance(victim.transform.position, masses[i].transform.position) <= 5f)
                    {
                        // Unscaled time keeps the throttle running while the game's time scale is
                        // slowed or zero.
                        if (Time.unscaledTime > _nextLog)
                        {
                            _nextLog = Time.unscaledTime + 5f;
                            WKLog.Info("Run Away: " + victim.name + " is invincible inside the Mass aura.");
                        }
                        return false; // skip the damage
                    }
                }
            }
            catch { }
            return true;
        }
    }
}
