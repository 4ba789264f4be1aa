/*
 * Attaches game-side effects through reflection and Harmony. BuffService finds the game's
 * BuffContainer type and the entity's curBuffs holder once, then builds filled containers and
 * passes them to the holder's add method. ClimbSpeedPatch and CounterPatch add postfixes: one
 * scales the climb multiplier while VioletOrb.ClimbPenalty holds, and the other swaps two perks'
 * counter text for a minutes:seconds timer read from RunTimers. DarknessEffect saves the scene
 * lighting in Begin, keeps the scene dark from Update every half second, and restores it in End.
 * DarknessPatches calls into it through the static Instance when a lamp enables or a level spawns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TrinketAndBindingFramework;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrisaVio
{
    // ============================================================
    // Buff application
    // ============================================================
    internal static class BuffService
    {
        /// <summary>
        /// Cached reflection handles, all null until Resolve has run; a field the game lacks stays
        /// null, and Set skips it.
        /// </summary>
        private static Type _containerType;
        private static Type _buffType;
        private static FieldInfo _curBuffsField;
        private static FieldInfo _containerBuffs;
        private static FieldInfo _containerId;
        private static FieldInfo _containerDesc;
        private static FieldInfo _containerTime;
        private static FieldInfo _containerLoseOverTime;
        private static FieldInfo _containerMultiplier;
        private static FieldInfo _buffId;
        private static FieldInfo _buffAmount;
        private static FieldInfo _buffMax;
        private static MethodInfo _addBuff;
        private static MethodInfo _removeById;

        /// <summary>
        /// Looks up and caches the types and members. _addBuff doubles as the done flag, so once it
        /// is found every later call returns at once. A failed lookup is repeated, and its warning
        /// logged again, on every call. Returns false when either type, curBuffs, or both add
        /// methods are missing.
        /// </summary>
        internal static bool Resolve()
        {
            if (_addBuff != null) return true;

            _containerType = AccessTools.TypeByName("BuffContainer");
            if (_containerType != null)
                _buffType = _containerType.GetNestedType("Buff", BindingFlags.Public | BindingFlags.NonPublic);
            // FindField checks each type up the chain with DeclaredOnly, so it also finds a
            // private curBuffs declared on a base class of GameEntity. Plain GetField never
            // returns a base class's private field.
            _curBuffsField = FindField(typeof(GameEntity), "curBuffs");

            if (_containerType == null || _buffType == null || _curBuffsField == null)
            {
                WKLog.Warn("BuffService: types not resolved (container=" + (_containerType != null) + ", buff=" + (_buffType != null) + ", curBuffs=" + (_curBuffsField != null) + ").");
                return false;
            }

            _containerBuffs = Field(_containerType, "buffs");
            _containerId = Field(_containerType, "id");
            _containerDesc = Field(_containerType, "desc");
            _containerTime = Field(_containerType, "buffTime");
            _containerLoseOverTime = Field(_containerType, "loseOverTime");
            _containerMultiplier = Field(_containerType, "multiplier");
            _buffId = Field(_buffType, "id");
            _buffAmount = Field(_buffType, "amount");
            _buffMax = Field(_buffType, "maxAmount");

            Type holderType = _curBuffsField.FieldType;
            // Prefers AddOrResetBuff and falls back to AddBuff; either must take exactly one
            // BuffContainer argument. The remove method is optional.
            _addBuff = holderType.GetMethod("AddOrResetBuff", new Type[] { _containerType });
            if (_addBuff == null) _addBuff = holderType.GetMethod("AddBuff", new Type[] { _containerType });
            _removeById = holderType.GetMethod("RemoveBuffContainer", new Type[] { typeof(string) });

            WKLog.Info("BuffService: ready (add=" + (_addBuff != null) + ", remove=" + (_removeById != null) + ").");
            return _addBuff != null;
        }

        /// <summary>
        /// Builds a new container with containerId, a fixed description, the duration, a multiplier
        /// of 1 and loseOverTime false, then adds one Buff per index pair. Extra entries in the
        /// longer array are dropped, so 3 ids and 2 amounts give 2 buffs. Any reflection failure is
        /// logged here, and the caller sees no exception.
        /// </summary>
        internal static void Apply(GameEntity entityTarget, string containerId, string[] ids, float[] amounts, float duration)
        {
            if (entityTarget == null || !Resolve()) return;
            try
            {
                object holder = _curBuffsField.GetValue(entityTarget);
                if (holder == null) return;

                object container = Activator.CreateInstance(_containerType);
                Set(container, _containerId, containerId);
                Set(container, _containerDesc, "Evrovia binding");
                // The boxed float is written only if the field accepts a float; a field of another
                // type keeps its default, because Set skips mismatched values.
                Set(container, _containerTime, duration);
                Set(container, _containerLoseOverTime, false);
                Set(container, _containerMultiplier, 1f);

                // Reuses a list the container's constructor may have created, or else creates one
                // of the field's declared type and stores it.
                IList list = _containerBuffs.GetValue(container) as IList;
                if (list == null)
                {
                    list = Activator.CreateInstance(_containerBuffs.FieldType) as IList;
                    _containerBuffs.SetValue(container, list);
                }
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < ids.Length && i < amounts.Length; i++)
                {
                    object buff = Activator.CreateInstance(_buffType);
                    Set(buff, _buffId, ids[i]);
                    Set(buff, _buffAmount, amounts[i]);
                    // maxAmount is set equal to amount, so each buff starts at its full value.
                    Set(buff, _buffMax, amounts[i]);
                    list.Add(buff);
                    if (i > 0) sb.Append(", ");
                    // Builds the log text, e.g. "a=1.5, b=2" for two pairs.
                    sb.Append(ids[i]).Append('=').Append(amounts[i]);
                }

                // Removing by id before adding means a second Apply with the same containerId
                // first drops the container the first one added.
                if (_removeById != null) _removeById.Invoke(holder, new object[] { containerId });
                _addBuff.Invoke(holder, new object[] { container });
                WKLog.Info("Buff: " + containerId + " [" + sb + "] for " + duration + "s.");

                // Verify by reading the stat back from the entity.
                float check = ReadBack(holder, ids.Length > 0 ? ids[0] : null);
                // Only the first id is checked; the result is NaN when ids is empty or GetBuff
                // can't be called.
                WKLog.Info("Buff verify: " + containerId + " -> GetBuff(" + (ids.Length > 0 ? ids[0] : "?") + ") = " + check + ".");
            }
            catch (Exception ex)
            {
                WKLog.Warn("BuffService apply failed: " + ex.Message);
            }
        }

        // Current value of a stat buff on the entity; NaN if unknown.
        internal static float Read(GameEntity target, string id)
        {
            if (target == null || !Resolve()) return float.NaN;
            try
            {
                // The holder may be null here, and ReadBack then returns NaN.
                object holder = _curBuffsField.GetValue(target);
                return ReadBack(holder, id);
            }
            catch { return float.NaN; }
        }

        /// <summary>
        /// Looks up GetBuff(string) on the holder's runtime type on every call, without caching.
        /// The cast throws if GetBuff returns anything but a float, and the catch turns that into
        /// NaN, as it does for any exception.
        /// </summary>
        private static float ReadBack(object entityBuff, string id)
        {
            if (entityBuff == null || string.IsNullOrEmpty(id)) return float.NaN;
            try
            {
                MethodInfo m = entityBuff.GetType().GetMethod("GetBuff", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
                if (m == null) return float.NaN;
                return (float)m.Invoke(entityBuff, new object[] { id });
            }
            catch { return float.NaN; }
        }

        /// <summary>
        /// Does nothing when the remove method wasn't resolved. Unlike Apply, it swallows every
        /// exception without logging.
        /// </summary>
        internal static void Remove(GameEntity entityTarget, string containerId)
        {
            try
            {
                if (entityTarget == null || !Resolve() || _removeById == null) return;
                object holder = _curBuffsField.GetValue(entityTarget);
                if (holder == null) return;
                _removeById.Invoke(holder, new object[] { containerId });
                WKLog.Info("Buff: removed " + containerId);
            }
            catch { }
        }

        /// <summary>
        /// Searches the type itself plus inherited public and protected fields; private fields of
        /// base classes are not found here, unlike in FindField.
        /// </summary>
        private static FieldInfo Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                FieldInfo f = current.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>
        /// Skips a null target, field or value, and any value whose runtime type the field can't
        /// hold. For example, a double for a float field writes nothing rather than throwing.
        /// </summary>
        private static void Set(object target, FieldInfo field, object value)
        {
            if (target == null || field == null || value == null) return;
            if (field.FieldType.IsInstanceOfType(value)) field.SetValue(target, value);
        }
    }

    // ============================================================
    // Climb speed patch (Old Bones)
    // ============================================================
    internal static class ClimbSpeedPatch
    {
        /// <summary>
        /// Searches every non-dynamic loaded assembly for methods named GetClimbMult that return
        /// float. Only the first match found gets the postfix; later matches are only counted for
        /// the log line.
        /// </summary>
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Target the method by name across all loaded assemblies.
                MethodInfo target = null;
                int matches = 0;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic) continue;
                    Type[] types;
                    // An assembly whose types fail to load is skipped as a whole.
                    try { types = asm.GetTypes(); } catch { continue; }
                    for (int i = 0; i < types.Length; i++)
                    {
                        MethodInfo[] methods;
                        try { methods = types[i].GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly); }
                        catch { continue; }
                        for (int j = 0; j < methods.Length; j++)
                        {
                            MethodInfo m = methods[j];
                            if (m.Name != "GetClimbMult" || m.ReturnType != typeof(float)) continue;
                            matches++;
                            if (target == null)
                            {
                                // Postfix is private and static, hence these binding flags.
                                MethodInfo postfix = typeof(ClimbSpeedPatch).GetMethod("Postfix", BindingFlags.Static | BindingFlags.NonPublic);
                                harmony.Patch(m, postfix: new HarmonyMethod(postfix));
                                target = m;
                            }
                        }
                    }
                }
                if (target == null)
                {
                    WKLog.Warn("GetClimbMult not found; Old Bones climb bonus disabled.");
                    return;
                }
                WKLog.Info("Patched climb multiplier: " + target.DeclaringType.FullName + "." + target.Name + " (candidates: " + matches + ")");
            }
            catch (Exception ex)
            {
                WKLog.Warn("ClimbSpeedPatch failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony hands the patched method's return value by ref, so while the penalty holds each
        /// call's result is scaled, e.g. 1.0 becomes 0.3. This applies to whatever the patched
        /// method is called for.
        /// </summary>
        private static void Postfix(ref float __result)
        {
            if (VioletOrb.ClimbPenalty) __result *= 0.3f;
        }
    }

    // ============================================================
    // Run timer HUD display
    // ============================================================
    internal class CounterDisplay : MonoBehaviour
    {
        private Component _counter;
        private PropertyInfo _textProperty;
        private string _bindingId;
        /// <summary>
        /// Finds a "text" property on the given component's runtime type, so any component with a
        /// writable text property works. Setup writes the text once right away.
        /// </summary>
        internal void Setup(Component counter, string bindingId)
        {
            _counter = counter;
            _bindingId = bindingId;
            if (counter != null) _textProperty = counter.GetType().GetProperty("text");
            UpdateText();
        }
        /// <summary>
        /// Rewrites the text every frame.
        /// </summary>
        private void Update() { UpdateText(); }

        private void UpdateText()
        {
            if (_counter == null || _textProperty == null) return;
            if (RunTimers.Instance == null) return;
            // The candle binding id selects CandleTimer; any other id, including null, shows
            // DeathTimer.
            float timer = _bindingId == "evrovia_candle_queen" ? RunTimers.Instance.CandleTimer : RunTimers.Instance.DeathTimer;
            // A negative timer leaves whatever text is already shown.
            if (timer < 0f) return;
            // Rounds up to whole seconds, e.g. 125.4 gives 126 and "02:06". Minutes are not
            // capped, so 6000 s shows "100:00".
            int total = Mathf.Max(0, Mathf.CeilToInt(timer));
            string s = (total / 60).ToString("00") + ":" + (total % 60).ToString("00");
            // A failed write, such as a read-only property, is ignored.
            try { _textProperty.SetValue(_counter, s, null); } catch { }
        }
    }

    // ============================================================
    // Counter patch: feeds the two timers into the game's standard
    // counter display (Perk.GetPerkModuleCounterText).
    // ============================================================
    internal static class CounterPatch
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // AccessTools takes "Type:Method" here; when the method is missing, nothing is
                // patched and a warning is logged.
                var target = AccessTools.Method("Perk:GetPerkModuleCounterText");
                if (target == null) { WKLog.Warn("Counter: Perk.GetPerkModuleCounterText not found."); return; }
                var postfix = typeof(CounterPatch).GetMethod("AfterGet", BindingFlags.NonPublic | BindingFlags.Static);
                harmony.Patch(target, postfix: new HarmonyMethod(postfix));
                WKLog.Info("Counter: patched Perk.GetPerkModuleCounterText.");
            }
            catch (Exception ex) { WKLog.Warn("Counter patch failed: " + ex.Message); }
        }

        /// <summary>
        /// Runs after the counter text is built for every perk. Only the two known ids get their
        /// text replaced; other perks keep the game's text.
        /// </summary>
        private static void AfterGet(object __instance, ref string __result)
        {
            try
            {
                if (__instance == null || RunTimers.Instance == null) return;
                string id = ReadId(__instance);
                float timer;
                if (id == "evrovia_candle_queen") timer = RunTimers.Instance.CandleTimer;
                else if (id == "evrovia_the_day_we_died") timer = RunTimers.Instance.DeathTimer;
                else return;
                if (timer < 0f) return;
                int total = (int)Math.Ceiling(timer);
                if (total < 0) total = 0;
                // Same rounding as CounterDisplay: 75.5 s gives 76 and "01:16".
                string core = (total / 60).ToString("00") + ":" + (total % 60).ToString("00");
                // Shown in red.
                __result = "<color=#FF4040>" + core + "</color>";
            }
            catch (Exception ex) { WKLog.Warn("Counter value failed: " + ex.Message); }
        }

        /// <summary>
        /// Reads the perk's "id" field by reflection. It returns null when the field is missing or
        /// not a string, which matches neither id, so the text is left unchanged.
        /// </summary>
        private static string ReadId(object perk)
        {
            var f = perk.GetType().GetField("id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            return f == null ? null : f.GetValue(perk) as string;
        }
    }

    // ============================================================
    // Darkness
    // Clears ambient lighting, the sun and lightmaps, attaches a
    // flashlight to the player's camera, then twice per second
    // switches off any other light source and lamp that has turned on.
    // ============================================================
    internal class DarknessEffect : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the static patch entry points reach the effect only through this.
        /// </summary>
        internal static DarknessEffect Instance;
        private GameObject _flashlightObject;
        private bool _active;
        /// <summary>
        /// The fields from here to the camera background hold the values Begin saves and End writes
        /// back.
        /// </summary>
        private Color _originalAmbient;
        private float _originalAmbientIntensity;
        private float _originalReflection;
        private AmbientMode _originalAmbientMode;
        private Light _originalSun;
        private LightmapData[] _originalLightmaps;
        /// <summary>
        /// Keeps 4 if reading QualitySettings.pixelLightCount throws in Begin.
        /// </summary>
        private int _originalPixelLights = 4;
        private bool _originalFog;
        private float _originalFogDensity;
        private Color _originalFogColor;
        private Camera _camera;
        private CameraClearFlags _originalClearFlags;
        private Color _originalBackground;
        // The lights this run switched off, and each zeroed lamp's original field values, for End
        // to put back.
        private readonly HashSet<Light> _disabledLights = new HashSet<Light>();
        /// <summary>
        /// Keyed by lamp component, with values in LampFields order. An entry is null where the
        /// lamp lacked that field, and SetField then skips it on restore.
        /// </summary>
        private readonly Dictionary<Component, object[]> _lampOriginals = new Dictionary<Component, object[]>();
        private static readonly string[] LampFields = { "lampActive", "intensity", "emissiveMult" };
        /// <summary>
        /// Unscaled time of the next enforcement pass in Update.
        /// </summary>
        private float _nextScan;
        /// <summary>
        /// Requests one lamp scan on the next DisableLights; Begin and EnforceFromPatch set it.
        /// </summary>
        private bool _lampScanNeeded = true;
        /// <summary>
        /// Cached scene lights, refetched every 5 seconds or when set to null.
        /// </summary>
        private Light[] _lights;
        private Type _lampType;
        private float _nextRefresh;

        private void Awake() { Instance = this; }

        /// <summary>
        /// Returns at once if darkness is already active or the darkness binding isn't active. It
        /// saves every setting before overwriting any, so End can put back the scene as it was.
        /// </summary>
        internal void Begin(ENT_Player player)
        {
            if (_active || !BindingState.IsActive("evrovia_darkness")) return;
            try
            {
                _active = true;
                _originalAmbient = RenderSettings.ambientLight;
                _originalAmbientIntensity = RenderSettings.ambientIntensity;
                _originalReflection = RenderSettings.reflectionIntensity;
                _originalAmbientMode = RenderSettings.ambientMode;
                _originalSun = RenderSettings.sun;
                _originalLightmaps = LightmapSettings.lightmaps;
                _originalFog = RenderSettings.fog;
                _originalFogDensity = RenderSettings.fogDensity;
                _originalFogColor = RenderSettings.fogColor;
                _camera = Camera.main;
                if (_camera != null) { _originalClearFlags = _camera.clearFlags; _originalBackground = _camera.backgroundColor; }

                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = Color.black;
                RenderSettings.ambientIntensity = 0f;
                RenderSettings.reflectionIntensity = 0f;
                RenderSettings.sun = null;
                // An empty array removes baked lighting; End restores the saved array only when it
                // was non-empty.
                LightmapSettings.lightmaps = new LightmapData[0];

                try
                {
                    _originalPixelLights = QualitySettings.pixelLightCount;
                    // Raises the pixel light limit to at least 8 but keeps a higher setting: 4
                    // becomes 8, 12 stays 12.
                    QualitySettings.pixelLightCount = Mathf.Max(8, _originalPixelLights);
                }
                catch { }

                AttachFlashlight();
                // Clearing the cache and flagging a lamp scan makes the first EnforceLighting
                // fetch fresh lights and zero lamps now, not on a later pass.
                _lights = null;
                _lampScanNeeded = true;
                EnforceLighting();
                WKLog.Info("Darkness: lightmaps cleared (" + (_originalLightmaps == null ? 0 : _originalLightmaps.Length) + "), sun removed, scene lights disabled, custom flashlight attached.");
            }
            catch (Exception ex) { WKLog.Warn("Darkness failed: " + ex.Message); }
        }

        // True when the transform belongs to the player: its camera, its
        // equipped items, its effects root, or any camera or its children.
        private static bool IsPlayerOrCameraOwned(Transform transform)
        {
            if (transform == null) return false;
            ENT_Player player = ENT_Player.GetPlayer();
            if (player != null)
            {
                if (transform.IsChildOf(player.transform)) return true;
                // Fields that are missing or hold no transform give null entries, which the loop
                // skips.
                Transform[] roots = new Transform[]
                {
                    ReadTransform(player, "camTransform"),
                    ReadTransform(player, "inventoryHandRoot"),
                    ReadTransform(player, "camRoot"),
                    ReadTransform(player, "effectsRoot"),
                };
                for (int i = 0; i < roots.Length; i++)
                {
                    if (roots[i] != null && transform.IsChildOf(roots[i])) return true;
                }
            }
            Camera[] cams = Camera.allCameras;
            for (int i = 0; i < cams.Length; i++)
            {
                if (cams[i] != null && transform.IsChildOf(cams[i].transform)) return true;
            }
            // Last resort proximity: anything within 3m of the player
            Vector3 pp = PlayerPosition();
            if (pp != Vector3.zero && Vector3.Distance(transform.position, pp) < 3f) return true;
            // Walks up the parent chain; if the object or any ancestor has one of these substrings
            // in its name, in any letter case, it is spared.
            for (Transform t = transform; t != null; t = t.parent)
            {
                string n = t.gameObject.name.ToLowerInvariant();
                if (n.Contains("flashlight") || n.Contains("headlamp") || n.Contains("lantern") || n.Contains("handitem") || n.Contains("hand_light") || n.Contains("evroviaflashlight"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the camTransform position when that field resolves, else the player's root
        /// position.
        /// </summary>
        private static Vector3 PlayerPosition()
        {
            ENT_Player player = ENT_Player.GetPlayer();
            if (player == null) return Vector3.zero;
            Transform cam = ReadTransform(player, "camTransform");
            return cam != null ? cam.position : player.transform.position;
        }

        /// <summary>
        /// Accepts a field holding any Component and returns its transform; a Transform is itself a
        /// Component, so it returns through the first branch. Other values give null.
        /// </summary>
        private static Transform ReadTransform(ENT_Player player, string fieldName)
        {
            FieldInfo f = typeof(ENT_Player).GetField(fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (f == null) return null;
            object v = f.GetValue(player);
            Component c = v as Component;
            if (c != null) return c.transform;
            return v as Transform;
        }

        /// <summary>
        /// Parents the flashlight to the player's camTransform when that field holds a Transform,
        /// else to the main camera. With neither, nothing is attached, and Update tries again each
        /// frame.
        /// </summary>
        private void AttachFlashlight()
        {
            if (_flashlightObject != null) return;
            Transform parent = null;
            ENT_Player player = ENT_Player.GetPlayer();
            if (player != null)
            {
                FieldInfo camField = typeof(ENT_Player).GetField("camTransform", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (camField != null) parent = camField.GetValue(player) as Transform;
            }
            if (parent == null)
            {
                Camera cam = Camera.main;
                if (cam == null) return;
                parent = cam.transform;
            }
            _flashlightObject = new GameObject("EvroviaFlashlight");
            _flashlightObject.transform.SetParent(parent, false);
            // Slightly right of, below and in front of the parent, in its local space.
            _flashlightObject.transform.localPosition = new Vector3(0.08f, -0.08f, 0.15f);
            _flashlightObject.transform.localRotation = Quaternion.identity;

            // Forward spotlight beam plus a short-range point glow around
            // the player.
            Light beam = _flashlightObject.AddComponent<Light>();
            beam.type = LightType.Spot;
            beam.range = 100f;
            beam.spotAngle = 80f;
            beam.intensity = 8f;
            beam.color = new Color(1f, 0.97f, 0.9f);
            beam.shadows = LightShadows.None;
            // ForcePixel renders both lights per pixel instead of per vertex.
            beam.renderMode = LightRenderMode.ForcePixel;
            beam.enabled = true;

            Light ambient = _flashlightObject.AddComponent<Light>();
            ambient.type = LightType.Point;
            ambient.range = 8f;
            ambient.intensity = 2f;
            ambient.color = new Color(1f, 0.95f, 0.85f);
            ambient.shadows = LightShadows.None;
            ambient.renderMode = LightRenderMode.ForcePixel;
            ambient.enabled = true;

            WKLog.Info("Darkness: custom flashlight attached to " + parent.name + ".");
        }

        /// <summary>
        /// Refetches all lights at most every 5 seconds unless the cache was cleared, so a light
        /// created after a fetch may stay on until the next refresh. Each enabled light of the four
        /// listed types is switched off and recorded for End, unless it sits on the flashlight
        /// object or passes IsPlayerOrCameraOwned.
        /// </summary>
        private void DisableLights()
        {
            if (_lights == null || Time.unscaledTime >= _nextRefresh)
            {
                _nextRefresh = Time.unscaledTime + 5f;
                _lights = UnityEngine.Object.FindObjectsOfType<Light>();
            }
            int disabled = 0;
            for (int i = 0; i < _lights.Length; i++)
            {
                Light light = _lights[i];
                if (light == null || !light.enabled) continue;
                if (light.gameObject == _flashlightObject) continue;
                if (IsPlayerOrCameraOwned(light.transform)) continue;
                if (light.type != LightType.Spot && light.type != LightType.Point && light.type != LightType.Directional && light.type != LightType.Area) continue;
                light.enabled = false;
                _disabledLights.Add(light);
                disabled++;
            }
            // Lamps are scanned only when a scan was requested, not on every pass.
            if (_lampScanNeeded) ScanLampsOnce();
            if (disabled > 0) WKLog.Info("Darkness: disabled " + disabled + " newly enabled light(s).");
        }

        /// <summary>
        /// The flag is cleared before the work, so a scan that throws isn't retried every half
        /// second. The logged count includes every lamp found and zeroed, whatever its state was.
        /// </summary>
        private void ScanLampsOnce()
        {
            _lampScanNeeded = false;
            try
            {
                _lampType = HarmonyLib.AccessTools.TypeByName("CL_Lamp");
                if (_lampType == null) return;
                UnityEngine.Object[] all = UnityEngine.Object.FindObjectsOfType(_lampType);
                int done = 0;
                for (int i = 0; i < all.Length; i++)
                {
                    Component lamp = all[i] as Component;
                    if (lamp == null) continue;
                    if (IsPlayerOrCameraOwned(lamp.transform)) continue;
                    SaveLamp(lamp);
                    SetField(lamp, _lampType, "lampActive", false);
                    SetField(lamp, _lampType, "intensity", 0f);
                    SetField(lamp, _lampType, "emissiveMult", 0f);
                    done++;
                }
                WKLog.Info("Darkness: switched off " + done + " active lamp(s).");
            }
            catch (Exception ex) { WKLog.Warn("Darkness lamps failed: " + ex.Message); }
        }

        // Only the first zeroing of a lamp is saved, so End gets the values it had before the run.
        private void SaveLamp(Component lamp)
        {
            if (_lampOriginals.ContainsKey(lamp)) return;
            object[] values = new object[LampFields.Length];
            for (int i = 0; i < LampFields.Length; i++)
            {
                // Reads through the lamp's runtime type; a missing field stores null.
                FieldInfo f = lamp.GetType().GetField(LampFields[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                values[i] = f == null ? null : f.GetValue(lamp);
            }
            _lampOriginals[lamp] = values;
        }

        /// <summary>
        /// Same rule as BuffService.Set: missing fields, null values and mismatched types are
        /// skipped. A lamp field saved as null is therefore left alone on restore.
        /// </summary>
        private static void SetField(object target, Type type, string name, object value)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (f == null || value == null) return;
            if (f.FieldType.IsInstanceOfType(value)) f.SetValue(target, value);
        }

        /// <summary>
        /// Reapplies every override on each pass, so any setting changed back since the last pass
        /// is overwritten within half a second. Fog is only turned off here, and Begin relies on
        /// its own call to this. Camera.main is re-fetched each time, but End restores only the
        /// camera saved in Begin.
        /// </summary>
        private void EnforceLighting()
        {
            try
            {
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.ambientLight = Color.black;
                RenderSettings.ambientIntensity = 0f;
                RenderSettings.reflectionIntensity = 0f;
                RenderSettings.sun = null;
                RenderSettings.fog = false;
                RenderSettings.fogDensity = 0f;
                RenderSettings.fogColor = Color.black;
                // Reassigns only when lightmaps are present, avoiding a new empty array every
                // pass.
                if (LightmapSettings.lightmaps.Length > 0) LightmapSettings.lightmaps = new LightmapData[0];
                Camera main = Camera.main;
                if (main != null)
                {
                    main.clearFlags = CameraClearFlags.SolidColor;
                    main.backgroundColor = Color.black;
                }
                DisableLights();
            }
            catch (Exception ex) { WKLog.Warn("Darkness enforce failed: " + ex.Message); }
        }

        /// <summary>
        /// Runs after a level spawns. It clears the light cache and requests a lamp scan, so the
        /// new level's lights are caught at once rather than up to 5 seconds later.
        /// </summary>
        internal static void EnforceFromPatch()
        {
            if (Instance != null && Instance.Active)
            {
                Instance._lights = null;
                Instance._lampScanNeeded = true;
                Instance.EnforceLighting();
            }
        }

        /// <summary>
        /// Runs after a lamp's OnEnable, saving the lamp's values once and zeroing the same three
        /// fields as the scan, through the lamp's own type.
        /// </summary>
        internal static void ZeroLampFromPatch(Component lamp)
        {
            if (Instance == null || !Instance.Active || lamp == null) return;
            if (IsPlayerOrCameraOwned(lamp.transform)) return;
            Instance.SaveLamp(lamp);
            SetField(lamp, lamp.GetType(), "lampActive", false);
            SetField(lamp, lamp.GetType(), "intensity", 0f);
            SetField(lamp, lamp.GetType(), "emissiveMult", 0f);
        }

        internal bool Active { get { return _active; } }

        /// <summary>
        /// Timing uses unscaled time, so enforcement continues while the game's time scale is 0.
        /// Any exception clears _active, which stops further passes and makes End return at its
        /// guard.
        /// </summary>
        private void Update()
        {
            if (!_active) return;
            try
            {
                if (Time.unscaledTime >= _nextScan)
                {
                    _nextScan = Time.unscaledTime + 0.5f;
                    EnforceLighting();
                }
                // Re-creates the flashlight if its object was destroyed, e.g. along with its
                // parent.
                if (_flashlightObject == null) { AttachFlashlight(); }
                else
                {
                    Light light = _flashlightObject.GetComponent<Light>();
                    if (light != null && !light.enabled) light.enabled = true;
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("Darkness update failed: " + ex.Message);
                _active = false;
            }
        }

        internal void End()
        {
            // Only a run that Begin darkened has saved lighting to put back. Clearing _active first
            // stops Update and the patch hooks from re-darkening the scene while it is being restored.
            if (!_active) return;
            _active = false;
            try
            {
                RenderSettings.ambientMode = _originalAmbientMode;
                RenderSettings.ambientLight = _originalAmbient;
                RenderSettings.ambientIntensity = _originalAmbientIntensity;
                RenderSettings.reflectionIntensity = _originalReflection;
                RenderSettings.sun = _originalSun;
                // A null or empty saved array leaves the current lightmaps unchanged.
                if (_originalLightmaps != null && _originalLightmaps.Length > 0) LightmapSettings.lightmaps = _originalLightmaps;
                try { QualitySettings.pixelLightCount = _originalPixelLights; } catch { }
                RenderSettings.fog = _originalFog;
                RenderSettings.fogDensity = _originalFogDensity;
                RenderSettings.fogColor = _originalFogColor;
                if (_camera != null) { _camera.clearFlags = _originalClearFlags; _camera.backgroundColor = _originalBackground; }
                // Lights and lamps that are gone with their level are skipped.
                foreach (Light light in _disabledLights) if (light != null) light.enabled = true;
                foreach (KeyValuePair<Component, object[]> lamp in _lampOriginals)
                    if (lamp.Key != null)
                        for (int i = 0; i < LampFields.Length; i++) SetField(lamp.Key, lamp.Key.GetType(), LampFields[i], lamp.Value[i]);
            }
            catch { }
            // Runs outside the try, so the next Begin starts with empty records even if restoring
            // threw.
            _disabledLights.Clear();
            _lampOriginals.Clear();
            if (_flashlightObject != null)
            {
                // Destroying the object also removes both lights on it.
                UnityEngine.Object.Destroy(_flashlightObject);
                _flashlightObject = null;
            }
        }
    }

    // Lamps that switch on and newly spawned levels get darkness
    // re-applied here.
    internal static class DarknessPatches
    {
        /// <summary>
        /// Each target is patched on its own, so a missing one is logged and skipped without
        /// stopping the other.
        /// </summary>
        internal static void Apply(Harmony harmony)
        {
            TryPatch("CL_Lamp:OnEnable", "AfterLampEnable");
            TryPatch("M_Level:OnSpawn", "AfterLevelSpawn");
        }

        private static void TryPatch(string target, string postfixName)
        {
            try
            {
                var method = AccessTools.Method(target);
                if (method == null) { WKLog.Warn("Darkness: " + target + " not found."); return; }
                var postfix = typeof(DarknessPatches).GetMethod(postfixName, BindingFlags.NonPublic | BindingFlags.Static);
                if (postfix == null) return;
                // Each patch is registered under a Harmony instance with this fixed id.
                var harmony = new Harmony("evrovia.bindings.selected.darkness");
                harmony.Patch(method, postfix: new HarmonyMethod(postfix));
                WKLog.Info("Darkness: patched " + target + ".");
            }
            catch (Exception ex) { WKLog.Warn("Darkness patch " + target + " failed: " + ex.Message); }
        }

        /// <summary>
        /// __instance is the lamp being enabled; an instance that isn't a Component is ignored.
        /// </summary>
        private static void AfterLampEnable(object __instance)
        {
            Component lamp = __instance as Component;
            if (lamp != null) DarknessEffect.ZeroLampFromPatch(lamp);
        }

        /// <summary>
        /// Takes no parameters, so Harmony passes it nothing from the patched call.
        /// </summary>
        private static void AfterLevelSpawn()
        {
            DarknessEffect.EnforceFromPatch();
        }
    }
}
