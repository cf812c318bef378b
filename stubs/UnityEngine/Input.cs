// Stand-in for Unity's Input, KeyCode, Time, Debug and Screen: the player and the tests set the
// keys and the time of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Numbered from 0, unlike Unity's; Player needs KeypadPlus to KeypadDivide consecutive, in
    /// this order.
    /// </summary>
    public enum KeyCode
    {
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow,
        KeypadPlus,
        KeypadMinus,
        KeypadMultiply,
        KeypadDivide,
        Backspace,
        F2,
        M,
        P,
        R
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // True in the frame in which the key was pressed only.
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }

        public static int height { get; private set; }

        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
