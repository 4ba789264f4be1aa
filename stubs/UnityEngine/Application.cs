// Stand-in for the Unity engine: Time, Application, Debug (console log), Cursor, Input/KeyCode, Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaled;
        static float s_scale = 1f;
        public static float unscaledTime => (float)s_unscaled;
        public static float deltaTime { get; private set; } = 0.02f;
        public static float unscaledDeltaTime { get; private set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale
        {
            get => s_scale;
            set { if (value < 0f || float.IsNaN(value)) { Debug.LogError("Time.timeScale is out of range."); return; } s_scale = value; }
        }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            s_unscaled += dt;
            // deltaTime is simply dt times the time scale, with no cap, unlike Unity, which limits
            // it to Time.maximumDeltaTime.
            deltaTime = dt * s_scale;
            s_time += deltaTime;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string message, string stack, LogType type) { try { logMessageReceived?.Invoke(message, stack, type); } catch (Exception) { } }
    }

    public static class Debug
    {
        static void Write(LogType type, string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(prefix + text);
            // The stack trace passed to logMessageReceived is always empty here, whereas Unity
            // supplies one.
            Application.Raise(text, "", type);
        }
        public static void LogError(object message) => Write(LogType.Error, "[Error  : Unity Log] ", message);
        /// <summary>
        /// The exception's ToString, stack trace included, becomes the whole message here. Unity
        /// instead passes the exception's type and message as the condition and its stack trace
        /// separately.
        /// </summary>
        public static void LogException(Exception exception) => Write(LogType.Exception, "[Error  : Unity Log] ", exception);
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }

    /// <summary>
    /// Only some of Unity's key codes are declared. Those shown keep Unity's values.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, LeftCommand = 310, RightCommand = 309,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    // Key state is driven by FrameDriver.PressKey / HoldKey (see FrameDriver.cs).
    public static class Input
    {
        internal static HashSet<KeyCode> s_now = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_held = new HashSet<KeyCode>();
        internal static void NextFrame()
        {
            var prev = s_now;
            s_now = new HashSet<KeyCode>(s_held);
            s_now.UnionWith(s_pressed);
            s_down = new HashSet<KeyCode>();
            foreach (var k in s_now) if (s_pressed.Contains(k) || !prev.Contains(k)) s_down.Add(k);
            s_up = new HashSet<KeyCode>(prev);
            s_up.ExceptWith(s_now);
            s_pressed.Clear();
        }
        internal static void Reset() { s_now.Clear(); s_down.Clear(); s_up.Clear(); s_pressed.Clear(); s_held.Clear(); }
        public static bool GetKey(KeyCode key) => s_now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return Engine.All.FindAll(o => o.Alive && type.IsInstanceOfType(o)).ToArray();
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Array.ConvertAll(FindObjectsOfTypeAll(typeof(T)), o => (T)o);
    }
}
