// Stand-in for UnityEngine's Time, Debug, Application, Input, KeyCode and GUI (Unity is not here):
// frame time from the Player, log lines on standard output, key presses fed in by Input.Press and
// GUI labels kept for the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Seconds since the last scene load finished.
        /// </summary>
        public static float timeSinceLevelLoad { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            frameCount++;
            time += delta;
            timeSinceLevelLoad += delta;
        }

        internal static void LevelLoaded() => timeSinceLevelLoad = 0;
        internal static void Reset() => deltaTime = time = timeSinceLevelLoad = 0;
    }

    /// <summary>
    /// Each message is one flushed line on standard output; line breaks inside become spaces.
    /// </summary>
    public static class Debug
    {
        private static readonly object s_lock = new();

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);

        /// <summary>
        /// The exception's type and message with the frame it was thrown from.
        /// </summary>
        public static void LogException(Exception exception)
        {
            var lines = exception.ToString().Split('\n');
            Write("Exception: " + lines[0].Trim() + (lines.Length > 1 ? " " + lines[1].Trim() : ""));
        }

        private static void Write(string text)
        {
            text = string.Join(" ", text.Split('\n', StringSplitOptions.TrimEntries));
            lock (s_lock)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }
    }

    public static class Application
    {
        public static void Quit() => Player.Quit = true;
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        E = 101,
        Q = 113,
        Mouse0 = 323
    }

    /// <summary>
    /// A key given to Press is down for the whole next frame.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new();
        private static readonly HashSet<KeyCode> s_down = new();

        /// <summary>
        /// Raised at the start of the frame for each pressed key: the device button press the
        /// Input System stand-in listens to.
        /// </summary>
        internal static event Action DevicePressed;

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && s_down.Contains(KeyCode.Mouse0);

        public static void Press(KeyCode key)
        {
            lock (s_pressed)
            {
                s_pressed.Add(key);
            }
        }

        internal static void BeginFrame()
        {
            KeyCode[] pressed;
            lock (s_pressed)
            {
                pressed = s_pressed.ToArray();
                s_pressed.Clear();
            }
            s_down.UnionWith(pressed);
            foreach (var key in pressed)
            {
                try
                {
                    DevicePressed?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void EndFrame() => s_down.Clear();
    }

    public static class GUI
    {
        /// <summary>
        /// The labels drawn in the current frame's OnGUI calls.
        /// </summary>
        public static readonly List<(Rect rect, string text)> labels = new();

        public static void Label(Rect position, string text) => labels.Add((position, text));
    }
}
