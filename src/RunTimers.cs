/*
 * Both countdowns live in one component that Update drives each frame. BeginRun reads which
 * bindings are active and arms a wait. Update then polls until an M_Level object exists, starts
 * the timers and counts them down by deltaTime. Once either reaches zero, it turns on a drain that
 * deals damage in whole-second ticks. OnInjectorUsed is the outside hook that restarts Candle
 * Queen, Clear resets every field, and other code reaches the component through Instance.
 */
using System;
using UnityEngine;

namespace BrisaVio
{
    // Candle Queen and The Day We Died: countdowns that start once the run's level has loaded.
    // At zero the player bleeds; an injector restarts the Candle Queen countdown and stops its
    // bleeding, while The Day We Died bleeds until death.
    internal class RunTimers : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it holds the most recently created RunTimers.
        /// </summary>
        internal static RunTimers Instance;
        internal const float CandleSeconds = 300f;
        internal const float DeathSeconds = 900f;
        internal const float BleedPerSecond = 1f;

        /// <summary>Seconds left; negative while that countdown is not running.</summary>
        internal float CandleTimer = -1f;
        /// <summary>
        /// Same convention as CandleTimer; zero means the countdown has expired.
        /// </summary>
        internal float DeathTimer = -1f;
        /// <summary>
        /// True from BeginRun until the first frame a level exists; meanwhile the countdowns do not
        /// start and injectors are ignored.
        /// </summary>
        internal bool WaitingForLoad;
        internal bool Draining;
        private bool _candle;
        private bool _death;
        /// <summary>
        /// Only Clear resets it. After The Day We Died expires, an injector still restarts the
        /// Candle Queen countdown but no longer stops the drain.
        /// </summary>
        private bool _bleedUntilDeath;
        private float _bleedClock;

        private void Awake() { Instance = this; }

        internal void BeginRun()
        {
            // Clearing first means nothing from a previous run, such as an active drain, carries
            // over.
            Clear();
            _candle = BindingState.IsActive("evrovia_candle_queen");
            _death = BindingState.IsActive("evrovia_the_day_we_died");
            WaitingForLoad = _candle || _death;
        }

        internal void Clear()
        {
            CandleTimer = -1f;
            DeathTimer = -1f;
            WaitingForLoad = false;
            Draining = false;
            _candle = false;
            _death = false;
            _bleedUntilDeath = false;
            _bleedClock = 0f;
        }

        internal void OnInjectorUsed()
        {
            // Ignored while Candle Queen is off or the level is still loading. Otherwise the
            // countdown is reset to the full 300 s even if it is still running.
            if (!_candle || WaitingForLoad) return;
            CandleTimer = CandleSeconds;
            if (Draining && !_bleedUntilDeath)
            {
                Draining = false;
                WKLog.Info("Candle Queen: injector used, bleeding stopped.");
            }
            WKLog.Info("Candle Queen: countdown restarted.");
        }

        private void Update()
        {
            if (!RunContext.InRun || (!_candle && !_death)) return;
            if (WaitingForLoad)
            {
                // Polled every frame while waiting; nothing counts down until a level object is
                // found.
                if (FindObjectOfType<M_Level>() == null) return;
                WaitingForLoad = false;
                if (_candle) CandleTimer = CandleSeconds;
                if (_death) DeathTimer = DeathSeconds;
                WKLog.Info("Run timers: level loaded, countdown started.");
            }
            float dt = Time.deltaTime;
            // The > 0 test skips -1 (not running) and 0 (expired), so StartBleeding runs once per
            // expiry. Max clamps the value to exactly zero: 0.01 s left with a dt of 0.016 gives
            // 0, not -0.006, so the == test fires.
            if (CandleTimer > 0f)
            {
                CandleTimer = Mathf.Max(0f, CandleTimer - dt);
                if (CandleTimer == 0f) StartBleeding("Candle Queen", false);
            }
            if (DeathTimer > 0f)
            {
                DeathTimer = Mathf.Max(0f, DeathTimer - dt);
                if (DeathTimer == 0f) StartBleeding("The Day We Died", true);
            }
            if (!Draining) return;
            _bleedClock += dt;
            // A loop rather than an if catches up after long frames: a clock of 0.7 plus a dt of
            // 2.5 gives 3.2, so three ticks are dealt and 0.2 carries over.
            while (_bleedClock >= 1f)
            {
                _bleedClock -= 1f;
                // A null player makes ApplyDamage return, but the tick is still spent.
                ApplyDamage(ENT_Player.GetPlayer(), BleedPerSecond);
            }
        }

        private void StartBleeding(string source, bool untilDeath)
        {
            // |= keeps a true value, so a later Candle Queen expiry cannot switch off bleeding
            // until death.
            _bleedUntilDeath |= untilDeath;
            // The clock restarts only when a drain begins. The first tick lands one second later,
            // and a second expiry during a drain does not shift the ticks.
            if (!Draining) _bleedClock = 0f;
            Draining = true;
            WKLog.Info(source + ": time is up, bleeding " + BleedPerSecond + " hp/s.");
        }

        internal static void ApplyDamage(ENT_Player player, float amount)
        {
            // A null player or a non-positive amount does nothing. An exception from Damage is
            // logged and not rethrown, so Update carries on next frame.
            if (player == null || amount <= 0f) return;
            try { player.Damage(amount); }
            catch (Exception e) { WKLog.Warn("Run timers: damage failed: " + e.Message); }
        }
    }
}
