using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The app as the Player starts it (Program.BuildMainScene), against the server stand-in on a
/// free loopback port, driven through the console's commands. Dispose ends both.
/// With a saved guid, the Android start finds it as the saved login; Dispose removes it again.
/// </summary>
public sealed class App : IDisposable
{
    /// <summary>Where the Android start reads the saved login (user 2's is User2).</summary>
    public const string SavedLogin = "/sdcard/FJHB/cache.ixtevia";
    public const string User2 = "2^9ce176e1b837335581e036dfac6d2a76^2020022949561019";
    private static readonly string SavedDir = Path.GetDirectoryName(SavedLogin);

    public readonly AppServer.Server Server = new AppServer.Server();
    private readonly bool m_saved, m_madeDir;

    public App(bool android = false, string savedGuid = null)
    {
        if (m_saved = savedGuid != null)
        {
            m_madeDir = !Directory.Exists(SavedDir);
            Directory.CreateDirectory(SavedDir);
            File.WriteAllText(SavedLogin, savedGuid);
        }
        try
        {
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", android ? "Android" : null);
            Engine.Reset();
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + Server.Start());
            Program.BuildMainScene();
        }
        catch { RemoveSavedGuid(); throw; }
    }

    /// <summary>Runs one console command (screen, tap NAME, type NAME TEXT, back, wait S, pick, marker…).</summary>
    public string Do(string command) { return EngineConsole.Execute(command); }

    public string Screen { get { return EngineConsole.Execute("screen"); } }

    /// <summary>Runs frames until the screen shows the text; false when it never does.</summary>
    public bool Shows(string text, float seconds = 30) { return Engine.RunUntil(() => Screen.Contains(text), seconds); }

    /// <summary>The active page (or object) named like T, once it is there.</summary>
    public T Page<T>(float seconds = 30) where T : Component
    {
        T page = null;
        Engine.RunUntil(() => (page = GameObject.Find(typeof(T).Name)?.GetComponent<T>()) != null, seconds);
        return page;
    }

    public void Dispose()
    {
        Engine.Reset();
        Server.Dispose();
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", null);
        RemoveSavedGuid();
    }

    private void RemoveSavedGuid()
    {
        if (!m_saved) { return; }
        if (File.Exists(SavedLogin)) { File.Delete(SavedLogin); }
        if (m_madeDir && Directory.Exists(SavedDir) && !Directory.EnumerateFileSystemEntries(SavedDir).Any()) { Directory.Delete(SavedDir); }
    }
}
