/*
 * Implements both parts of the Echo binding ('evrovia_echo'): a component that makes denizens in
 * loaded scenes invisible, and Harmony prefixes that make sounds louder. Begin arms
 * EchoInvisibilityEffect after reading the binding state, its Update then hides new denizens on a
 * one-second timer, and End stops it. EchoPatch hooks matching PlaySound overloads once and checks
 * the binding on every call, so the volume boost follows the binding without patching again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TrinketAndBindingFramework;
using UnityEngine;

namespace BrisaVio
{
    // Echo: hides the renderers of every denizen in loaded scenes, checking once a second for the first ten minutes.
    internal class EchoInvisibilityEffect : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recently awakened instance.
        /// </summary>
        internal static EchoInvisibilityEffect Instance;
        /// <summary>
        /// Ids of GameObjects already hidden; static, so all instances share it, and Begin clears
        /// it.
        /// </summary>
        private static readonly HashSet<int> Hidden = new HashSet<int>();
        private bool _active;
        private Type _denizenType;
        private float _next;
        private float _stopAt;
        private int _hiddenCount;
        private bool _logged;

        private void Awake()
        {
            Instance = this;
        }
        /// <summary>
        /// Resets the per-run state and opens a window of 600 seconds of unscaled time from this
        /// call; setting _next to 0 makes the first Update scan at once. Without a Denizen type the
        /// effect stays off.
        /// </summary>
        internal void Begin(ENT_Player player)
        {
            _active = BindingState.IsActive("evrovia_echo");
            Hidden.Clear();
            _hiddenCount = 0;
            _logged = false;
            _next = 0f;
            _stopAt = Time.unscaledTime + 600f;
            if (!_active) { return; }
            _denizenType = AccessTools.TypeByName("Denizen");
            if (_denizenType == null)
            {
                WKLog.Warn("Echo: Denizen type not found.");
                _active = false;
            }
        }
        internal void End()
        {
            _active = false;
        }
        private void Update()
        {
            // Unscaled time keeps the one-second interval and the stop time running even when the
            // game's timescale is changed or zero.
            if (!_active || Time.unscaledTime < _next || Time.unscaledTime > _stopAt) { return; }
            _next = Time.unscaledTime + 1f;
            try
            {
                // FindObjectsOfTypeAll also returns prefabs and other objects that are not in a
                // scene; the IsValid check skips those and keeps only scene instances.
                foreach (UnityEngine.Object found in Resources.FindObjectsOfTypeAll(_denizenType))
                {
                    Component denizen = found as Component;
                    if (denizen == null || !denizen.gameObject.scene.IsValid()) { continue; }
                    int id = denizen.gameObject.GetInstanceID();
                    // Each GameObject is hidden once; renderers it gains or that are enabled again
                    // later are not touched again.
                    if (!Hidden.Add(id)) { continue; }
                    // The true argument includes inactive children, so renderers that become
                    // active later start out disabled.
                    Renderer[] renderers = denizen.GetComponentsInChildren<Renderer>(true);
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (renderers[i] != null) { renderers[i].enabled = false; }
                    }
                    _hiddenCount++;
                }
                // The message is logged once, with the count reached by the first tick that hid
                // anything.
                if (_hiddenCount > 0 && !_logged)
                {
                    _logged = true;
                    WKLog.Info("Echo: " + _hiddenCount + " denizen(s) made invisible.");
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("Echo invisibility failed: " + ex.Message);
                // Any failure turns the scan off until the next Begin.
                _active = false;
            }
        }
    }

    // Echo: raises the volume of the game's PlaySound calls while the binding is active.
    internal static class EchoPatch
    {
        private const float Loudness = 1.6f;

        internal static void Apply(Harmony harmony)
        {
            int patched = 0;
            patched += PatchType(harmony, "AudioManager", 9);
            patched += PatchType(harmony, "UT_AudioClipHandler", 2);
            WKLog.Info("Echo: patched " + patched + " sound method(s) for loudness.");
        }
        /// <summary>
        /// Prefixes every PlaySound overload of the type that has exactly parameterCount parameters
        /// and a float parameter named volume. Harmony binds the prefix's ref volume argument by
        /// that name, so other overloads are left alone. Returns how many were patched; an overload
        /// that fails to patch is logged and skipped.
        /// </summary>
        private static int PatchType(Harmony harmony, string typeName, int parameterCount)
        {
            try
            {
                Type type = AccessTools.TypeByName(typeName);
                if (type == null) { WKLog.Warn("Echo: type " + typeName + " not found."); return 0; }
                MethodInfo before = typeof(EchoPatch).GetMethod("BeforePlaySound", BindingFlags.Static | BindingFlags.NonPublic);
                int count = 0;
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (method.Name != "PlaySound") { continue; }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != parameterCount || !Array.Exists(parameters, p => p.Name == "volume" && p.ParameterType == typeof(float))) { continue; }
                    try
                    {
                        harmony.Patch(method, new HarmonyMethod(before), null, null, null, null);
                        count++;
                    }
                    catch (Exception ex) { WKLog.Warn("Echo: cannot patch " + typeName + ".PlaySound(" + parameters.Length + " params): " + ex.Message); }
                }
                return count;
            }
            catch (Exception ex)
            {
                WKLog.Warn("Echo: scanning " + typeName + " failed: " + ex.Message);
                return 0;
            }
        }
        private static void BeforePlaySound(ref float volume)
        {
            // Scales at call time, so nothing changes while the binding is off. Example: a volume
            // of 0.5 becomes 0.8.
            if (BindingState.IsActive("evrovia_echo")) { volume = volume * Loudness; }
        }
    }
}
