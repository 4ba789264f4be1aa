/*
 * Spawns up to 8 denizens near the player while the evrovia_hostility_from_periphery binding is
 * active, favouring small denizens that LambdaCatalog lists. Begin arms the spawner and schedules
 * the first attempt 15 seconds out. Update then tries once every 45 seconds of unscaled time,
 * skipping turns inside safe areas, until eight spawns have succeeded or End clears the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaVio
{
    // "Hostility from the periphery": up to 8 random spawns near the
    // player, only in non-safe areas, preferring LAMBDA types among the
    // small denizens.
    internal class HostilitySpawner : MonoBehaviour
    {
        const float Interval = 45f;
        const int MaxSpawns = 8;

        internal static HostilitySpawner Instance;

        ENT_Player _player;

        bool _active;

        float _next;

        int _spawned;

        bool _loggedSafe;

        void Awake()
        {
            Instance = this;
        }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _active = BindingState.IsActive("evrovia_hostility_from_periphery");
            // With the first attempt at 15 seconds and 45 seconds between attempts, the eighth
            // spawn comes no sooner than 15 + 7 × 45 = 330 seconds after Begin.
            _next = Time.unscaledTime + 15f;
            _spawned = 0;
            if (!_active) return;
            List<GameObject> lambda = LambdaCatalog.Get();
            if (lambda.Count <= 0)
            {
                DenizenCatalog.Get("small");
            }
            WKLog.Info("Hostility: LAMBDA pool = " + lambda.Count
                + " (fallback small=" + DenizenCatalog.Get("small").Count + "), max " + MaxSpawns + " spawns.");
        }

        internal void End()
        {
            _player = null;
            _active = false;
        }

        void Update()
        {
            if (!_active || _player == null || _spawned >= MaxSpawns) return;
            if (Time.unscaledTime < _next) return;
            // The next slot is booked before the safe-area check and the spawn, so a skipped or
            // failed attempt still waits the full interval.
            _next = Time.unscaledTime + Interval;

            if (MassForms.InSafeArea())
            {
                if (!_loggedSafe) { _loggedSafe = true; WKLog.Info("Hostility: waiting for a non-safe area before spawning."); }
                return;
            }
            // Cleared on leaving a safe area so the waiting message is logged again the next time
            // the player is in one.
            _loggedSafe = false;

            List<GameObject> lambda = LambdaCatalog.Get();
            if (lambda.Count == 0)
            {
                LambdaCatalog.RefreshIfEmpty();
                lambda = LambdaCatalog.Get();
            }
            List<GameObject> small = DenizenCatalog.Get("small");
            List<GameObject> pool = small;
            if (lambda.Count > 0)
            {
                List<GameObject> preferred = new List<GameObject>();
                for (int i = 0; i < small.Count; i++)
                    if (LambdaCatalog.ContainsPrefab(small[i])) preferred.Add(small[i]);
                if (preferred.Count > 0) pool = preferred;
            }
            if (pool.Count == 0) return;
            GameObject pick = pool[UnityEngine.Random.Range(0, pool.Count)];
            GameObject spawned = ManualSpawn.NearPlayer(pick, _player, 16f, "Hostility");
            // Only successful spawns count toward MaxSpawns.
            if (spawned != null) _spawned++;
        }
    }
}
