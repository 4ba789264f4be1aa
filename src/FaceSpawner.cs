/*
 * Spawns one face denizen near the player once a DEN_DeathFloor instance exists, then keeps it
 * paused whenever the player is in a safe area. Begin arms the spawner from the binding state and
 * resets its flags. Update then polls once per second of unscaled time: it calls TrySpawn until a
 * spawn succeeds, and after that toggles the pause of the component TrySpawn picked. Any exception
 * during a poll switches the spawner off until the next Begin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaVio
{
    // Face To Face: once the Mass is active, a face is spawned near the
    // player and kept paused while the player is in a safe area.
    internal class FaceSpawner : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened spawner.
        /// </summary>
        internal static FaceSpawner Instance;

        private bool _active;
        private bool _spawned;
        private GameObject _face;
        private Component _faceComponent;
        private float _nextCheck;

        private void Awake()
        {
            Instance = this;
        }

        internal void Begin(ENT_Player player)
        {
            _active = BindingState.IsActive("evrovia_face_to_face");
            _spawned = false;
            _face = null;
            _nextCheck = 0f;
            if (_active) WKLog.Info("Face To Face: waiting for the Mass to become active.");
        }

        internal void End()
        {
            _active = false;
            _face = null;
        }

        private void Update()
        {
            // Unscaled time keeps the one-second poll running even when the game's time scale is
            // zero.
            if (!_active || Time.unscaledTime < _nextCheck) return;
            _nextCheck = Time.unscaledTime + 1f;
            try
            {
                if (!_spawned) TrySpawn();
                if (_face != null)
                    MassForms.SetPaused(_faceComponent, MassForms.InSafeArea());
            }
            catch (Exception e)
            {
                WKLog.Warn("Face To Face failed: " + e.Message);
                _active = false;
            }
        }

        private void TrySpawn()
        {
            List<Component> masses = MassForms.InstancesOf("DEN_DeathFloor");
            if (masses.Count == 0) return; // Mass not active yet

            List<GameObject> pool = DenizenCatalog.Get("face");
            if (pool.Count == 0)
            {
                WKLog.Warn("Face To Face: no face prefab in the denizen database.");
                _active = false;
                return;
            }
            ENT_Player player = ENT_Player.GetPlayer();
            if (player == null) return;

            // A null result leaves _spawned false, so the spawn is retried on the next poll.
            GameObject face = ManualSpawn.NearPlayer(pool[0], player, 10f, "Face To Face");
            if (face == null) return;

            _face = face;
            _spawned = true;
            // The first MonoBehaviour whose type name contains "Face" becomes the component that
            // gets paused; if none matches, the field keeps its previous value.
            foreach (MonoBehaviour c in face.GetComponents<MonoBehaviour>())
                if (c != null && c.GetType().Name.Contains("Face"))
                {
                    _faceComponent = c;
                    break;
                }
            WKLog.Info("Face To Face: face spawned when the Mass became active.");
        }
    }
}
