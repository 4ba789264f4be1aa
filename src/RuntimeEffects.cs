using System;
using UnityEngine;

namespace BrisaVio
{
    // The run's per-frame driver: keeps the mass forms, the breakroom check, the spawn injector
    // and Have Rest's stamina drain going while a run is live.
    internal class RuntimeEffects : MonoBehaviour
    {
        internal static RuntimeEffects Instance;
        private const float RestStaminaDrainPerSecond = 0.05f;
        private ENT_Player _player;

        private void Awake() { Instance = this; }

        internal void Begin(ENT_Player player) { _player = player; }

        internal void End() { _player = null; }

        private void Update()
        {
            if (_player == null || !RunContext.InRun) return;
            try
            {
                if (BindingState.IsActive("evrovia_face_to_face")) MassForms.EnsureFace(_player);
                if (BindingState.IsActive("evrovia_trinity")) MassForms.EnsureHunter(_player);
                if (MassForms.ActiveLimit() >= 0f)
                {
                    MassForms.EnsureMass(_player);
                    MassForms.ClampDistance(_player);
                }
                TakeASliceFoodPatch.TickBreakroom();
                // Only for the bindings that start it: its 120 s window outlives the run.
                if (BindingState.IsActive("evrovia_infected") || BindingState.IsActive("evrovia_spooky_time"))
                    SpawnInjector.Tick();
                if (BindingState.IsActive("evrovia_have_rest"))
                    _player.DamageGripStrength(RestStaminaDrainPerSecond * Time.deltaTime, false);
            }
            catch (Exception e) { WKLog.Warn("Runtime effects failed: " + e.Message); }
        }
    }
}
