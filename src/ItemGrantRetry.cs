/*
 * After Begin runs an immediate Verify, Update paces checks 2 s apart in unscaled time, so the
 * checks continue while the game is paused or slowed. Checks 1, 2, 3, 5, 8 and 10 run AuditAndFix
 * before GrantForActive. Any exception ends the sequence. End, or a null player, stops it.
 */
using System;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Re-checks the inventory every 2 s for ten checks after Begin: some of
    /// the checks audit and fix the inventory, and every check grants the items
    /// of the active bindings.
    /// </summary>
    internal class ItemGrantRetry : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the component that woke last is the one callers reach.
        /// </summary>
        internal static ItemGrantRetry Instance;

        private ENT_Player _player;
        private float _next;
        private int _attempts;
        private bool _done;

        private void Awake()
        {
            Instance = this;
        }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            // A zero deadline makes the first check happen on the next Update.
            _next = 0f;
            _attempts = 0;
            _done = false;
            VanillaItemGrant.Verify(player);
        }

        internal void End()
        {
            _player = null;
            _done = true;
        }

        private void Update()
        {
            if (_done || _player == null)
            {
                return;
            }
            if (Time.unscaledTime < _next)
            {
                return;
            }
            _next = Time.unscaledTime + 2f;
            _attempts++;
            try
            {
                if (_attempts <= 3 || _attempts == 5 || _attempts == 8 || _attempts == 10)
                {
                    VanillaItemGrant.AuditAndFix(_player);
                }
                VanillaItemGrant.GrantForActive(_player);
                if (_attempts >= 10)
                {
                    _done = true;
                    WKLog.Info("ItemGrant: audit finished after " + _attempts + " check(s).");
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant retry failed: " + ex.Message);
                _done = true;
            }
        }
    }
}
