/*
 * Kills the player through reflection on GameEntity.Kill when any of four hooked game methods
 * reports a Fragile trigger while the evrovia_fragile binding is active. Apply installs Harmony
 * prefixes or postfixes on the heater, event-zone, mother and level-spawn methods. Each handler
 * checks Active, inspects the patched instance and funnels into Kill. Kill lets at most one
 * attempt through per frame, so several triggers landing together produce a single death.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // Scripted deaths for "Fragile": the player is killed through the
    // game's own Kill method when one of the hooked events happens.
    internal static class FragileScriptedDeathPatch
    {
        /// <summary>
        /// The frame of the last scripted death; later triggers in that same frame return early
        /// from Kill.
        /// </summary>
        static int _killedThisFrame = -1;

        /// <summary>
        /// Each patch is tried on its own, so a missing target only disables its own trigger.
        /// OnSpawn is patched inline rather than through TryPatch, and always as a postfix.
        /// </summary>
        internal static void Apply(Harmony harmony)
        {
            TryPatch(harmony, "UT_Heater:FixedUpdate", "AfterHeater");
            TryPatch(harmony, "UT_EventZone:OnTriggerEnter", "BeforeZoneEnter");
            TryPatch(harmony, "DEN_Mother:KillPlayer", "BeforeMotherKill");
            // Hot-zone levels kill the player as soon as they are loaded.
            try
            {
                MethodInfo onSpawn = AccessTools.Method("M_Level:OnSpawn");
                if (onSpawn != null)
                {
                    MethodInfo post = typeof(FragileScriptedDeathPatch)
                        .GetMethod("AfterLevelSpawn", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(onSpawn, postfix: new HarmonyMethod(post));
                    WKLog.Info("Fragile: patched M_Level.OnSpawn (hot zone / shortcut death).");
                }
            }
            catch (Exception e)
            {
                WKLog.Warn("Fragile: M_Level.OnSpawn patch failed: " + e.Message);
            }
        }

        // On level load, if the loaded level is a hot zone, the player
        // is killed then.
        static void AfterLevelSpawn(object __instance)
        {
            if (!Active() || __instance == null) return;
            try
            {
                FieldInfo lvlF = __instance.GetType().GetField("levelName", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // The levelName field is read when it exists; otherwise the instance's ToString is
                // used. A null field value becomes an empty string, which matches nothing.
                // Example: "M3_HotZone" lowercases to "m3_hotzone", contains "hotzone", and kills.
                string level = lvlF == null ? __instance.ToString().ToLowerInvariant()
                    : ((lvlF.GetValue(__instance) as string) ?? string.Empty).ToLowerInvariant();
                bool hotZone = level.Contains("hotzone") || level.Contains("hot zone");
                if (hotZone) Kill("level " + level);
            }
            catch
            {
            }
        }

        static void TryPatch(Harmony harmony, string target, string handlerName)
        {
            try
            {
                MethodInfo original = AccessTools.Method(target);
                if (original == null)
                {
                    WKLog.Warn("Fragile: " + target + " not found.");
                    return;
                }
                HarmonyMethod handler = new HarmonyMethod(typeof(FragileScriptedDeathPatch).GetMethod(handlerName,
                    BindingFlags.Static | BindingFlags.NonPublic));
                // Zone entry and the mother's kill are hooked as prefixes, running before the
                // game's method; every other handler name, here only AfterHeater, is attached as a
                // postfix.
                if (handlerName == "BeforeZoneEnter" || handlerName == "BeforeMotherKill")
                    harmony.Patch(original, prefix: handler);
                else
                    harmony.Patch(original, postfix: handler);
                WKLog.Info("Fragile: patched " + target + ".");
            }
            catch (Exception e)
            {
                WKLog.Warn("Fragile patch " + target + " failed: " + e.Message);
            }
        }

        static bool Active()
        {
            return BindingState.IsActive("evrovia_fragile");
        }

        static void Kill(string source)
        {
            // The frame is recorded before the kill is attempted, so even a failed or player-less
            // attempt blocks further triggers for the rest of that frame; the initial -1 never
            // equals a frame count.
            if (_killedThisFrame == Time.frameCount) return;
            _killedThisFrame = Time.frameCount;
            try
            {
                ENT_Player player = ENT_Player.GetPlayer();
                if (player == null) return;
                // The Kill(string) overload is preferred and always receives "fragile"; the source
                // argument only appears in the log. Without that overload the parameterless lookup
                // is used.
                MethodInfo killWithSource = typeof(GameEntity).GetMethod("Kill", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new System.Type[] { typeof(string) }, null);
                if (killWithSource != null)
                    killWithSource.Invoke(player, new object[] { "fragile" });
                else
                {
                    MethodInfo plainKill = typeof(GameEntity).GetMethod("Kill", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (plainKill != null) plainKill.Invoke(player, null);
                }
                WKLog.Info("Fragile: scripted death triggered (" + source + ").");
            }
            catch (Exception e)
            {
                WKLog.Warn("Fragile kill failed: " + e.Message);
            }
        }

        // "Killed when hurt by something in the hot zone": the heater's
        // FixedUpdate only counts while it has a player.
        static void AfterHeater(object __instance)
        {
            if (!Active() || __instance == null) return;
            try
            {
                // The heater's FixedUpdate runs every physics step, so while its player field is
                // set Kill is called repeatedly; only the per-frame guard limits this to one
                // attempt per frame.
                FieldInfo playerF = __instance.GetType().GetField("player", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (playerF != null && playerF.GetValue(__instance) != null)
                    Kill("hot zone");
            }
            catch
            {
            }
        }

        // Stepping into a failure / ascend / hot zone event zone kills
        // the player.
        static void BeforeZoneEnter(object __instance)
        {
            if (!Active() || __instance == null) return;
            try
            {
                Component c = __instance as Component;
                if (c == null) return;
                // Names are lowercased before matching, so an object named "Ascend_Trigger"
                // matches through "ascend"; the log keeps the original name.
                string name = c.gameObject.name.ToLowerInvariant();
                if (name.Contains("failure") || name.Contains("ascend") || name.Contains("hotzone") ||
                    name.Contains("hot zone"))
                    Kill("zone " + c.gameObject.name);
            }
            catch
            {
            }
        }

        // DEN_Mother:KillPlayer is taken over by the scripted death.
        static void BeforeMotherKill()
        {
            if (Active())
                Kill("mother");
        }
    }
}
