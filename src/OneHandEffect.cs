/*
 * Runs the one-hand choice at the start of a run. Update notices a run with the evrovia_one_hand
 * binding active and calls Begin, which shows the cursor and pauses the game. OnGUI then draws a
 * full-screen black overlay with two buttons, while Update watches keys 1 and 3 and a 60-second
 * timeout. Whichever comes first calls Choose, which unpauses, restores the cursor and, through
 * reflection on the player and inventory, disables the other hand and removes one pouch after
 * dropping its items. _active and _choosing together keep this to one prompt until End resets
 * them.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace BrisaVio
{
    // evrovia_one_hand: when a run starts, a small MonoBehaviour pauses the game and asks the
    // player to keep one hand, then disables the other, destroys one pouch and releases the pause.
    internal class OneHandEffect : MonoBehaviour
    {
        /// <summary>
        /// Seconds of unscaled time, so the timeout still runs out while timeScale is zero; when it
        /// does, the left hand (index 0) is kept.
        /// </summary>
        private const float ChoiceTimeout = 60f;

        /// <summary>
        /// Set in Awake to the most recently awakened instance.
        /// </summary>
        internal static OneHandEffect Instance;

        private ENT_Player _player;
        /// <summary>
        /// Stays true after a choice is made, which stops Update from opening a second prompt; only
        /// End or a Begin with the binding off clears it.
        /// </summary>
        private bool _active;
        private bool _choosing;
        /// <summary>
        /// Time.unscaledTime at which the prompt closes itself; Begin sets it to now plus
        /// ChoiceTimeout, so 12.0 becomes 72.0.
        /// </summary>
        private float _deadline;
        private float _nextPauseCheck;
        private GUIStyle _labelStyle;
        private GUIStyle _hintStyle;
        private GUIStyle _buttonStyle;
        private Font _font;
        /// <summary>
        /// Cursor state captured in Begin and put back by RestoreCursor, so the prompt does not
        /// leave the cursor visible and unlocked.
        /// </summary>
        private bool _cursorVisibleBefore;
        private CursorLockMode _cursorLockBefore;

        private void Awake()
        {
            Instance = this;
        }

        internal void Begin(ENT_Player player)
        {
            _player = player;
            _active = BindingState.IsActive("evrovia_one_hand");
            _choosing = false;
            // With the binding off or no player, nothing is paused and _choosing stays false, so
            // OnGUI draws nothing.
            if (!_active || player == null) return;

            _choosing = true;
            _deadline = Time.unscaledTime + ChoiceTimeout;
            _cursorVisibleBefore = Cursor.visible;
            _cursorLockBefore = Cursor.lockState;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            PauseState.SetPaused(true);
            WKLog.Info("One Hand: paused for the hand choice (keys 1/3 or click).");
        }

        internal void End()
        {
            // Pause and cursor are undone only while a prompt is still open; after Choose they
            // have already been released.
            if (_choosing)
            {
                PauseState.SetPaused(false);
                RestoreCursor();
            }
            _choosing = false;
            _active = false;
            _player = null;
        }

        private void Update()
        {
            // Polls every frame until a run is active with the binding on and a player exists;
            // once Begin sets _active this branch stops firing.
            if (!_active && RunContext.InRun && BindingState.IsActive("evrovia_one_hand"))
            {
                ENT_Player p = ENT_Player.GetPlayer();
                if (p != null) Begin(p);
            }

            if (!_choosing) return;

            // Keep the pause asserted while the choice is open.
            if (Time.unscaledTime >= _nextPauseCheck)
            {
                _nextPauseCheck = Time.unscaledTime + 0.5f;
                if (Time.timeScale > 0.01f) PauseState.SetPaused(true);
            }

            // Number row and keypad both work; 1 keeps the left hand (index 0) and 3 the right
            // (index 1). Returning after a choice skips the timeout check for this frame.
            if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) { Choose(0); return; }
            if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) { Choose(1); return; }
            if (Time.unscaledTime >= _deadline) Choose(0);
        }

        private void OnGUI()
        {
            if (!_choosing) return;
            EnsureStyles();
            GUI.color = Color.black;
            // Unity's built-in white texture drawn with a black tint covers the whole screen,
            // hiding the game view behind the prompt.
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;

            float w = 760f;
            float h = 210f;
            // The box is centred: on a 1920 by 1080 screen it starts at (580, 435); the left
            // button sits 70 in from its left edge and the right one at w minus 300, which is 460,
            // mirroring it.
            Rect box = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
            GUI.Label(new Rect(box.x, box.y, w, 44f), "Only one hand remains.", _labelStyle);
            GUI.Label(new Rect(box.x, box.y + 56f, w, 30f),
                "Press [1] to keep the LEFT hand, [3] to keep the RIGHT hand.", _hintStyle);

            if (GUI.Button(new Rect(box.x + 70f, box.y + 130f, 230f, 48f), "1  Keep LEFT hand", _buttonStyle))
                Choose(0);
            if (GUI.Button(new Rect(box.x + w - 300f, box.y + 130f, 230f, 48f), "3  Keep RIGHT hand", _buttonStyle))
                Choose(1);
        }

        private void EnsureStyles()
        {
            // Styles are built once, on the first OnGUI call, because GUI.skin is only usable
            // inside OnGUI.
            if (_labelStyle != null) return;
            _font = FindVanillaFont();

            _labelStyle = new GUIStyle(GUI.skin.label);
            _labelStyle.fontSize = 28;
            _labelStyle.alignment = TextAnchor.MiddleCenter;
            _labelStyle.normal.textColor = Color.white;
            _labelStyle.wordWrap = false;
            if (_font != null) _labelStyle.font = _font;

            // Copies the label style, inheriting its font, centring and white text, then makes it
            // smaller and grey.
            _hintStyle = new GUIStyle(_labelStyle);
            _hintStyle.fontSize = 20;
            _hintStyle.normal.textColor = new Color(0.9f, 0.9f, 0.9f);
            _hintStyle.wordWrap = false;

            _buttonStyle = new GUIStyle(GUI.skin.button);
            _buttonStyle.fontSize = 22;
            if (_font != null) _buttonStyle.font = _font;
        }

        /// <summary>
        /// Returns the first loaded font whose name contains neither "arial" nor "legacy". If every
        /// font contains one of these, it returns the first such font, and it returns null if there
        /// are none or the search throws. Which font wins depends on the order
        /// Resources.FindObjectsOfTypeAll returns them in.
        /// </summary>
        private static Font FindVanillaFont()
        {
            try
            {
                UnityEngine.Object[] fonts = Resources.FindObjectsOfTypeAll(typeof(Font));
                Font fallback = null;
                for (int i = 0; i < fonts.Length; i++)
                {
                    Font f = fonts[i] as Font;
                    if (f == null || string.IsNullOrEmpty(f.name)) continue;
                    string n = f.name.ToLowerInvariant();
                    if (n.Contains("arial") || n.Contains("legacy"))
                    {
                        if (fallback == null) fallback = f;
                        continue;
                    }
                    WKLog.Info("One Hand: using font '" + f.name + "'.");
                    return f;
                }
                if (fallback != null)
                    WKLog.Info("One Hand: only fallback font '" + fallback.name + "' available.");
                return fallback;
            }
            catch { return null; }
        }

        private void Choose(int keepIndex)
        {
            // Ignores any call once a choice is made, for example a key press and a button click
            // landing in the same frame.
            if (!_choosing) return;
            _choosing = false;
            PauseState.SetPaused(false);
            RestoreCursor();

            // The dropped hand is the other one: keeping 0 drops 1, and keeping any other index
            // drops 0.
            int drop = keepIndex == 0 ? 1 : 0;
            DisableHand(drop);
            RemoveOnePouch();
            WKLog.Info("One Hand: kept hand " + keepIndex + ", removed hand " + drop + " and one pouch.");
        }

        private void RestoreCursor()
        {
            Cursor.visible = _cursorVisibleBefore;
            Cursor.lockState = _cursorLockBefore;
        }

        // Drops whatever the hand carries into the inventory screen, disables the hand, hides its
        // model, stops its interaction and movement and deactivates its object.
        private void DisableHand(int index)
        {
            try
            {
                FieldInfo fi = typeof(ENT_Player).GetField("hands", BF.Inst);
                Array hands = fi == null ? null : fi.GetValue(_player) as Array;
                // An index outside the player's hands array, or a missing hands field, ends the
                // method without changing anything.
                if (hands == null || index < 0 || index >= hands.Length) return;
                object hand = hands.GetValue(index);
                if (hand == null) return;
                MethodInfo disable = hand.GetType().GetMethod("Disable", BF.Inst);

                // The held item is sent to the inventory screen before Disable runs, while the
                // hand is still active; each stage has its own try, so a failure in one still lets
                // the later stages run.
                try
                {
                    Inventory inv = Inventory.instance != null ? Inventory.instance : ENT_Player.GetInventory();
                    MethodInfo toScreen = typeof(Inventory).GetMethod("MoveItemFromHandToInventoryScreen", BF.Inst,
                        null, new Type[] { typeof(Vector3), typeof(int) }, null);
                    if (inv != null && toScreen != null && _player != null)
                        toScreen.Invoke(inv, new object[] { _player.transform.position, index });
                }
                catch { }
                if (disable != null) disable.Invoke(hand, null);
                try
                {
                    Type ht = hand.GetType();
                    FieldInfo modelF = ht.GetField("handModel", BF.Inst);
                    Transform model = modelF == null ? null : modelF.GetValue(hand) as Transform;
                    if (model != null) model.gameObject.SetActive(false);
                    FieldInfo canF = ht.GetField("canInteract", BF.Inst);
                    if (canF != null && canF.FieldType == typeof(bool)) canF.SetValue(hand, false);
                    FieldInfo lockF = ht.GetField("moveLocked", BF.Inst);
                    if (lockF != null && lockF.FieldType == typeof(bool)) lockF.SetValue(hand, true);
                    MethodInfo setCan = ht.GetMethod("SetCanInteract", BF.Inst);
                    if (setCan != null) setCan.Invoke(hand, new object[] { false });
                }
                catch { }
                // Last, the hand's whole GameObject is deactivated when the hand is a Component.
                Component cmp = hand as Component;
                if (cmp != null) cmp.gameObject.SetActive(false);
            }
            catch (Exception ex) { WKLog.Warn("One Hand: disabling hand failed: " + ex.Message); }
        }

        private void RemoveOnePouch()
        {
            try
            {
                Inventory inv = Inventory.instance != null ? Inventory.instance : ENT_Player.GetInventory();
                if (inv == null) { WKLog.Warn("One Hand: no inventory, cannot remove a pouch."); return; }
                Type invType = typeof(Inventory);
                FieldInfo pouchesF = invType.GetField("pouches", BF.Inst);
                IList pouches = pouchesF == null ? null : pouchesF.GetValue(inv) as IList;
                // With one pouch or none, or an unreadable list (logged as count -1), no base
                // pouch is taken; RemoveExtraPouch is called instead and the method stops.
                if (pouches == null || pouches.Count <= 1)
                {
                    inv.RemoveExtraPouch();
                    WKLog.Warn("One Hand: no removable base pouch (count=" + (pouches == null ? -1 : pouches.Count) + ").");
                    return;
                }
                // The last pouch goes: with three pouches, index 2 is removed and two remain. Its
                // items are dropped first, and it is also taken out of extraPouches if listed
                // there.
                object pouch = pouches[pouches.Count - 1];
                DropPouchItems(pouch);
                pouches.Remove(pouch);
                FieldInfo extrasF = invType.GetField("extraPouches", BF.Inst);
                IList extras = extrasF == null ? null : extrasF.GetValue(inv) as IList;
                if (extras != null) extras.Remove(pouch);
                MethodInfo upd = invType.GetMethod("UpdatePouches", BF.Inst);
                if (upd != null)
                {
                    // UpdatePouches is tried with one bool argument and, if that invocation
                    // throws, again with none; a throw from the second attempt reaches the outer
                    // handler.
                    try { upd.Invoke(inv, new object[] { false }); }
                    catch { upd.Invoke(inv, null); }
                }
                WKLog.Info("One Hand: pouch removed, " + pouches.Count + " pouch(es) left.");
            }
            catch (Exception ex) { WKLog.Warn("One Hand: removing a pouch failed: " + ex.Message); }
        }

        private static void DropPouchItems(object pouch)
        {
            try
            {
                if (pouch == null) return;
                Type pouchType = pouch.GetType();
                FieldInfo itemsF = pouchType.GetField("pouchItems", BF.Inst);
                IList items = itemsF == null ? null : itemsF.GetValue(pouch) as IList;
                if (items == null) return;
                FieldInfo visF = pouchType.GetField("pouchVisual", BF.Inst);
                object vis = visF == null ? null : visF.GetValue(pouch);
                Component c = vis as Component;
                // One spot is chosen for all items: a random point within 0.3 units of the pouch
                // visual, or the world origin if the pouch has no visual component.
                Vector3 spot = c == null ? Vector3.zero : c.transform.position + UnityEngine.Random.insideUnitSphere * 0.3f;

                foreach (object o in items)
                {
                    Item item = o as Item;
                    if (item == null) continue;
                    MethodInfo getDrop = typeof(Item).GetMethod("GetDropObject", BF.Inst,
                        null, new Type[] { typeof(bool) }, null);
                    // GetDropObject(true) yields the world object for the item; items that yield
                    // none are skipped, and the rest are activated and moved to the shared spot.
                    Item_Object drop = getDrop == null ? null : getDrop.Invoke(item, new object[] { true }) as Item_Object;
                    if (drop == null) continue;
                    drop.gameObject.SetActive(true);
                    drop.transform.position = spot;
                }
            }
            catch { }
        }

        private static class BF
        {
            /// <summary>
            /// Shorthand for every instance member, public or not, used by the reflection lookups
            /// in this class.
            /// </summary>
            internal const BindingFlags Inst =
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        }
    }
}
