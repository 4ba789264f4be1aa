/*
 * Polls every two seconds, for up to 120 seconds after Begin, to add spawn entries for phage and
 * barnacle denizens to the level's spawner tables, finding the game's spawner, table and entry
 * types by reflection. Each Tick first takes matching entries already held by any spawner as
 * templates, or builds templates from loaded prefabs, then appends relaxed copies of every
 * template to each scene spawner's list and forces those spawners to run. While no prefab has been
 * found, the denizen database, the asset manager and addressable keys are tried in turn, each at
 * most once per Begin, and found prefabs are added once to the wave zones. With no scene spawner
 * it falls back to placing a prefab beside the player every 30 seconds, at most 12 times. All
 * state is static, so Begin has to run before the Tick calls of each session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace BrisaVio
{
    internal static class SpawnInjector
    {
        /// <summary>
        /// Resets the per-session counters, flags and lists; the reflection members cached by
        /// Resolve are kept, so a second session skips the type lookups.
        /// </summary>
        internal static void Begin()
        {
            _manualSpawns = 0;
            _waveZonesInjected = false;
            _denizenDbTried = false;
            _assetManagerTried = false;
            _addressablesTried = false;
            _loggedNoSpawner = false;
            _loggedStatus = false;
            _bootTime = UnityEngine.Time.unscaledTime;
            Templates.Clear();
            Prefabs.Clear();
            // A zero next-tick time lets the first Tick after Begin run at once.
            _nextTick = 0f;
            // The polling window: with Begin at t=50, Tick works at 50, 52, 54 and so on until
            // 170, unless Inject sets the end to zero sooner.
            _stopAt = UnityEngine.Time.unscaledTime + 120f;
        }

        /// <summary>
        /// The order matters: templates are collected before Inject uses them, and the fallback
        /// loaders run after Inject, so what they find is injected on the next tick, two seconds
        /// later.
        /// </summary>
        internal static void Tick()
        {
            // Both bounds use unscaled time, so pausing or slowing the game does not stretch the
            // two-second gap or the window.
            if (UnityEngine.Time.unscaledTime < _nextTick || UnityEngine.Time.unscaledTime > _stopAt) return;
            _nextTick = UnityEngine.Time.unscaledTime + 2f;
            try
            {
                if (!Resolve()) return;
                var spawners = UnityEngine.Resources.FindObjectsOfTypeAll(_spawnerType);
                CollectTemplates(spawners);
                Inject(spawners);
                // Each loader guards itself with a once-per-Begin flag, so these calls only cost
                // anything the first time Prefabs is still empty.
                if (Prefabs.Count == 0) LoadFromDenizenDatabase();
                if (Prefabs.Count == 0) LoadFromAssetManager();
                // Addressable loads finish asynchronously, so their prefabs show up through the
                // callback on some later tick, not here.
                if (Prefabs.Count == 0) LoadAddressablePrefabs();
                if (Prefabs.Count > 0) InjectWaveZones();
                // Logged once, on the first tick that comes more than 5 seconds after Begin.
                if (!_loggedStatus && UnityEngine.Time.unscaledTime > _bootTime + 5f)
                {
                    _loggedStatus = true;
                    WKLog.Info("SpawnInjector: status prefabs=" + Prefabs.Count
                        + " templates=" + Templates.Count
                        + " spawners=" + (spawners == null ? 0 : spawners.Length)
                        + " manualSpawns=" + _manualSpawns + ".");
                }
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector failed: " + e.Message); }
        }

        // Registers the victims as spawnable denizens with the area's wave zones.
        private static void InjectWaveZones()
        {
            // Guarded because Tick calls this on every pass once any prefab exists.
            if (_waveZonesInjected) return;
            try
            {
                Type zoneType = AccessTools.TypeByName("ENV_DenizenWaveZone");
                Type infoType = AccessTools.TypeByName("DenizenSpawnInfo");
                if (zoneType == null || infoType == null) return;
                var infosField = zoneType.GetField("denizenSpawnInfos",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var prefabField = infoType.GetField("denizenPrefab");
                var chanceField = infoType.GetField("spawnChance");
                var tagField = infoType.GetField("spawnPointTag");
                if (infosField == null || prefabField == null) return;
                // Set before the zones are scanned, so the injection runs once per Begin even if
                // no zone is loaded yet or the denizen type is unknown.
                _waveZonesInjected = true;

                var zones = UnityEngine.Resources.FindObjectsOfTypeAll(zoneType);
                int zoneCount = 0;
                int added = 0;
                for (int z = 0; z < zones.Length; z++)
                {
                    var zone = zones[z] as UnityEngine.Component;
                    // Only zones in a valid scene count; asset copies outside the level are
                    // skipped.
                    if (zone == null || !zone.gameObject.scene.IsValid()) continue;
                    var list = infosField.GetValue(zone) as IList;
                    if (list == null) continue;
                    for (int i = 0; i < Prefabs.Count; i++)
                    {
                        // The spawn info takes the denizen component, not the GameObject, so a
                        // prefab without one, or an unknown denizen type, adds nothing.
                        var denizen = _denizenType == null ? null : Prefabs[i].GetComponent(_denizenType);
                        if (denizen == null) continue;
                        var info = Activator.CreateInstance(infoType);
                        prefabField.SetValue(info, denizen);
                        // Each added info gets a fixed chance of 0.2 and a null spawn point tag;
                        // with 2 prefabs and 3 zones, 6 infos are added in all.
                        if (chanceField != null) chanceField.SetValue(info, 0.2f);
                        if (tagField != null) tagField.SetValue(info, null);
                        list.Add(info);
                        added++;
                    }
                    // Counts every zone whose list was read, even if none of the prefabs had a
                    // denizen component.
                    zoneCount++;
                }
                if (added > 0) WKLog.Info("SpawnInjector: added " + added
                    + " denizen spawn info(s) to " + zoneCount + " wave zone(s).");
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: wave zone injection failed: " + e.Message); }
        }

        // Editor assets live in Resources.FindObjectsOfTypeAll even when they
        // are not part of the loaded level, so only scene objects count.
        private static bool IsSceneObject(UnityEngine.Object obj)
        {
            var component = obj as UnityEngine.Component;
            // Objects that are not components, such as bare GameObjects, never count.
            if (component == null) return false;
            var go = component.gameObject;
            return go != null && go.scene.IsValid();
        }

        private static bool Resolve()
        {
            // The resolved members are cached, so later calls skip the type lookups and give the
            // same answer.
            if (_spawnListField != null) return _entryType != null;
            Type tableType = AccessTools.TypeByName("SpawnTable");
            _spawnerType = AccessTools.TypeByName("UT_SPT_Spawner");
            _denizenType = AccessTools.TypeByName("Denizen");
            // On failure nothing is cached, so every later Tick repeats the lookups and logs this
            // warning again.
            if (tableType == null || _spawnerType == null)
            {
                WKLog.Warn("SpawnInjector: types missing (table=" + (tableType != null)
                    + ", spawner=" + (_spawnerType != null) + ").");
                return false;
            }
            _spawnListField = Field(tableType, "spawnList");
            _spawnTableField = Field(_spawnerType, "spawnTable");
            // The entry type is the nested class SpawnTableAsset; without it the result is false,
            // because entries can be neither built nor copied.
            _entryType = tableType.GetNestedType("SpawnTableAsset",
                BindingFlags.Public | BindingFlags.NonPublic);
            if (_entryType != null)
            {
                _nameField = Field(_entryType, "name");
                _prefabsField = Field(_entryType, "prefabs");
                _settingsField = Field(_entryType, "spawnSettings");
            }
            WKLog.Info("SpawnInjector: table=" + tableType.FullName + " entry=" + (_entryType != null)
                + " spawner=" + _spawnerType.FullName + " list=" + (_spawnListField != null));
            return _spawnListField != null && _entryType != null;
        }

        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        private static void CollectTemplates(UnityEngine.Object[] spawners)
        {
            // Counts every entry read, so the harvest below only runs once spawner tables with
            // entries exist.
            int seen = 0;
            // All spawners are read here, including asset spawners outside the scene, while Inject
            // only writes to scene spawners.
            for (int s = 0; s < spawners.Length; s++)
            {
                var list = ListOf(spawners[s]);
                if (list == null) continue;
                seen += list.Count;
                for (int i = 0; i < list.Count; i++)
                {
                    var entry = list[i];
                    string label = Describe(entry);
                    if (label == null) continue;
                    // Labels come lowercased from Describe, so this match ignores case; entries
                    // already held, by reference, are not added twice.
                    if ((label.Contains("phage") || label.Contains("barnacle")) && !HasTemplate(entry))
                    {
                        Templates.Add(entry);
                        WKLog.Info("SpawnInjector: template " + label);
                    }
                }
            }
            // Example: 40 entries seen, none matching, so templates are built from prefabs
            // instead; this runs on each tick until a template exists.
            if (Templates.Count == 0 && seen > 0)
            {
                WKLog.Info("SpawnInjector: no phage/barnacle entry among " + seen + " spawn entries yet.");
                HarvestPrefabs();
            }
        }

        // When no template appeared, the victims are searched among every
        // loaded prefab and templates are built from the prefab.
        private static void HarvestPrefabs()
        {
            var all = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(UnityEngine.GameObject));
            int found = 0;
            for (int i = 0; i < all.Length; i++)
            {
                var go = all[i] as UnityEngine.GameObject;
                if (go == null) continue;
                string name = go.name.ToLowerInvariant();
                // When the denizen type could not be resolved, every name match is accepted.
                if (_denizenType != null && go.GetComponent(_denizenType) == null) continue;
                if (name.Contains("phage") || name.Contains("barnacle"))
                {
                    var entry = BuildEntry(name, go);
                    // The prefab is kept only together with a built entry, so a failed build
                    // leaves both lists unchanged.
                    if (entry != null) { Templates.Add(entry); Prefabs.Add(go); found++;
                        WKLog.Info("SpawnInjector: built template from prefab " + go.name); }
                }
            }
            if (found == 0) WKLog.Info("SpawnInjector: no loaded prefab matched phage/barnacle either.");
        }

        private static object BuildEntry(string label, UnityEngine.GameObject prefab)
        {
            try
            {
                // Any failure yields null, which every caller skips. The name becomes "evrovia_"
                // plus the label, e.g. "evrovia_phage", which still matches the name search.
                var entry = Activator.CreateInstance(_entryType);
                if (_nameField != null) _nameField.SetValue(entry, "evrovia_" + label);
                if (_prefabsField != null)
                {
                    // The prefabs container is created from the field's own type; if that type is
                    // not an IList the field stays at its default, and if it cannot be constructed
                    // the catch returns null.
                    var container = Activator.CreateInstance(_prefabsField.FieldType);
                    var list = container as IList;
                    if (list != null)
                    {
                        list.Add(prefab);
                        _prefabsField.SetValue(entry, container);
                    }
                }
                if (_settingsField != null)
                {
                    var settingsType = _settingsField.FieldType;
                    // A fresh settings object is relaxed here, so spawn gates start off for
                    // entries built from prefabs.
                    var settings = Activator.CreateInstance(settingsType);
                    Relax(settings);
                    _settingsField.SetValue(entry, settings);
                }
                return entry;
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: building entry failed: " + e.Message); return null; }
        }

        /// <summary>
        /// Reference identity, not value equality: two distinct entries with the same content are
        /// both kept.
        /// </summary>
        private static bool HasTemplate(object entry)
        {
            for (int i = 0; i < Templates.Count; i++)
                if (object.ReferenceEquals(Templates[i], entry)) return true;
            return false;
        }

        /// <summary>
        /// Returns the lowercased name field, or, when that is null or empty, the lowercased name
        /// of the first non-null object in the prefabs collection; null when neither exists or
        /// reading throws.
        /// </summary>
        private static string Describe(object entry)
        {
            try
            {
                string name = _nameField == null ? null : _nameField.GetValue(entry) as string;
                if (!string.IsNullOrEmpty(name)) return name.ToLowerInvariant();
                var prefabs = _prefabsField == null ? null : _prefabsField.GetValue(entry) as System.Collections.IEnumerable;
                if (prefabs != null)
                    foreach (var p in prefabs)
                    {
                        // Unity's overloaded equality treats destroyed objects as null, so they
                        // are skipped.
                        var go = p as UnityEngine.Object;
                        if (go != null) return go.name.ToLowerInvariant();
                    }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Adds one copy of every template to each scene spawner's list; with 2 templates and 3
        /// scene spawners, 6 entries are added. Any addition forces those spawners to run and ends
        /// polling for this session.
        /// </summary>
        private static void Inject(UnityEngine.Object[] spawners)
        {
            if (Templates.Count == 0) return;
            int added = 0;
            int sceneSpawners = 0;
            var touched = new List<UnityEngine.Object>();
            for (int s = 0; s < spawners.Length; s++)
            {
                if (!IsSceneObject(spawners[s])) continue;
                sceneSpawners++;
                var list = ListOf(spawners[s]);
                if (list == null) continue;
                for (int t = 0; t < Templates.Count; t++)
                {
                    // Each spawner gets its own copy, so changing one entry's settings does not
                    // touch another spawner or the template.
                    var copy = Copy(Templates[t]);
                    if (copy == null) { continue; }
                    list.Add(copy);
                    added++;
                }
                // Recorded once per spawner, so ForceSpawn runs each of them once.
                if (!touched.Contains(spawners[s])) touched.Add(spawners[s]);
            }
            if (added > 0)
            {
                WKLog.Info("SpawnInjector: added " + added + " spawn entr(ies) across "
                    + sceneSpawners + " scene spawner(s).");
                ForceSpawn(touched);
                _stopAt = 0f; // done the job, stop polling for good
                return;
            }
            // The manual fallback runs only when the scene has no spawner at all; scene spawners
            // that added nothing lead to neither step.
            if (sceneSpawners == 0)
            {
                if (!_loggedNoSpawner)
                {
                    _loggedNoSpawner = true;
                    WKLog.Info("SpawnInjector: no scene spawner found yet, using the manual fallback.");
                }
                SpawnNearby();
            }
        }

        // Manual spawns are skipped in safe areas and in the abyss.
        private static bool InExcludedArea()
        {
            // Walks the world loader's static instance to the current level and its data; any
            // missing link or exception counts as not excluded, so spawning goes ahead.
            try
            {
                Type worldType = AccessTools.TypeByName("WorldLoader");
                if (worldType == null) return false;
                var instanceField = worldType.GetField("instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                object world = instanceField == null ? null : instanceField.GetValue(null);
                if (world == null) return false;
                var getCurrent = worldType.GetMethod("GetCurrentLevel",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object level = getCurrent == null ? null : getCurrent.Invoke(world, null);
                if (level == null) return false;
                var getLevel = level.GetType().GetMethod("GetLevel",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object levelData = getLevel == null ? null : getLevel.Invoke(level, null);
                if (levelData == null) return false;
                var levelDataType = levelData.GetType();
                var safeField = levelDataType.GetField("safeArea");
                // A true safeArea bool excludes; otherwise a level name containing "abyss", in any
                // case, excludes.
                if (safeField != null && safeField.FieldType == typeof(bool) && (bool)safeField.GetValue(levelData)) return true;
                var nameField = levelDataType.GetField("levelName");
                string levelName = nameField == null ? null : nameField.GetValue(levelData) as string;
                return levelName != null && levelName.ToLowerInvariant().Contains("abyss");
            }
            catch { return false; }
        }

        /// <summary>
        /// Places one random prefab near the player, at most once every 30 seconds and 12 times per
        /// Begin.
        /// </summary>
        private static void SpawnNearby()
        {
            if (Prefabs.Count == 0 || UnityEngine.Time.unscaledTime < _nextManualSpawn || _manualSpawns >= 12) return;
            // The timer advances before the area check, so an excluded area also waits the full 30
            // seconds before the next try.
            _nextManualSpawn = UnityEngine.Time.unscaledTime + 30f;
            if (InExcludedArea()) return;
            try
            {
                var player = UnityEngine.Object.FindObjectOfType<ENT_Player>();
                if (player == null) return;
                var prefab = Prefabs[UnityEngine.Random.Range(0, Prefabs.Count)];
                // Random offset inside a sphere of radius 8 with height dropped: a horizontal
                // offset of up to 8 units.
                var origin = UnityEngine.Random.insideUnitSphere * 8f;
                origin.y = 0f;
                var spot = player.transform.position + origin;
                // Example: player at (0,10,0), offset (3,0,2): the ray starts at (3,14,2), goes
                // down at most 30 units through all layers ignoring triggers, and a hit at height
                // 9 places the prefab at (3,9.2,2); with no hit it stays at the start point.
                spot.y += 4f;
                UnityEngine.RaycastHit hit;
                if (UnityEngine.Physics.Raycast(spot, UnityEngine.Vector3.down, out hit, 30f, -1,
                    UnityEngine.QueryTriggerInteraction.Ignore))
                    spot = hit.point + UnityEngine.Vector3.up * 0.2f;
                UnityEngine.Object.Instantiate(prefab, spot, UnityEngine.Quaternion.identity);
                // Counted only after Instantiate returns, so failed attempts do not use up the 12.
                _manualSpawns++;
                WKLog.Info("SpawnInjector: manually spawned " + prefab.name + " near the player (" + _manualSpawns + "/12).");
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: manual spawn failed: " + e.Message); }
        }

        // Runs Spawn() on the spawners that received new entries.
        private static void ForceSpawn(List<UnityEngine.Object> spawners)
        {
            MethodInfo spawnMethod = null;
            // A parameterless Spawn wins at once; otherwise the first overload found is used.
            var methods = _spawnerType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name != "Spawn") continue;
                if (methods[i].GetParameters().Length == 0) { spawnMethod = methods[i]; break; }
                if (spawnMethod == null) spawnMethod = methods[i];
            }
            if (spawnMethod == null)
            {
                WKLog.Warn("SpawnInjector: no Spawn method on the spawner.");
                return;
            }
            // Example: Spawn(bool, int, string) gets true, 0 and null: value types take their
            // default, bools are set to true and reference types stay null.
            var args = new object[spawnMethod.GetParameters().Length];
            var parameters = spawnMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                args[i] = parameters[i].ParameterType.IsValueType && parameters[i].ParameterType != typeof(string)
                    ? Activator.CreateInstance(parameters[i].ParameterType) : null;
                if (parameters[i].ParameterType == typeof(bool)) args[i] = true;
            }
            int invoked = 0;
            // Failures are swallowed per spawner, including the wrapped exceptions that reflective
            // Invoke throws, so the count is only the calls that returned.
            for (int i = 0; i < spawners.Count; i++)
            {
                try { spawnMethod.Invoke(spawners[i], args); invoked++; }
                catch { }
            }
            WKLog.Info("SpawnInjector: forced " + invoked + " spawner(s) to run.");
        }

        /// <summary>
        /// Follows spawner, then its spawn table, then the table's list; null if either step is
        /// missing or the list is not an IList. It is only called after Resolve succeeded.
        /// </summary>
        private static IList ListOf(UnityEngine.Object spawner)
        {
            object table = _spawnTableField == null ? null : _spawnTableField.GetValue(spawner);
            return table == null ? null : _spawnListField.GetValue(table) as IList;
        }

        // Duplicates the entry as well as its settings, so the template
        // itself stays untouched.
        private static object Copy(object template)
        {
            try
            {
                var entry = Activator.CreateInstance(template.GetType());
                // The shallow field copy leaves the copy sharing the template's settings and
                // prefabs objects at first, which is why the settings are replaced below.
                CopyFields(template, entry);
                // Relax the copy's settings only, never the template's.
                object original = _settingsField == null ? null : _settingsField.GetValue(entry);
                if (original != null)
                {
                    object relaxed = Activator.CreateInstance(original.GetType());
                    CopyFields(original, relaxed);
                    Relax(relaxed);
                    _settingsField.SetValue(entry, relaxed);
                }
                return entry;
            }
            catch { return null; }
        }

        /// <summary>
        /// Copies field values one by one and ignores any field that fails; reference fields end up
        /// shared, and private fields declared on base classes are not returned by GetFields, so
        /// they are not copied.
        /// </summary>
        private static void CopyFields(object source, object target)
        {
            var fields = source.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                try { fields[i].SetValue(target, fields[i].GetValue(source)); } catch { }
            }
        }

        // Only acts on the instance passed in, which is always a fresh copy.
        private static void Relax(object settings)
        {
            // SetField only writes when the field exists and accepts the value's type: if
            // spawnChance were a double, the boxed float 0.12 would not match and the field would
            // stay as it is.
            SetField(settings, "spawnChance", 0.12f);
            SetField(settings, "chanceMultiplier", 1f);
            SetField(settings, "useProgressionUnlock", false);
            SetField(settings, "useFlags", false);
            SetField(settings, "useXP", false);
            SetField(settings, "useDifficulty", false);
            SetField(settings, "useAscent", false);
            SetField(settings, "useStats", false);
            SetField(settings, "useHardMode", false);
        }

        /// <summary>
        /// Null values and type mismatches are ignored silently, so a missing field never throws.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            var field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null && value != null && field.FieldType.IsInstanceOfType(value))
                field.SetValue(target, value);
        }

        /// <summary>
        /// Spawn entries, as instances of the resolved entry type, that Inject copies into spawner
        /// lists.
        /// </summary>
        private static readonly List<object> Templates = new List<object>();
        /// <summary>
        /// Denizen prefabs found by any route; used for wave zones and manual spawns.
        /// </summary>
        private static readonly List<UnityEngine.GameObject> Prefabs = new List<UnityEngine.GameObject>();
        private static Type _spawnerType;
        private static Type _entryType;
        private static FieldInfo _spawnTableField;
        private static FieldInfo _spawnListField;
        private static FieldInfo _nameField;
        private static FieldInfo _prefabsField;
        private static FieldInfo _settingsField;
        private static Type _denizenType;
        private static float _nextManualSpawn;
        private static int _manualSpawns;
        private static float _nextTick;
        /// <summary>
        /// Tick does nothing once unscaled time passes this; Inject sets it to zero to stop polling
        /// until the next Begin.
        /// </summary>
        private static float _stopAt;
        private static float _bootTime;
        private static bool _loggedNoSpawner;
        private static bool _loggedStatus;
        private static bool _waveZonesInjected;

        // Pulls the victims from the denizen database when no spawner
        // provided them.
        private static void LoadFromDenizenDatabase()
        {
            if (_denizenDbTried) return;
            // Marked first, so a failure or an empty result is not retried until the next Begin.
            _denizenDbTried = true;
            try
            {
                var database = VanillaAssets.Denizens();
                if (database == null) { WKLog.Warn("SpawnInjector: denizen database unavailable."); return; }
                int matched = 0;
                for (int i = 0; i < database.Count; i++)
                {
                    var prefab = VanillaAssets.AsGameObject(database[i]);
                    if (prefab == null) continue;
                    string name = prefab.name.ToLowerInvariant();
                    if (!(name.Contains("phage") || name.Contains("barnacle"))) continue;
                    // A prefab is kept even when building its entry fails, so it can still be used
                    // for wave zones and manual spawns.
                    if (Prefabs.Contains(prefab)) continue;
                    Prefabs.Add(prefab);
                    var entry = BuildEntry(name, prefab);
                    if (entry != null) Templates.Add(entry);
                    matched++;
                    WKLog.Info("SpawnInjector: database denizen " + prefab.name);
                }
                WKLog.Info("SpawnInjector: denizen database provided " + matched + " prefab(s) of " + database.Count + ".");
                // With no match, the names of at most the first 12 entries that are components are
                // logged to show what the database holds.
                if (matched == 0)
                {
                    var names = new System.Text.StringBuilder();
                    for (int i = 0; i < database.Count && i < 12; i++)
                    {
                        var component = database[i] as UnityEngine.Component;
                        if (component == null) continue;
                        if (names.Length > 0) names.Append(", ");
                        names.Append(component.gameObject.name);
                    }
                    WKLog.Warn("SpawnInjector: no phage/barnacle name matched. First names: " + names);
                }
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: denizen database failed: " + e.Message); }
        }

        private static bool _assetManagerTried;
        private static bool _addressablesTried;

        // Looks the victims up by address in the asset manager.
        private static void LoadFromAssetManager()
        {
            if (_assetManagerTried) return;
            // Set before the lookups; this method has no catch of its own, so an exception reaches
            // Tick's catch, and the flag still stops a retry.
            _assetManagerTried = true;
            string[] addresses = { "denizen_phage", "denizen_barnacle",
                "denizen_barnacle_harpoon", "denizen_phage_navmesh", "denizen_barnacle_navmesh" };
            int found = 0;
            for (int i = 0; i < addresses.Length; i++)
            {
                var prefab = AssetService.GetPrefab(addresses[i]);
                if (prefab == null) continue;
                // Only prefabs carrying the denizen component are accepted when that type is
                // known; duplicates from other routes are skipped.
                if (_denizenType != null && prefab.GetComponent(_denizenType) == null) continue;
                if (Prefabs.Contains(prefab)) continue;
                Prefabs.Add(prefab);
                var entry = BuildEntry(prefab.name.ToLowerInvariant(), prefab);
                if (entry != null) Templates.Add(entry);
                found++;
                WKLog.Info("SpawnInjector: asset manager prefab " + prefab.name);
            }
            WKLog.Info("SpawnInjector: asset manager found " + found + " prefab(s).");
        }

        private static bool _denizenDbTried;

        // Loads denizen prefabs straight from their addressable keys.
        private static void LoadAddressablePrefabs()
        {
            if (_addressablesTried) return;
            // Marked before the scan, so the keys are walked once per Begin even if the scan
            // throws.
            _addressablesTried = true;
            try
            {
                int matched = 0;
                foreach (var locator in UnityEngine.AddressableAssets.Addressables.ResourceLocators)
                {
                    foreach (var key in locator.Keys)
                    {
                        string name = key as string;
                        if (name == null) continue;
                        string lower = name.ToLowerInvariant();
                        if (!(lower.Contains("phage") || lower.Contains("barnacle"))) continue;
                        // Counts matching keys, not loaded prefabs; several keys can lead to the
                        // same asset, which the callback skips as a duplicate.
                        matched++;
                        var op = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<UnityEngine.GameObject>(name);
                        op.Completed += OnAddressableLoaded;
                    }
                }
                WKLog.Info("SpawnInjector: addressable keys matched " + matched + ".");
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: addressables scan failed: " + e.Message); }
        }

        /// <summary>
        /// Runs when a load started by the scan finishes; a failed or empty load, a prefab without
        /// the denizen component, or a prefab already listed is ignored, and otherwise the prefab
        /// and its built entry are added for later ticks.
        /// </summary>
        private static void OnAddressableLoaded(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<UnityEngine.GameObject> handle)
        {
            try
            {
                if (handle.Status != UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded
                    || handle.Result == null) return;
                var prefab = handle.Result;
                if (_denizenType != null && prefab.GetComponent(_denizenType) == null) return;
                if (Prefabs.Contains(prefab)) return;
                Prefabs.Add(prefab);
                var entry = BuildEntry(prefab.name.ToLowerInvariant(), prefab);
                if (entry != null) Templates.Add(entry);
                WKLog.Info("SpawnInjector: loaded addressable prefab " + prefab.name);
            }
            catch (Exception e) { WKLog.Warn("SpawnInjector: addressable load failed: " + e.Message); }
        }
    }
}
