/*
 * Places mask prefabs from the "spooky" pool near the player while its binding is active. Begin
 * arms it for a run, with a first attempt 10 seconds later and further ones every 30 seconds, up
 * to 10 spawns that succeed; End disarms it. Safe areas pause spawning, and an empty pool turns it
 * off until the next Begin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrisaVio
{
    // Spawns masks near the player at intervals while the run is outside
    // a safe area.
    internal class SpookySpawner : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently woken component is the one reachable through it.
        /// </summary>
        internal static SpookySpawner Instance;

        private const float Interval = 30f;
        private const int MaxSpawns = 10;
        private ENT_Player _player;
        private bool _active;
        private float _next;
        private int _spawned;
        private bool _loggedSafe;

        private void Awake() { Instance = this; }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _active = BindingState.IsActive("evrovia_spooky_time");
            _next = Time.unscaledTime + 10f;
            _spawned = 0;
            if (_active)
                WKLog.Info("Spooky Time: masks will appear anywhere (pool=" + DenizenCatalog.Get("spooky").Count
                    + ", max " + MaxSpawns + ").");
        }

        internal void End()
        {
            _player = null;
            _active = false;
        }

        private void Update()
        {
            if (!_active || _player == null || _spawned >= MaxSpawns) return;
            if (Time.unscaledTime < _next) return;
            // The timer advances before the safe-area check, so leaving a safe area can still mean
            // up to 30 seconds before the next try.
            _next = Time.unscaledTime + Interval;
            if (MassForms.InSafeArea())
            {
                if (!_loggedSafe)
                {
                    _loggedSafe = true;
                    WKLog.Info("Spooky Time: waiting for a non-safe area before spawning.");
                }
                return;
            }
            _loggedSafe = false;
            List<GameObject> pool = DenizenCatalog.Get("spooky");
            if (pool.Count == 0)
            {
                WKLog.Warn("Spooky Time: no mask prefab in the denizen database.");
                // An empty pool stays off until Begin runs again.
                _active = false;
                return;
            }
            var prefab = pool[Random.Range(0, pool.Count)];
            // Counted only when a spawned object comes back, so failed placements do not use up
            // the limit of ten.
            if (ManualSpawn.NearPlayer(prefab, _player, 14f, "Spooky Time") != null) _spawned++;
        }
    }
}
