/*
 * Draws an IMGUI panel in the top-left corner on each OnGUI pass, showing effect counts, the
 * bindings BindingState reports active with their icons and marks, some float fields read by
 * reflection from the player, and the countdowns RunTimers holds. Update handles the F7 and F9
 * hotkeys. OnGUI draws the full-screen omen overlay from VioletOrb before anything else, so the
 * overlay still shows while the panel is hidden. The player lookup is cached and searches the
 * scene at most once per second of unscaled time. Any exception while drawing hides the panel
 * rather than repeating on every GUI event.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace BrisaVio
{
    /// <summary>
    /// Top-left overlay. Toggle with F7; F9 writes a status report to the log.
    /// Shows the effect status, the active bindings, live player stats (so
    /// effects can be verified by reading numbers instead of guessing) and the
    /// running countdowns.
    /// </summary>
    internal class HudOverlay : MonoBehaviour
    {
        /// <summary>
        /// The panel starts visible. F7 flips this flag, and OnGUI clears it after a drawing
        /// exception, so the panel then stays hidden until F7 is pressed again.
        /// </summary>
        private bool _visible = true;
        /// <summary>
        /// Both styles are built lazily inside OnGUI because GUI.skin can only be used during a GUI
        /// call. A null _label means neither style exists yet.
        /// </summary>
        private GUIStyle _label;
        private GUIStyle _small;
        /// <summary>
        /// Once found, this reference is returned without searching again. A destroyed player
        /// compares equal to null under Unity's overloaded equality, which lets the search run
        /// again.
        /// </summary>
        private ENT_Player _player;
        /// <summary>
        /// Earliest unscaled time at which GetPlayer may search the scene again.
        /// </summary>
        private float _nextPlayerSearch;

        private void Update()
        {
            // Exceptions from the hotkey handling and report calls are swallowed, so a failing
            // report step does not propagate out of Update.
            try
            {
                if (Input.GetKeyDown(KeyCode.F7))
                {
                    _visible = !_visible;
                }
                if (Input.GetKeyDown(KeyCode.F9))
                {
                    // The report goes out in a fixed order: header, bindings, spawn pools, then
                    // the run buffs of whatever player ENT_Player.GetPlayer returns.
                    WKLog.Info("=== Evrovia status ===");
                    WKLog.Info("Selected bindings: " + BindingState.Describe() + ".");
                    SpawnAudit.LogPools();
                    BuffAudit.LogRunBuffs(ENT_Player.GetPlayer());
                }
            }
            catch
            {
            }
        }

        private void LateUpdate()
        {
        }

        private void OnGUI()
        {
            // The omen is drawn before the visibility check so it still shows with the panel
            // hidden. Drawing it first also puts the panel on top of it.
            DrawOmen();
            if (!_visible)
            {
                return;
            }

            try
            {
                if (_label == null)
                {
                    _label = new GUIStyle(GUI.skin.label);
                    _label.fontSize = 15;
                    _label.normal.textColor = Color.white;
                    _small = new GUIStyle(GUI.skin.label);
                    _small.fontSize = 12;
                    _small.normal.textColor = new Color(0.85f, 0.9f, 1f);
                }

                // Active bindings are counted first because the box height depends on how many
                // icon rows will follow.
                int active = 0;
                for (int i = 0; i < BindingDefs.All.Length; i++)
                {
                    if (BindingState.IsActive(BindingDefs.All[i].Id))
                    {
                        active++;
                    }
                }

                float width = 430f;
                // Height is 100 for the header lines, 32 per active binding row, and a fixed 96
                // for the lines below. With two active bindings that is 100 + 64 + 96 = 260
                // pixels.
                float height = 100f + active * 32f + 96f;
                GUI.Box(new Rect(12f, 12f, width, height), GUIContent.none);

                GUI.Label(new Rect(24f, 18f, width - 24f, 22f),
                    "Evrovia's Bindings  [F7]", _label);
                GUI.Label(new Rect(24f, 40f, width - 24f, 20f),
                    "effects: " + Status.CountFull() + " done, " + Status.CountPartial()
                    + " partial, of 33", _small);
                GUI.Label(new Rect(24f, 58f, width - 24f, 20f),
                    "active: " + (active == 0 ? "none" : BindingState.Describe()), _small);
                GUI.Label(new Rect(24f, 76f, width - 24f, 20f),
                    "items: " + VanillaItemGrant.Status, _small);

                // Binding rows start at y = 104, just below the four header labels placed at 18,
                // 40, 58 and 76.
                float y = 104f;
                for (int i = 0; i < BindingDefs.All.Length; i++)
                {
                    BindingDef def = BindingDefs.All[i];
                    if (!BindingState.IsActive(def.Id))
                    {
                        continue;
                    }
                    Sprite icon;
                    // The icon is optional. A binding without a sprite still gets its title at the
                    // same indented x, which leaves the icon space blank.
                    if (BrisaVioPlugin.IconSprites.TryGetValue(def.Id, out icon)
                        && icon != null)
                    {
                        GUI.DrawTexture(new Rect(24f, y, 26f, 26f), icon.texture,
                            ScaleMode.ScaleToFit, true);
                    }
                    GUI.Label(new Rect(58f, y + 2f, width - 70f, 22f),
                        def.Title + "  " + Status.Mark(def.Id), _label);
                    // Each row advances 32 pixels, matching the 32 per row used in the box height.
                    y += 32f;
                }

                ENT_Player player = GetPlayer();
                y += 4f;
                if (player == null)
                {
                    GUI.Label(new Rect(24f, y, width - 24f, 20f),
                        "player: not spawned (menu)", _small);
                    y += 18f;
                }
                else
                {
                    // Stats are looked up by field name on every GUI event. A missing or non-float
                    // field shows as "?" instead of failing the panel.
                    GUI.Label(new Rect(24f, y, width - 24f, 20f),
                        "speed " + Read(player, "speed")
                        + "  sprint " + Read(player, "sprintSpeed")
                        + "  jump " + Read(player, "jumpHeight"), _small);
                    y += 18f;
                    GUI.Label(new Rect(24f, y, width - 24f, 20f),
                        "gravity " + Read(player, "gravity")
                        + "  health " + Read(player, "health")
                        + "/" + Read(player, "maxHealth")
                        + "  timescale " + Time.timeScale.ToString("0.00"), _small);
                    y += 18f;
                }

                RunTimers rt = RunTimers.Instance;
                if (rt != null)
                {
                    // Each countdown line appears only while its condition holds, and every line
                    // shown pushes the footer down by 18.
                    if (rt.WaitingForLoad)
                    {
                        GUI.Label(new Rect(24f, y, width - 24f, 20f),
                            "countdown: waiting for level load...", _small);
                        y += 18f;
                    }
                    if (rt.Draining)
                    {
                        GUI.Label(new Rect(24f, y, width - 24f, 20f),
                            "bleeding: -1 hp/s (until death or reset)", _small);
                        y += 18f;
                    }
                    // A timer at zero or below is hidden. Positive values are formatted by Clock.
                    if (rt.DeathTimer > 0f)
                    {
                        GUI.Label(new Rect(24f, y, width - 24f, 20f),
                            "The Day We Died: " + Clock(rt.DeathTimer), _small);
                        y += 18f;
                    }
                    if (rt.CandleTimer > 0f)
                    {
                        GUI.Label(new Rect(24f, y, width - 24f, 20f),
                            "Candle Queen: " + Clock(rt.CandleTimer), _small);
                        y += 18f;
                    }
                }

                GUI.Label(new Rect(24f, y, width - 24f, 20f), "F7 hides this panel", _small);
            }
            catch (Exception ex)
            {
                // After logging, the flag is cleared so later OnGUI calls return early instead of
                // hitting the same error again.
                WKLog.Warn("HUD error: " + ex.Message);
                _visible = false;
            }
        }

        private static void DrawOmen()
        {
            try
            {
                VioletOrb orb = VioletOrb.Instance;
                // Omen values at or below 0.01 skip drawing entirely.
                if (orb == null || orb.OmenTexture == null || orb.Omen <= 0.01f)
                {
                    return;
                }
                Color previous = GUI.color;
                // Alpha is the omen scaled by 0.55, so an omen of 1 draws the texture at 55%
                // opacity. The previous GUI.color is restored afterwards so later GUI calls are
                // not tinted.
                GUI.color = new Color(1f, 1f, 1f, orb.Omen * 0.55f);
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height),
                    orb.OmenTexture, ScaleMode.StretchToFill, true);
                GUI.color = previous;
            }
            catch
            {
            }
        }

        private static void DrawDarkness()
        {
        }

        private static string Clock(float seconds)
        {
            // Rounds up to whole seconds and clamps at zero, so 61.2 becomes 62 and prints 01:02,
            // while -3 prints 00:00. Minutes are not wrapped into hours, so 3600 prints 60:00.
            int total = Mathf.Max(0, Mathf.CeilToInt(seconds));
            int minutes = total / 60;
            return minutes.ToString("00") + ":" + (total % 60).ToString("00");
        }

        private ENT_Player GetPlayer()
        {
            if (_player != null)
            {
                return _player;
            }
            // Between searches the method returns null, so the panel shows "not spawned" for up to
            // a second after the player appears.
            if (Time.unscaledTime < _nextPlayerSearch)
            {
                return null;
            }
            // The next search is scheduled before the lookup, so a failed or empty search still
            // waits a full second.
            _nextPlayerSearch = Time.unscaledTime + 1f;
            try
            {
                _player = UnityEngine.Object.FindObjectOfType<ENT_Player>();
            }
            catch
            {
                _player = null;
            }
            return _player;
        }

        private static string Read(ENT_Player player, string fieldName)
        {
            try
            {
                // Formats with up to three decimals: 4.5 prints "4.5" and 1.23456 prints "1.235".
                FieldInfo field = FindField(typeof(ENT_Player), fieldName);
                if (field == null || field.FieldType != typeof(float))
                {
                    return "?";
                }
                float value = (float)field.GetValue(player);
                return value.ToString("0.###");
            }
            catch
            {
                return "?";
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            // Walks up the base types because GetField with these flags does not return private
            // fields declared on a base class. The first match, nearest the given type, wins.
            Type current = type;
            while (current != null)
            {
                FieldInfo field = current.GetField(name, BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return field;
                }
                current = current.BaseType;
            }
            return null;
        }
    }
}
