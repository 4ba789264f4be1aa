/*
 * Two parts work together under the myopia binding. A Harmony postfix on
 * BaseCRTEffect.CalculateBlurWeight raises the blur weight to at least 0.55, or forces it to 0
 * while the player is focusing. MyopiaTeleportEffect decides focusing in Update: holding F with
 * grip stamina above 0.01 drains stamina and builds hold time, and after 8 s one charge is spent
 * on a teleport along the camera's forward. The postfix reads the static Focusing flag, which
 * depends on Instance being set in Awake. Begin must run with the binding active before the effect
 * does anything.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using TrinketAndBindingFramework;

namespace BrisaVio
{
    // Myopia: hold F to focus for 8s and you teleport. Two pieces: a floor on the vanilla
    // blur weight while Myopia is active, and the hold + stamina cost + teleport itself.
    internal static class MyopiaPatch
    {
        internal static void Apply(Harmony harmony)
        {
            try
            {
                // If the patch fails, the failure is only logged; the teleport part still runs,
                // but without the blur changes.
                MethodInfo target = AccessTools.Method("BaseCRTEffect:CalculateBlurWeight");
                if (target == null) { WKLog.Warn("Myopia: BaseCRTEffect.CalculateBlurWeight not found."); return; }
                // The postfix is found by its name string, so renaming AfterBlurWeight leaves post
                // null.
                MethodInfo post = typeof(MyopiaPatch).GetMethod("AfterBlurWeight", BindingFlags.NonPublic | BindingFlags.Static);
                harmony.Patch(target, postfix: new HarmonyMethod(post));
                WKLog.Info("Myopia: patched BaseCRTEffect.CalculateBlurWeight.");
            }
            catch (System.Exception e) { WKLog.Warn("Myopia patch failed: " + e.Message); }
        }

        /// <summary>
        /// Harmony's ref __result lets the postfix rewrite the original return value.
        /// </summary>
        private static void AfterBlurWeight(ref float __result)
        {
            if (!BindingState.IsActive("evrovia_myopia")) return;
            // focusing holds the blur weight at zero, clean image
            if (MyopiaTeleportEffect.Focusing) { __result = 0f; return; }
            // The floor only ever raises the value; for example, 0.3 becomes 0.55 and 0.8 stays as
            // it is.
            if (__result < 0.55f) __result = 0.55f;
        }
    }

    // Hold F: stamina drains while the view is clear, and after 8s you teleport forward.
    internal class MyopiaTeleportEffect : MonoBehaviour
    {
        internal static MyopiaTeleportEffect Instance;
        /// <summary>
        /// Charges are refilled only in Begin.
        /// </summary>
        private const int MaxCharges = 2;
        private const float FocusTime = 8f;
        /// <summary>
        /// Scaled by frame time before being passed to DamageGripStrength, so a full 8 s focus
        /// requests 0.5 × 8 = 4 in total, in whatever unit that method uses.
        /// </summary>
        private const float FocusStaminaPerSecond = 0.5f;
        private const float TeleportDistance = 14f;
        private ENT_Player _player;
        private Transform _cam;
        private int _charges;
        private bool _active;
        private float _held;
        private MethodInfo _damageGrip;
        private MethodInfo _lowestGrip;
        private MethodInfo _teleport;
        private MethodInfo _isGrounded;

        internal static bool Focusing { get { return Instance != null && Instance._focusing; } }
        private bool _focusing;
        void Awake() { Instance = this; }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _charges = MaxCharges;
            _held = 0f;
            _focusing = false;
            // The binding is read only here, so a change takes effect at the next Begin.
            _active = BindingState.IsActive("evrovia_myopia");
            if (!_active) return;
            ResolveApi();
            FieldInfo camField = typeof(ENT_Player).GetField("camTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            _cam = camField == null ? null : camField.GetValue(player) as Transform;
            WKLog.Info("Myopia: " + _charges + " teleport charge(s); hold F to focus, " + FocusTime + "s to teleport.");
        }

        internal void End()
        {
            _player = null;
            _cam = null;
            _active = false;
            _focusing = false;
        }

        private void ResolveApi()
        {
            MethodInfo[] all = typeof(ENT_Player).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < all.Length; i++)
            {
                // Methods are matched by name and parameter count only; if several overloads
                // match, the last one in the array wins.
                if (all[i].Name == "DamageGripStrength" && all[i].GetParameters().Length == 2) _damageGrip = all[i];
                else if (all[i].Name == "GetLowestGripStrength" && all[i].GetParameters().Length == 0) _lowestGrip = all[i];
                else if (all[i].Name == "Teleport" && all[i].GetParameters().Length == 1) _teleport = all[i];
                else if (all[i].Name == "IsGrounded" && all[i].GetParameters().Length == 0) _isGrounded = all[i];
            }
        }

        void Update()
        {
            // Clearing _focusing here makes the postfix fall back to the 0.55 floor while the game
            // is paused or the effect is off.
            if (!_active || _player == null || PauseState.IsPaused) { _focusing = false; return; }
            try
            {
                bool holding = Input.GetKey(KeyCode.F);
                // stamina is the gate: out of it, no focusing and no blur floor
                bool hasStamina = LowestGrip() > 0.01f;
                _focusing = holding && hasStamina;
                // Releasing F discards progress, so the 8 s must be held in one stretch.
                if (!holding) { _held = 0f; return; }
                // Running out of stamina while still holding keeps _held, so progress resumes once
                // stamina returns.
                if (!hasStamina) return;
                if (_damageGrip != null)
                    _damageGrip.Invoke(_player, new object[] { FocusStaminaPerSecond * Time.unscaledDeltaTime, false });
                _held += Time.unscaledDeltaTime;
                // With no charges left, holding still drains stamina and keeps the view clear, but
                // no teleport happens.
                if (_held >= FocusTime && _charges > 0)
                {
                    _held = 0f;
                    DoTeleport();
                }
            }
            catch (System.Exception e) { WKLog.Warn("Myopia focus failed: " + e.Message); _active = false; }
        }

        private void DoTeleport()
        {
            if (_teleport == null) return;
            Vector3 fwd = _cam == null ? _player.transform.forward : _cam.forward;
            // The target is 14 m along the view direction and 1.5 m up. A downward ray of up to 25
            // m then snaps it to 0.1 m above the ground; on a miss the raised point is used as it
            // is.
            Vector3 dest = _player.transform.position + fwd * TeleportDistance + Vector3.up * 1.5f;
            RaycastHit hit;
            if (Physics.Raycast(dest, Vector3.down, out hit, 25f, -1, UnityEngine.QueryTriggerInteraction.Ignore))
                dest = hit.point + Vector3.up * 0.1f;
            _teleport.Invoke(_player, new object[] { dest });
            _charges--;
            WKLog.Info("Myopia: teleported after " + FocusTime + "s focus, " + _charges + " charge(s) left.");
        }

        private float LowestGrip()
        {
            // unknown (no API on this build) counts as full: don't starve Myopia over a missing method
            return _lowestGrip == null ? 1f : (float)_lowestGrip.Invoke(_player, null);
        }
    }
}
