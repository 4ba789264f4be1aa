// NOT a Unity API. Part of the engine stand-in: drives frames the way the engine's player loop would, and lets a host
// or test press keys, click GUI buttons, read what OnGUI drew, turn objects into assets (prefabs) and clear the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class FrameDriver
    {
        static bool s_inFrame;

        // The text drawn by GUI.Label/Box/Button/Toggle (and "[texture <name>]" for GUI.DrawTexture) during the
        // last frame's OnGUI pass.
        public static IReadOnlyList<string> Drawn => GUI.s_drawn.ToArray();

        // One frame of dt seconds (unscaled): Time advances (deltaTime = dt * Time.timeScale); then on every enabled
        // MonoBehaviour of every active scene object: Start (once), FixedUpdate (once per frame), Update,
        // LateUpdate, OnGUI; last, pending Destroy calls run.
        // Objects created during the frame join on the next frame. Exceptions from scripts are logged, not thrown.
        public static void Frame(float dt = 0.05f)
        {
            if (s_inFrame) throw new InvalidOperationException("FrameDriver.Frame was called from inside a frame.");
            if (dt < 0f || float.IsNaN(dt)) throw new ArgumentException("dt must be >= 0", nameof(dt));
            s_inFrame = true;
            try
            {
                Time.Advance(dt);
                Input.NextFrame();
                GUI.s_clicks = new List<string>(GUI.s_queuedClicks);
                GUI.s_queuedClicks.Clear();
                var all = Engine.SceneBehaviours();
                foreach (var mb in all) if (Runnable(mb) && !mb.m_started) Start(mb);
                Pass(all, "FixedUpdate");
                Pass(all, "Update");
                Pass(all, "LateUpdate");
                GUI.s_drawn.Clear();
                foreach (var mb in all)
                {
                    if (!Runnable(mb) || Engine.FindMethod(mb.GetType(), "OnGUI") == null) continue;
                    GUI.ResetState();
                    Engine.Call(mb, "OnGUI");
                }
                GUI.ResetState();
                GUI.s_clicks.Clear();
                Engine.ProcessDestroys();
            }
            finally { s_inFrame = false; }
        }

        // Frames of dt until `seconds` of unscaled time have passed (at least one frame when seconds > 0).
        public static void Run(float seconds, float dt = 0.05f)
        {
            if (dt <= 0f) throw new ArgumentException("dt must be > 0", nameof(dt));
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Frame(dt);
        }

        // The key is down on the next frame only: GetKey and GetKeyDown are true then, GetKeyUp on the frame after.
        public static void PressKey(KeyCode key) => Input.s_pressed.Add(key);

        // GetKey is true on every frame while held (GetKeyDown on the first of them, GetKeyUp on the first after).
        public static void HoldKey(KeyCode key, bool held) { if (held) Input.s_held.Add(key); else Input.s_held.Remove(key); }

        // On the next frame the first GUI.Button (or GUI.Toggle) whose text equals buttonText returns true; if none
        // equals it, the first whose text contains it. The click is dropped after that frame.
        public static void Click(string buttonText) { if (!string.IsNullOrEmpty(buttonText)) GUI.s_queuedClicks.Add(buttonText); }

        // Turns a GameObject and its children into an asset (a prefab): out of the scene (scene.IsValid() false), no
        // more life-cycle calls, not found by FindObjectsOfType, still found by Resources.FindObjectsOfTypeAll, usable
        // as a template for Object.Instantiate (clones are scene objects and get Awake/OnEnable). The root is made
        // active (pass active: false to keep an inactive template). To build a prefab whose scripts never ran Awake:
        // create the GameObject, SetActive(false), add the components, then MakeAsset(go).
        public static void MakeAsset(GameObject prefab) => MakeAsset(prefab, true);
        public static void MakeAsset(GameObject prefab, bool active)
        {
            if (prefab == null) throw new ArgumentNullException(nameof(prefab));
            if (prefab.transform.m_parent != null) prefab.transform.SetParentRaw(null);
            var list = new List<GameObject>();
            Engine.Collect(prefab, list);
            foreach (var go in list)
            {
                go.m_isAsset = true;
                Engine.Scene.Remove(go);
                foreach (var c in go.m_comps)
                    if (c is MonoBehaviour mb) mb.m_running = false;
            }
            prefab.m_activeSelf = active;
        }

        // Destroys at once every scene object except those kept with Object.DontDestroyOnLoad (OnDisable/OnDestroy
        // run), and forgets pending key presses, held keys and clicks.
        public static void ClearScene()
        {
            foreach (var go in Engine.Scene.ToArray())
                if (go.Alive && go.transform.m_parent == null && !go.m_persistent) Engine.DestroyNow(go);
            Input.Reset();
            GUI.s_queuedClicks.Clear();
            GUI.s_clicks.Clear();
            GUI.s_drawn.Clear();
        }

        static bool Runnable(MonoBehaviour mb) => mb.Alive && mb.m_awoken && mb.m_running && mb.isActiveAndEnabled && !mb.m_go.m_isAsset;
        static void Start(MonoBehaviour mb) { mb.m_started = true; Engine.Call(mb, "Start"); }
        static void Pass(List<MonoBehaviour> all, string message)
        {
            foreach (var mb in all)
            {
                if (!Runnable(mb)) continue;
                if (!mb.m_started) { Start(mb); if (!Runnable(mb)) continue; }
                Engine.Call(mb, message);
            }
        }
    }
}
