/*
 * While the nerotmesis binding is active and the player is off the ground and moving, a 35% roll
 * every 3 s forces the player off a handhold through a reflected DropHang, then makes the nearest
 * CL_Handhold within 3 m blink. Blinks are FlashState records that toggle one renderer every 0.25
 * s for 3 s and re-enable it when they end. UpdateFlashes advances them at the start of each
 * Update, and End re-enables any renderer still blinking. Missing reflected methods turn parts
 * into no-ops: no IsGrounded or GetVelocity means no slip, and no DropHang means neither a drop
 * nor a blink.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TrinketAndBindingFramework;

namespace BrisaVio
{
    // Nerotmesis: while hanging, every 3s chance to slip off the handhold, and a nearby
    // handhold blinks out for a while.
    internal class NerotmesisEffect : MonoBehaviour
    {
        internal static NerotmesisEffect Instance;
        private const float CheckInterval = 3f;
        /// <summary>
        /// A roll above this value skips the slip, so the slip happens for values in 0..0.35, about
        /// 35% of checks.
        /// </summary>
        private const float SlipChance = 0.35f;
        private const float FlashTime = 3f;
        private ENT_Player _player;
        private MethodInfo _dropHang;
        private MethodInfo _isGrounded;
        private MethodInfo _getVelocity;
        private Type _handholdType;
        private float _nextCheck;
        private bool _active;
        private readonly List<FlashState> _flashes = new List<FlashState>();

        void Awake() { Instance = this; }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _active = BindingState.IsActive("evrovia_nerotmesis");
            // Zero lets the first eligible Update check at once.
            _nextCheck = 0f;
            _flashes.Clear();
            if (!_active) return;
            ResolveApi();
            WKLog.Info("Nerotmesis: slip chance " + SlipChance + " every " + CheckInterval + "s while hanging.");
        }

        internal void End()
        {
            _player = null;
            _active = false;
            RestoreFlashes();
        }

        private void ResolveApi()
        {
            MethodInfo[] all = typeof(ENT_Player).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < all.Length; i++)
            {
                // Only a five-parameter DropHang is accepted, because Slip passes exactly five
                // arguments in a fixed order.
                if (all[i].Name == "DropHang" && all[i].GetParameters().Length == 5) _dropHang = all[i];
                else if (all[i].Name == "IsGrounded" && all[i].GetParameters().Length == 0) _isGrounded = all[i];
                else if (all[i].Name == "GetVelocity" && all[i].GetParameters().Length == 0 && all[i].ReturnType == typeof(Vector3)) _getVelocity = all[i];
            }
            _handholdType = AccessToolsType("CL_Handhold");
            WKLog.Info("Nerotmesis: dropHang=" + (_dropHang != null) + " grounded=" + (_isGrounded != null) + " handhold=" + (_handholdType != null));
        }

        private static Type AccessToolsType(string name)
        {
            return HarmonyLib.AccessTools.TypeByName(name);
        }

        void Update()
        {
            if (!_active || _player == null) return;
            try
            {
                // Flashes advance every frame, ahead of the interval gate.
                UpdateFlashes();
                if (Time.unscaledTime < _nextCheck) return;
                // The interval is spent even when the grounded or velocity checks below end the
                // attempt.
                _nextCheck = Time.unscaledTime + CheckInterval;
                if (IsGrounded()) return; // only hanging
                // A player hanging still, under 0.2 speed, is never rolled against.
                if (GetVelocity().magnitude < 0.2f) return;
                if (UnityEngine.Random.value > SlipChance) return;
                Slip();
            }
            catch (System.Exception e) { WKLog.Warn("Nerotmesis failed: " + e.Message); _active = false; }
        }

        private void Slip()
        {
            if (_dropHang == null) return;
            // The argument types must fit the resolved overload; a mismatch throws, and the catch
            // in Update turns the effect off.
            _dropHang.Invoke(_player, new object[] { 0.5f, 0.2f, false, "nerotmesis", false });
            WKLog.Info("Nerotmesis: slipped off a handhold.");
            // blink a nearby handhold out for a moment
            Component handhold = NearestHandhold(3f);
            if (handhold != null) StartFlash(handhold);
        }

        private Component NearestHandhold(float radius)
        {
            if (_handholdType == null) return null;
            UnityEngine.Object[] all = Resources.FindObjectsOfTypeAll(_handholdType);
            Component best = null;
            // Starting bestDist at the radius means only handholds strictly closer than 3 m
            // qualify; when none do, the result is null.
            float bestDist = radius;
            for (int i = 0; i < all.Length; i++)
            {
                Component c = all[i] as Component;
                if (c == null) continue;
                if (!c.gameObject.scene.IsValid()) continue;
                float d = Vector3.Distance(c.transform.position, _player.transform.position);
                if (d < bestDist) { best = c; bestDist = d; }
            }
            return best;
        }

        private void StartFlash(Component handhold)
        {
            // Only the first Renderer found in the children blinks.
            Renderer r = handhold.GetComponentInChildren<Renderer>();
            if (r == null) return;
            FlashState f = new FlashState();
            f.Renderer = r;
            f.EndTime = Time.unscaledTime + FlashTime;
            // The renderer is assumed visible at the start, so the first toggle hides it after
            // 0.25 s; over 3 s it flips about 12 times.
            f.NextToggle = Time.unscaledTime + 0.25f;
            f.On = true;
            _flashes.Add(f);
            WKLog.Info("Nerotmesis: " + handhold.name + " blinking for " + FlashTime + "s.");
        }

        private void UpdateFlashes()
        {
            // Iterating backward keeps RemoveAt from skipping the next entry.
            for (int i = _flashes.Count - 1; i >= 0; i--)
            {
                FlashState f = _flashes[i];
                if (f.Renderer == null || Time.unscaledTime >= f.EndTime)
                {
                    // A destroyed renderer is simply dropped, while an expired one is shown again
                    // so it does not stay hidden.
                    if (f.Renderer != null) f.Renderer.enabled = true;
                    _flashes.RemoveAt(i);
                    continue;
                }
                if (Time.unscaledTime >= f.NextToggle)
                {
                    f.NextToggle = Time.unscaledTime + 0.25f;
                    f.On = !f.On;
                    f.Renderer.enabled = f.On;
                }
            }
        }

        private void RestoreFlashes()
        {
            for (int i = 0; i < _flashes.Count; i++)
                if (_flashes[i].Renderer != null) _flashes[i].Renderer.enabled = true;
            _flashes.Clear();
        }

        private class FlashState
        {
            internal Renderer Renderer;
            internal float EndTime;
            internal float NextToggle;
            internal bool On;
        }

        private bool IsGrounded()
        {
            return _isGrounded == null || (bool)_isGrounded.Invoke(_player, null); // unknown counts as grounded
        }

        private Vector3 GetVelocity()
        {
            // A missing GetVelocity gives zero, which always fails the 0.2 speed check in Update.
            return _getVelocity == null ? Vector3.zero : (Vector3)_getVelocity.Invoke(_player, null);
        }
    }
}
