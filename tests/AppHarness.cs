using System;
using UnityEngine;

/// <summary>
/// The app as the Player starts it (Program.BuildMainScene), against the server stand-in on a
/// free loopback port, driven through the console's commands. Dispose ends both.
/// </summary>
public sealed class App : IDisposable
{
    public readonly AppServer.Server Server = new AppServer.Server();

    public App(bool android = false)
    {
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", android ? "Android" : null);
        Engine.Reset();
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + Server.Start());
        Program.BuildMainScene();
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
    }
}
