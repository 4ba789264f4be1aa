/*
 * Finds, spawns and restrains three game denizen types through reflection, looking them up by type
 * name instead of referencing them directly. Resolve caches whichever of the named types exist,
 * and Instances / InstancesOf collect their live scene objects from
 * Resources.FindObjectsOfTypeAll, skipping objects that belong to no valid scene. Each Ensure
 * method has its own unscaled-time cooldown, does nothing inside a safe area, and spawns a prefab
 * ahead of the player only when its existence check finds nothing. ActiveLimit and ClampDistance
 * pull live forms back toward the player while distance-limiting bindings are active, and the
 * level helpers read the loader's current level by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using TrinketAndBindingFramework;

namespace BrisaVio
{
    // The game's own Mass (DEN_DeathFloor), Face (DEN_Face) and Hunter (DEN_Hunter).
    internal static class MassForms
    {
        /// <summary>
        /// Lookup names for Resolve; a name that does not resolve is dropped, so _types can hold
        /// fewer than three entries.
        /// </summary>
        private static readonly string[] TypeNames = { "DEN_DeathFloor", "DEN_Face", "DEN_Hunter" };
        /// <summary>
        /// Null until Resolve first runs, then the cached array, which may be empty.
        /// </summary>
        private static Type[] _types;
        /// <summary>
        /// Unscaled time before which EnsureMass returns at once.
        /// </summary>
        private static float _nextMass;
        /// <summary>
        /// Limits the missing-prefab warning in EnsureMass to one log line for the process
        /// lifetime.
        /// </summary>
        private static bool _loggedNoPrefab;

        internal static void Resolve()
        {
            // Resolve works only once; later calls return here even when the first call found no
            // types.
            if (_types != null) return;
            List<Type> found = new List<Type>();
            for (int i = 0; i < TypeNames.Length; i++)
            {
                Type t = AccessTools.TypeByName(TypeNames[i]);
                if (t != null) found.Add(t);
            }
            _types = found.ToArray();
            WKLog.Info("MassForms: resolved " + _types.Length + " mass type(s).");
        }

        internal static List<Component> Instances()
        {
            Resolve();
            List<Component> result = new List<Component>();
            for (int i = 0; i < _types.Length; i++)
            {
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets. Prefab
                // assets have no valid scene, so the check below keeps only objects placed in a
                // loaded scene.
                UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(_types[i]);
                for (int j = 0; j < objects.Length; j++)
                {
                    Component c = objects[j] as Component;
                    if (c == null) continue;
                    if (!c.gameObject.scene.IsValid()) continue;
                    result.Add(c);
                }
            }
            return result;
        }

        // Exact type only.
        internal static List<Component> InstancesOf(string typeName)
        {
            // The lookup below goes by name directly, so Resolve only primes the shared cache here
            // and does not affect the result.
            Resolve();
            Type t = AccessTools.TypeByName(typeName);
            List<Component> result = new List<Component>();
            // An unknown name yields an empty list, which EnsureFace and EnsureHunter treat as
            // "none alive" before trying to spawn.
            if (t == null) return result;
            UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(t);
            for (int j = 0; j < objects.Length; j++)
            {
                Component c = objects[j] as Component;
                if (c == null) continue;
                if (!c.gameObject.scene.IsValid()) continue;
                result.Add(c);
            }
            return result;
        }

        /// <summary>
        /// Cooldown for Face spawns, the same pattern as _nextMass.
        /// </summary>
        private static float _nextFace;

        internal static void EnsureFace(ENT_Player player)
        {
            if (player == null || Time.unscaledTime < _nextFace || InSafeArea()) return;
            // The cooldown is armed before the existence check, so a call that finds a Face
            // already present still waits the full 10 s before checking again.
            _nextFace = Time.unscaledTime + 10f;
            if (InstancesOf("DEN_Face").Count > 0) return;
            GameObject prefab = FindDenizenPrefab("face");
            if (prefab == null) { WKLog.Warn("MassForms: no face prefab in the denizen database."); return; }
            // The point is 12 m along the player's forward and 2 m up, with no ground probe,
            // unlike ClampDistance.
            Vector3 pos = player.transform.position + player.transform.forward * 12f + Vector3.up * 2f;
            UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            WKLog.Info("MassForms: spawned " + prefab.name + " 12m ahead (Face To Face).");
        }

        /// <summary>
        /// Cooldown for Hunter spawns, the same pattern as _nextFace.
        /// </summary>
        private static float _nextHunter;

        internal static void EnsureHunter(ENT_Player player)
        {
            if (player == null || Time.unscaledTime < _nextHunter || InSafeArea()) return;
            _nextHunter = Time.unscaledTime + 10f;
            if (InstancesOf("DEN_Hunter").Count > 0) return;
            GameObject prefab = FindDenizenPrefab("hunter");
            if (prefab == null) { WKLog.Warn("MassForms: no hunter prefab in the denizen database."); return; }
            Vector3 pos = player.transform.position + player.transform.forward * 14f + Vector3.up * 2f;
            UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            WKLog.Info("MassForms: spawned " + prefab.name + " 14m ahead (Trinity).");
        }

        // The Mass kills on contact, so it is never spawned in a safe area.
        internal static void EnsureMass(ENT_Player player)
        {
            if (player == null || Time.unscaledTime < _nextMass || InSafeArea()) return;
            // Mass uses a 5 s cooldown, half that of Face and Hunter.
            _nextMass = Time.unscaledTime + 5f;
            // Instances() counts all three resolved types, so a live Face or Hunter also blocks a
            // Mass spawn.
            if (Instances().Count > 0) return;
            GameObject prefab = FindDenizenPrefab("deathfloor");
            // Tries "deathfloor" first and uses "mass" only as a fallback fragment.
            if (prefab == null) prefab = FindDenizenPrefab("mass");
            if (prefab == null)
            {
                if (!_loggedNoPrefab) { _loggedNoPrefab = true; WKLog.Warn("MassForms: no mass prefab in the denizen database."); }
                return;
            }
            Vector3 pos = player.transform.position + player.transform.forward * 18f + Vector3.up * 2f;
            UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
            WKLog.Info("MassForms: spawned " + prefab.name + " 18m ahead (mass bindings active).");
        }

        // Match on the prefab's own name.
        internal static GameObject FindDenizenPrefab(string contains)
        {
            // The first pass searches the framework's denizen list. Any exception is swallowed so
            // that the second pass still runs.
            try
            {
                var list = VanillaAssets.Denizens();
                if (list == null) return null;
                for (int i = 0; i < list.Count; i++)
                {
                    GameObject go = VanillaAssets.AsGameObject(list[i]);
                    if (go == null) continue;
                    // The match is a case-insensitive substring and the first hit wins, so list
                    // order decides between several matching names. Callers must pass lowercase
                    // fragments, because an uppercase fragment can never match.
                    string low = go.name.ToLowerInvariant();
                    if (low.Contains(contains)) return go;
                }
            }
            catch { }
            // Loaded prefabs outside any scene. A character prefab is told by its Denizen component.
            try
            {
                UnityEngine.Object[] found = Resources.FindObjectsOfTypeAll(typeof(GameObject));
                for (int i = 0; i < found.Length; i++)
                {
                    GameObject go = found[i] as GameObject;
                    // Keeps only objects outside any scene, meaning assets and not spawned copies.
                    if (go == null || go.scene.IsValid()) continue;
                    string low = go.name.ToLowerInvariant();
                    if (!low.Contains(contains)) continue;
                    // The search includes inactive children, so a prefab whose Denizen component
                    // sits on a disabled child still qualifies.
                    if (go.GetComponentInChildren(typeof(Denizen), true) == null) continue;
                    WKLog.Info("MassForms: '" + contains + "' resolved from loaded prefab " + go.name + ".");
                    return go;
                }
            }
            catch { }
            return null;
        }

        // The smallest distance limit any checked mass binding sets; -1 when none are active.
        internal static float ActiveLimit()
        {
            // MaxValue serves as the "no binding" sentinel. For example, with face_to_face and
            // trinity active the result is min(30, 20) = 20; with none active it is -1.
            float limit = float.MaxValue;
            if (BindingState.IsActive("evrovia_face_to_face")) limit = Mathf.Min(limit, 30f);
            if (BindingState.IsActive("evrovia_run_away")) limit = Mathf.Min(limit, 25f);
            if (BindingState.IsActive("evrovia_trinity")) limit = Mathf.Min(limit, 20f);
            return limit == float.MaxValue ? -1f : limit;
        }

        /// <summary>
        /// Moves each live form that lies farther than the limit onto a circle of that radius
        /// around the player, keeping its bearing. For example, with a limit of 20 and a form 50 m
        /// away horizontally, the form is placed 20 m out in the same direction and then dropped to
        /// the ground.
        /// </summary>
        internal static void ClampDistance(ENT_Player player)
        {
            float limit = ActiveLimit();
            if (limit < 0f || player == null) return;
            List<Component> instances = Instances();
            for (int i = 0; i < instances.Count; i++)
            {
                Component c = instances[i];
                Vector3 offset = c.transform.position - player.transform.position;
                // Height is ignored, so a form directly above or below the player counts as close.
                offset.y = 0f;
                float d = offset.magnitude;
                // The 0.01 test guards the division by d on the next line.
                if (d <= limit || d < 0.01f) continue;
                Vector3 pos = player.transform.position + offset / d * limit;
                pos.y += 2f;
                RaycastHit hit;
                // The ray starts 2 m above the target and reaches 20 m down, ignoring triggers. On
                // a miss the form keeps the raised point.
                if (Physics.Raycast(pos, Vector3.down, out hit, 20f, -1, QueryTriggerInteraction.Ignore))
                    pos = hit.point + Vector3.up * 0.2f;
                c.transform.position = pos;
                WKLog.Info("Mass " + c.GetType().Name + " pulled back to " + limit + "m (was " + d.ToString("0") + "m).");
            }
        }

        // Turns the form's movement behaviours off (or back on).
        internal static void SetPaused(Component form, bool paused)
        {
            // Matches behaviours by type-name substrings, including those on inactive children.
            // The DEN_Face component itself is switched off as a whole.
            if (form == null) return;
            MonoBehaviour[] behaviours = form.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b == null) continue;
                string name = b.GetType().Name;
                if (name.Contains("Movement") || name.Contains("Navigation") || name.Contains("Steering") || name == "DEN_Face")
                    b.enabled = !paused;
            }
        }

        // The loader's current level, or the level it wraps when it carries no levelName / safeArea itself.
        private static object CurrentLevel()
        {
            try
            {
                Type loaderType = AccessTools.TypeByName("WorldLoader");
                if (loaderType == null) return null;
                // Reads WorldLoader's static instance field of any visibility; without it, there
                // is no current level.
                FieldInfo instanceField = loaderType.GetField("instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                object loader = instanceField == null ? null : instanceField.GetValue(null);
                if (loader == null) return null;
                MethodInfo getCurrent = loaderType.GetMethod("GetCurrentLevel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object current = getCurrent == null ? null : getCurrent.Invoke(loader, null);
                if (current == null) return null;
                Type type = current.GetType();
                // An object that carries levelName or safeArea counts as the level itself.
                // Otherwise GetLevel is tried, and its null result falls back to the object
                // itself.
                if (type.GetField("levelName") != null || type.GetField("safeArea") != null) return current;
                MethodInfo getLevel = type.GetMethod("GetLevel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object level = getLevel == null ? null : getLevel.Invoke(current, null);
                return level ?? current;
            }
            catch { return null; }
        }

        internal static bool InSafeArea()
        {
            object level = CurrentLevel();
            // An unreadable level reads as "not safe", so spawning stays allowed.
            if (level == null) return false;
            try
            {
                Type type = level.GetType();
                FieldInfo safe = type.GetField("safeArea");
                // A true bool safeArea field decides the result outright; otherwise the level name
                // is tested.
                if (safe != null && safe.FieldType == typeof(bool) && (bool)safe.GetValue(level)) return true;
                FieldInfo nameField = type.GetField("levelName");
                string name = nameField == null ? null : nameField.GetValue(level) as string;
                if (string.IsNullOrEmpty(name)) return false;
                string low = name.ToLowerInvariant();
                // Matches are lowercase substrings, so a name such as "Breakroom_02" counts as
                // safe.
                return low.Contains("abyss") || low.Contains("interlude") || low.Contains("breakroom")
                    || low.Contains("safearea") || low.Contains("_safe");
            }
            catch { return false; }
        }

        internal static string CurrentLevelName()
        {
            object level = CurrentLevel();
            if (level == null) return null;
            try
            {
                FieldInfo nameField = level.GetType().GetField("levelName");
                return nameField == null ? null : nameField.GetValue(level) as string;
            }
            catch { return null; }
        }

        internal static bool InBreakroom()
        {
            string name = CurrentLevelName();
            // Tests for the shorter "break", which is broader than the "breakroom" test in
            // InSafeArea.
            return name != null && name.ToLowerInvariant().Contains("break");
        }
    }
}
