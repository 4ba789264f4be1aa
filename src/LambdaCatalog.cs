/*
 * Builds a pool of denizen prefabs tied to levels whose names contain "hotzone" or "trough". The
 * key is the short runtime class name of each Denizen component seen. Names come from level
 * assets, Addressables keys, levels already loaded, Start hooks on live denizens and background
 * loads. TypeNames holds those names, and Prefabs holds the prefab GameObjects that carry them.
 * Build runs once behind _built unless RefreshIfEmpty resets it. Get and Count also call
 * ResolveMissingPrefabs, which adds vanilla denizen prefabs for names learned later from scene
 * instances. Failures are caught, so a failed lookup only leaves the pool smaller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    internal static class LambdaCatalog
    {
        /// <summary>
        /// Holds prefab assets only, never scene instances, with no duplicates; Get hands out this
        /// live list rather than a copy.
        /// </summary>
        private static readonly List<GameObject> Prefabs = new List<GameObject>();
        /// <summary>
        /// Short class names without namespace; once a name is here, Record ignores any further
        /// component of that type.
        /// </summary>
        private static readonly HashSet<string> TypeNames = new HashSet<string>();
        private static bool _built;
        private static int _levelHits;

        internal static List<GameObject> Get()
        {
            if (!_built) Build();
            ResolveMissingPrefabs();
            return Prefabs;
        }

        // Retry the vanilla-first build when it came up empty.
        internal static void RefreshIfEmpty()
        {
            if (Prefabs.Count > 0) return;
            _built = false;
            Build();
        }

        /// <summary>
        /// Unlike IsLambda, this answers false while no type names are known yet.
        /// </summary>
        internal static bool ContainsPrefab(GameObject prefab)
        {
            if (prefab == null || TypeNames.Count == 0) return false;
            try
            {
                Type denizenType = AccessTools.TypeByName("Denizen");
                if (denizenType == null) return false;
                // The search includes inactive children, so a denizen disabled inside the prefab
                // still counts.
                Component[] all = prefab.GetComponentsInChildren(denizenType, true);
                for (int i = 0; i < all.Length; i++)
                {
                    if (all[i] != null && TypeNames.Contains(all[i].GetType().Name)) return true;
                }
            }
            catch { }
            return false;
        }

        internal static bool IsLambda(object denizen)
        {
            if (denizen == null) return false;
            // IsLambda builds the catalog but does not run ResolveMissingPrefabs.
            if (!_built) Build();
            if (TypeNames.Count == 0) return true; // scan isn't ready yet: allow any Denizen
            return TypeNames.Contains(denizen.GetType().Name);
        }

        internal static int Count
        {
            // Reading Count has side effects: it may build the catalog and scans the vanilla
            // denizen list, which also happens in the log lines that print it.
            get { if (!_built) Build(); ResolveMissingPrefabs(); return Prefabs.Count; }
        }

        internal static void ObserveLevel(string levelName)
        {
            if (string.IsNullOrEmpty(levelName)) return;
            string lower = levelName.ToLowerInvariant();
            if (!lower.Contains("hotzone") && !lower.Contains("trough")) return;
            _levelHits++;
            try
            {
                Type denizenType = AccessTools.TypeByName("Denizen");
                if (denizenType == null) return;
                // Finds only Denizen objects currently loaded in scenes. Their names go straight
                // into TypeNames without Record, so ResolveMissingPrefabs (run here through Count)
                // must supply the matching prefabs.
                UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(denizenType);
                int added = 0;
                for (int i = 0; i < all.Length; i++)
                {
                    Component c = all[i] as Component;
                    if (c == null) continue;
                    // HashSet.Add returns false for names already known, so added counts only
                    // newly seen types.
                    if (TypeNames.Add(c.GetType().Name)) { added++; }
                }
                WKLog.Info("Lambda: observed level " + levelName + " (" + all.Length + " denizen(s), " + added + " new type(s), pool=" + Count + ").");
            }
            catch (Exception ex) { WKLog.Warn("Lambda observe failed: " + ex.Message); }
        }

        private static void Build()
        {
            if (_built) return;
            // The flag is set before any work, so a build that throws is not retried by Get, Count
            // or IsLambda; only RefreshIfEmpty clears it.
            _built = true;
            try
            {
                int levelHits = 0;
                IList levels = VanillaAssets.Levels();
                for (int i = 0; levels != null && i < levels.Count; i++)
                {
                    GameObject go = VanillaAssets.AsGameObject(levels[i]);
                    if (go == null) continue;
                    string n = go.name.ToLowerInvariant();
                    if (n.Contains("hotzone") || n.Contains("trough")) { levelHits++; InspectPrefabObject(go); }
                }

                int assetHits = 0;
                foreach (UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator locator
                         in UnityEngine.AddressableAssets.Addressables.ResourceLocators)
                {
                    if (locator == null) continue;
                    foreach (object key in locator.Keys)
                    {
                        string k = key as string;
                        if (string.IsNullOrEmpty(k)) continue;
                        string n = k.ToLowerInvariant();
                        if (!(n.Contains("hotzone") || n.Contains("trough"))) continue;
                        // The break leaves only the current locator's key loop. The next locator's
                        // first matching key meets the same check, so at most 6 keys are loaded
                        // synchronously across all locators.
                        if (assetHits >= 6) break; // bounded; async preload fills the rest
                        assetHits++;
                        // InspectPrefab blocks until the asset has loaded.
                        InspectPrefab(k);
                    }
                }

                // already-instantiated levels from earlier rooms
                int loadedHits = 0;
                // FindObjectsOfTypeAll also returns inactive objects, so levels from rooms that
                // are no longer active are scanned too.
                foreach (UnityEngine.Object o in UnityEngine.Resources.FindObjectsOfTypeAll(AccessTools.TypeByName("M_Level")))
                {
                    Component level = o as Component;
                    if (level == null) continue;
                    string n = level.gameObject.name.ToLowerInvariant();
                    if (!(n.Contains("hotzone") || n.Contains("trough"))) continue;
                    loadedHits++;
                    // These are scene instances, so Record stores their type names but adds none
                    // of their GameObjects to Prefabs.
                    InspectLoadedLevel(level);
                }
                WKLog.Info("Lambda: scanned " + assetHits + " hot-zone/trough prefab key(s), " + levelHits + " level asset(s), " + loadedHits + " loaded level(s), found " + Prefabs.Count + " denizen prefab(s).");
            }
            catch (Exception ex) { WKLog.Warn("Lambda build failed: " + ex.Message); }
        }

        private static void InspectLoadedLevel(Component level)
        {
            try
            {
                Type denizenType = AccessTools.TypeByName("Denizen");
                if (denizenType == null) return;
                // placedObjects is read by reflection whether it is public or private. If the
                // field is missing or is not an IList, the loop below runs zero times.
                FieldInfo placed = level.GetType().GetField("placedObjects", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                IList objects = placed == null ? null : placed.GetValue(level) as IList;
                for (int i = 0; objects != null && i < objects.Count; i++)
                {
                    GameObject placedObject = objects[i] as GameObject;
                    if (placedObject == null) continue;
                    Component[] found = placedObject.GetComponentsInChildren(denizenType, true);
                    for (int j = 0; j < found.Length; j++)
                        if (found[j] != null) Record(found[j]);
                }
            }
            catch { }
        }

        // Hook once per denizen root type.
        internal static void HookDenizenSpawns(Harmony harmony)
        {
            // A live denizen may run more than one of these postfixes; TypeNames removes the
            // repeats.
            string[] types = { "Denizen", "DEN_BasicDenizen", "DEN_BasicNavigator", "DEN_BasicFlier" };
            for (int i = 0; i < types.Length; i++)
            {
                try
                {
                    MethodInfo start = AccessTools.Method(types[i] + ":Start");
                    if (start == null) continue;
                    MethodInfo after = typeof(LambdaCatalog).GetMethod("AfterDenizenStart", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(start, postfix: new HarmonyMethod(after));
                    WKLog.Info("Lambda: patched " + types[i] + ".Start for denizen observation.");
                }
                catch (Exception ex) { WKLog.Warn("Lambda: " + types[i] + ".Start hook failed: " + ex.Message); }
            }
        }

        private static void AfterDenizenStart(object __instance)
        {
            try
            {
                Component c = __instance as Component;
                if (c == null) return;
                // Only denizens started inside a hot-zone or trough level are recorded.
                string level = MassForms.CurrentLevelName();
                if (string.IsNullOrEmpty(level)) return;
                string lowerLevel = level.ToLowerInvariant();
                if (!lowerLevel.Contains("hotzone") && !lowerLevel.Contains("trough")) return;
                if (TypeNames.Add(c.GetType().Name))
                    WKLog.Info("Lambda: observed spawned " + c.GetType().Name + " in " + level + " (pool=" + Count + ").");
                // Runs on every qualifying denizen Start and walks the whole vanilla denizen list
                // each time.
                ResolveMissingPrefabs();
            }
            catch { }
        }

        // Load the remaining hot-zone/trough prefabs in the background so the pool
        // grows without blocking a frame.
        internal static void PreloadAsync()
        {
            try
            {
                int started = 0;
                foreach (UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator locator
                         in UnityEngine.AddressableAssets.Addressables.ResourceLocators)
                {
                    if (locator == null) continue;
                    foreach (object key in locator.Keys)
                    {
                        string k = key as string;
                        if (string.IsNullOrEmpty(k)) continue;
                        string n = k.ToLowerInvariant();
                        if (!(n.Contains("hotzone") || n.Contains("trough"))) continue;
                        // Same cap pattern as Build: at most 8 loads are started in total, because
                        // each later locator breaks on its first matching key.
                        if (started >= 8) break;
                        started++;
                        var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(k);
                        // The callback may fire in a later frame. Prefabs found there join the
                        // pool after Get has already returned it.
                        handle.Completed += OnPrefabLoaded;
                    }
                }
                WKLog.Info("Lambda: started " + started + " background prefab load(s).");
            }
            catch (Exception ex) { WKLog.Warn("Lambda async preload failed: " + ex.Message); }
        }

        private static void OnPrefabLoaded(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject> handle)
        {
            try
            {
                // Failed loads and null results are ignored without logging.
                if (handle.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded) return;
                if (handle.Result == null) return;
                InspectPrefabObject(handle.Result);
            }
            catch { }
        }

        private static void InspectPrefab(string key)
        {
            try
            {
                var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(key);
                // WaitForCompletion blocks the calling thread until the asset has loaded.
                GameObject go = handle.WaitForCompletion();
                if (go == null) return;
                InspectPrefabObject(go);
            }
            catch { }
        }

        private static void InspectPrefabObject(GameObject prefab)
        {
            try
            {
                if (prefab == null) return;
                Type denizenType = AccessTools.TypeByName("Denizen");
                if (denizenType == null) return;

                Component[] direct = prefab.GetComponentsInChildren(denizenType, true);
                for (int i = 0; i < direct.Length; i++)
                {
                    Component denizen = direct[i];
                    if (denizen == null) continue;
                    Record(denizen);
                }

                // A level prefab keeps its denizens in M_Level's placedObjects list, so they are
                // walked the same way as in InspectLoadedLevel.
                Component level = prefab.GetComponent("M_Level");
                if (level != null)
                {
                    FieldInfo placed = level.GetType().GetField("placedObjects", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    IList objects = placed == null ? null : placed.GetValue(level) as IList;
                    for (int i = 0; objects != null && i < objects.Count; i++)
                    {
                        GameObject placedObject = objects[i] as GameObject;
                        if (placedObject == null) continue;
                        Component[] found = placedObject.GetComponentsInChildren(denizenType, true);
                        for (int j = 0; j < found.Length; j++)
                            if (found[j] != null) Record(found[j]);
                    }
                }

                // Also catches denizens that the prefab only references through fields rather than
                // containing as children.
                ScanReferences(prefab);
            }
            catch { }
        }

        private static void ScanReferences(GameObject prefab)
        {
            try
            {
                Component[] components = prefab.GetComponentsInChildren<Component>(true);
                // Work is bounded: at most 400 components and 80 fields on each. For example, with
                // 1000 components only the first 400 are read.
                int limit = Math.Min(components.Length, 400);
                for (int i = 0; i < limit; i++)
                {
                    Component component = components[i];
                    if (component == null || component is Transform) continue;
                    FieldInfo[] fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    for (int j = 0; j < fields.Length && j < 80; j++)
                    {
                        object value;
                        // Each field has its own try, so one throwing getter skips only that
                        // field.
                        try { value = fields[j].GetValue(component); }
                        catch { continue; }
                        ScanValue(value);
                    }
                }
            }
            catch { }
        }

        private static void ScanValue(object value)
        {
            if (value == null) return;
            GameObject go = value as GameObject;
            if (go != null) { TryRecordReference(go); return; }
            Component c = value as Component;
            if (c != null) { TryRecordReference(c.gameObject); return; }

            // Arrays implement IList, so arrays of GameObjects or Components are handled here too,
            // up to 64 elements.
            IList list = value as IList;
            if (list != null)
            {
                for (int i = 0; i < list.Count && i < 64; i++)
                {
                    GameObject childGo = list[i] as GameObject;
                    if (childGo == null) { Component childComponent = list[i] as Component; childGo = childComponent == null ? null : childComponent.gameObject; }
                    if (childGo != null) TryRecordReference(childGo);
                }
                return;
            }

            Array array = value as Array;
            if (array != null)
            {
                for (int i = 0; i < array.Length && i < 64; i++)
                {
                    GameObject childGo = array.GetValue(i) as GameObject;
                    if (childGo != null) TryRecordReference(childGo);
                }
            }
        }

        private static void TryRecordReference(GameObject candidate)
        {
            if (candidate == null) return;
            string name = candidate.name.ToLowerInvariant();
            // Only names that start with "den_" or contain "denizen" or "spawn" are searched. For
            // example, "DEN_Crawler" lower-cases to "den_crawler" and passes.
            if (!name.StartsWith("den_") && !name.Contains("denizen") && !name.Contains("spawn")) return;
            Type denizenType = AccessTools.TypeByName("Denizen");
            if (denizenType == null) return;
            Component[] found = candidate.GetComponentsInChildren(denizenType, true);
            for (int i = 0; i < found.Length; i++)
                if (found[i] != null) Record(found[i]);
        }

        private static void Record(Component denizen)
        {
            string typeName = denizen.GetType().Name;
            // The type name is added before the scene check. When a type is first met on a scene
            // instance, its name is kept but no prefab is stored, and later prefabs of that type
            // are ignored here.
            if (string.IsNullOrEmpty(typeName) || !TypeNames.Add(typeName)) return;
            GameObject go = denizen.gameObject;
            // A valid scene means a live instance rather than a prefab asset, so it is kept out of
            // the pool.
            if (go.scene.IsValid()) return;
            if (!Prefabs.Contains(go)) Prefabs.Add(go);
        }

        private static void ResolveMissingPrefabs()
        {
            // With no known names nothing could match, so the vanilla scan is skipped.
            if (TypeNames.Count == 0) return;
            try
            {
                IList assets = VanillaAssets.Denizens();
                if (assets == null) return;
                for (int i = 0; i < assets.Count; i++)
                {
                    GameObject go = assets[i] as GameObject;
                    // Vanilla entries may be GameObjects or Components; a Component contributes
                    // its GameObject.
                    if (go == null) { Component c = assets[i] as Component; go = c == null ? null : c.gameObject; }
                    if (go == null) continue;
                    Component[] denizens = go.GetComponentsInChildren(AccessTools.TypeByName("Denizen"), true);
                    for (int d = 0; d < denizens.Length; d++)
                    {
                        if (denizens[d] == null || !TypeNames.Contains(denizens[d].GetType().Name)) continue;
                        if (!Prefabs.Contains(go)) Prefabs.Add(go);
                        // One matching Denizen is enough to add the asset, so the remaining
                        // components are not checked.
                        break;
                    }
                }
            }
            catch { }
        }
    }
}
