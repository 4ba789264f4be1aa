/*
 * Plays a camera backflip when the "evrovia_backflip" binding is active. A Harmony postfix on the
 * player's Jump starts a flip through the static Instance. A postfix on the camera's LateUpdate
 * then adds, each frame, a pitch rotation that eases from 0 to -360 degrees over Duration. Begin
 * must be given the player first, because it reads the camera transform from the player's
 * camTransform field; without a camera no flip starts or advances.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // A jump starts the flip; the camera update applies it frame by frame.
    internal class BackflipEffect : MonoBehaviour
    {
        /// <summary>
        /// Flip length in unscaled seconds.
        /// </summary>
        private const float Duration = 0.55f;
        /// <summary>
        /// Set by Awake, so the last component to wake is the one the patches drive.
        /// </summary>
        internal static BackflipEffect Instance;

        private ENT_Player _player;
        private Transform _cam;
        private bool _running;
        private float _start;
        private float _applied;

        private void Awake()
        {
            Instance = this;
        }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _cam = null;
            _running = false;
            _applied = 0f;
            // With no player the camera stays null, so TryStart refuses every jump until Begin is
            // called again.
            if (player == null)
                return;
            FieldInfo cam = typeof(ENT_Player).GetField("camTransform", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (cam != null)
                _cam = cam.GetValue(player) as Transform;
            WKLog.Info("Backflip: camera = " + (_cam == null ? "<none>" : _cam.name));
        }

        internal void End()
        {
            Finish();
            _player = null;
        }

        internal void TryStart()
        {
            // A jump during a running flip is ignored rather than restarting it.
            if (_running || _cam == null || !BindingState.IsActive("evrovia_backflip"))
                return;
            _running = true;
            // Unscaled time keeps the flip's length fixed when Time.timeScale changes.
            _start = Time.unscaledTime;
            _applied = 0f;
        }

        private void Finish()
        {
            _running = false;
            _applied = 0f;
        }

        internal void ApplyFlip()
        {
            if (!_running || _cam == null)
                return;
            // Fraction of the flip elapsed; once it reaches 1 the flip ends without a final
            // rotation.
            float raw = (Time.unscaledTime - _start) / Duration;
            if (raw >= 1f)
            {
                _running = false;
                _applied = 0f;
                return;
            }
            // Smoothstep easing, 3r² − 2r³, so the turn starts and ends slowly. Example: r = 0.5
            // gives 0.5, an angle of −180; r = 0.25 gives 0.15625, about −56 degrees.
            float smooth = raw * raw * (3f - 2f * raw);
            float angle = -360f * smooth;
            // The angle is the total for the elapsed time, not a per-frame step. Multiplying on
            // the right turns the camera about its own local X axis, on top of the rotation
            // LateUpdate left.
            _cam.rotation = _cam.rotation * Quaternion.Euler(angle, 0f, 0f);
            _applied = angle;
        }

        internal static void Apply(Harmony harmony)
        {
            try
            {
                // Each hook is looked up and patched separately, so a missing Jump still lets the
                // camera hook install; an exception skips any patch not yet made.
                MethodInfo jump = AccessTools.Method("ENT_Player:Jump");
                if (jump != null)
                {
                    MethodInfo after = typeof(BackflipEffect).GetMethod("AfterJump", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(jump, postfix: new HarmonyMethod(after));
                    WKLog.Info("Backflip: patched ENT_Player.Jump.");
                }
                else
                {
                    WKLog.Warn("Backflip: ENT_Player.Jump not found.");
                }

                MethodInfo cam = AccessTools.Method("CL_CameraControl:LateUpdate");
                if (cam != null)
                {
                    MethodInfo after = typeof(BackflipEffect).GetMethod("AfterCameraUpdate", BindingFlags.Static | BindingFlags.NonPublic);
                    harmony.Patch(cam, postfix: new HarmonyMethod(after));
                    WKLog.Info("Backflip: patched CL_CameraControl.LateUpdate.");
                }
                else
                {
                    WKLog.Warn("Backflip: CL_CameraControl.LateUpdate not found.");
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("Backflip patch failed: " + ex.Message);
            }
        }

        private static void AfterJump()
        {
            if (Instance != null)
                Instance.TryStart();
        }

        private static void AfterCameraUpdate()
        {
            if (Instance != null)
                Instance.ApplyFlip();
        }
    }
}
