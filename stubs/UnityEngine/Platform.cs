// Stands in for the Unity player's platform services: Application (platform from the setting
// UNITY_PLATFORM, Quit ends the loop, persistentDataPath the app's own storage: a folder in this
// user's local data), Screen (a 1080x1920 phone), Input (Escape and the pointer,
// fed by the console), Debug (to stderr), GUIUtility's clipboard, and an empty SceneManager (a
// script names its namespace; nothing calls it).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer = 13, Android = 11, IPhonePlayer = 8, WindowsEditor = 7 }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Application
    {
        public static RuntimePlatform platform
        {
            get { return Environment.GetEnvironmentVariable("UNITY_PLATFORM") == "Android" ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer; }
        }
        public static void Quit() { Engine.QuitRequested = true; }
        public static string persistentDataPath
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "FJHB"); }
        }
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        // A phone with a 60 px status bar at the top.
        public static Rect safeArea { get { return new Rect(0, 0, 1080, 1860); } }
        public static bool fullScreen { get; set; }
    }

    public static class Input
    {
        private static KeyCode s_down;
        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && s_down == key; }
        internal static void Press(KeyCode key) { s_down = key; }
        internal static void EndFrame() { s_down = KeyCode.None; }
        internal static void Reset() { s_down = KeyCode.None; mousePosition = Vector3.zero; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception ex) { Console.Error.WriteLine("Exception: " + ex); }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
