/*
 * Begin stores the player and schedules the first attempt 1.5 s later in unscaled time. Update
 * then calls Effects.GrantItemsNow once per interval until it reports success, 20 attempts pass,
 * or it throws. End clears the player and stops further attempts. Calling Begin again restarts the
 * count.
 */
using System;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Grants starting items once the inventory is ready, retrying every 1.5 s
    /// until the grant succeeds or 20 attempts have been made.
    /// </summary>
    internal class ItemGrantRunner : MonoBehaviour
    {
        internal static ItemGrantRunner Instance;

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
            // The first attempt is delayed by one interval rather than made on the next frame.
            _next = Time.unscaledTime + 1.5f;
            _attempts = 0;
            _done = false;
        }

        internal void End()
        {
            _player = null;
            _done = true;
        }

        private void Update()
        {
            if (_done || _player == null || Time.unscaledTime < _next)
            {
                return;
            }
            _next = Time.unscaledTime + 1.5f;
            _attempts++;
            try
            {
                if (Effects.GrantItemsNow(_player))
                {
                    _done = true;
                    WKLog.Info("ItemGrant: starting items granted on attempt " + _attempts + ".");
                }
                else if (_attempts >= 20)
                {
                    // With 1.5 s spacing, the 20th and last attempt falls about 30 s after Begin.
                    _done = true;
                    WKLog.Warn("ItemGrant: gave up after " + _attempts + " attempts (inventory never ready).");
                }
            }
            catch (Exception ex)
            {
                WKLog.Warn("ItemGrant runner failed: " + ex.Message);
                _done = true;
            }
        }
    }
}
