// Stand-in for the Unity engine: coroutines, Time, Input/KeyCode, Debug, Application, Cursor, Screen, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int lastFrame, eofFrame;
        internal object wait;
        internal double until;
    }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime { internal float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public class WaitForEndOfFrame { }

    static class Coroutines
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        static bool inEofPhase;

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Push(routine);
            all.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in all) if (c.owner == (object)mb) c.done = true;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested at once.
        static void Advance(Coroutine c)
        {
            c.lastFrame = Engine.Frame;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                if (y is WaitForEndOfFrame) c.eofFrame = inEofPhase ? Engine.Frame + 1 : Engine.Frame;
                if (y is WaitForSeconds ws) c.until = Time.timeAsDouble + ws.seconds;
                if (y is WaitForSecondsRealtime wr) c.until = Time.realtime + wr.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.lastFrame >= Engine.Frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.timeAsDouble + 1e-6 >= c.until;
                case WaitForSecondsRealtime _: return Time.realtime + 1e-6 >= c.until;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            inEofPhase = endOfFrame;
            foreach (var c in all.ToArray())
            {
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (endOfFrame ? c.eofFrame <= Engine.Frame : Ready(c)) Advance(c);
            }
            inEofPhase = false;
        }
    }

    public static class Time
    {
        internal static double timeAsDouble, realtime;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => 1f / 60f;
        public static float time => (float)timeAsDouble;
        public static float timeScale = 1;

        internal static void NextFrame()
        {
            // Each frame moves game time ahead by timeScale/60 and real time by 1/60, a fixed 60
            // frames per second. Unity measures how long the real frame took instead.
            deltaTime = timeScale / 60f;
            timeAsDouble += timeScale / 60.0;
            realtime += 1 / 60.0;
        }
        internal static void Reset() { timeAsDouble = realtime = 0; deltaTime = 0; timeScale = 1; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Clear, Return, Pause, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        Exclaim, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma,
        Minus, Period, Slash, Colon, Semicolon, Less, Equals, Greater, Question, At, LeftBracket, Backslash,
        RightBracket, Caret, Underscore, BackQuote, LeftCurlyBracket, Pipe, RightCurlyBracket, Tilde,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand, RightApple = RightCommand, LeftCommand, LeftApple = LeftCommand, LeftWindows, RightWindows,
        AltGr, Help, Print, SysReq, Break, Menu,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    // The keyboard the start presses (Engine.Press); a press counts from the next frame.
    public static class Input
    {
        static readonly Dictionary<KeyCode, int> remaining = new Dictionary<KeyCode, int>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), prev = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !prev.Contains(key);

        internal static void Press(KeyCode key, int frames) => remaining[key] = Math.Max(frames, remaining.GetValueOrDefault(key));
        internal static void NextFrame()
        {
            prev = held;
            held = new HashSet<KeyCode>(remaining.Where(p => p.Value > 0).Select(p => p.Key));
            foreach (var k in held) remaining[k]--;
        }
        internal static void Reset() { remaining.Clear(); held.Clear(); prev.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log.WriteLine("[" + Engine.Frame + "] " + (message ?? "Null"));
        /// <summary>
        /// Warnings and errors come out exactly like plain logs, with no level marker. Unity tags
        /// each message with its log type.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// This only sets Engine.QuitRequested. Unity shuts the player down, and ignores the call
        /// in the editor.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Cursor { public static bool visible = true; }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080. Unity reports the actual window or display
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string menuName; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}
