using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The app as the Player starts it (Program.BuildMainScene), against the server stand-in on a
/// free loopback port, driven through the console's commands. Dispose ends both.
/// Each start is a fresh process's. An Android start is a device with no saved login but savedGuid
/// (user 2's is User2); Dispose removes the saved login, the pictures the run saved and the WeChat setting.
/// </summary>
public sealed class App : IDisposable
{
    /// <summary>Where the Android start reads the saved login.</summary>
    public static readonly string SavedLogin = Path.Combine(Application.persistentDataPath, "cache.ixtevia");
    public const string User2 = "2^9ce176e1b837335581e036dfac6d2a76^2020022949561019";
    public const string Camera = "/sdcard/DCIM/Camera";

    public readonly AppServer.Server Server = new AppServer.Server();
    private readonly bool m_android;
    private readonly string[] m_pictures = Directory.Exists(Camera) ? Directory.GetFiles(Camera) : new string[0];
    private readonly CultureInfo m_culture = CultureInfo.CurrentCulture;

    public App(bool android = false, string savedGuid = null)
    {
        if (m_android = android)
        {
            RemoveSavedGuid();
            if (savedGuid != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SavedLogin));
                File.WriteAllText(SavedLogin, savedGuid);
            }
        }
        try
        {
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", android ? "Android" : null);
            Engine.Reset();
            // A fresh process: TaskList's statics (markers, first visits) as the class starts them.
            Type t = typeof(TaskList);
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Static;
            ((IList)t.GetField("m_list", f).GetValue(null)).Clear();
            foreach (string v in new[] { "m_cargoFirstIn", "m_mapFirstIn" }) { t.GetField(v, f).SetValue(null, true); }
            t.GetField("m_mapIgnore", f).SetValue(null, false);
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + Server.Start());
            Program.BuildMainScene();
        }
        catch { Dispose(); throw; }
    }

    /// <summary>From now until Dispose the device's culture is this one ("de-DE" writes a decimal comma).</summary>
    public void Culture(string name) { CultureInfo.CurrentCulture = new CultureInfo(name); }

    /// <summary>Runs one console command (screen, tap NAME, scroll NAME, type NAME TEXT, back, wait S, pick, marker…).</summary>
    public string Do(string command) { return EngineConsole.Execute(command); }

    public string Screen { get { return EngineConsole.Execute("screen"); } }

    /// <summary>Runs frames until the screen shows the text; false when it never does.</summary>
    public bool Shows(string text, float seconds = 30) { return Engine.RunUntil(() => Screen.Contains(text), seconds); }

    /// <summary>Asserts that the screen shows each of the texts now.</summary>
    public void Has(params string[] texts)
    {
        string screen = Screen;
        foreach (string t in texts) { Assert.Contains(t, screen); }
    }

    /// <summary>Runs the commands, then waits for the alert that shows the text and closes it.</summary>
    public void Alerts(string text, params string[] commands)
    {
        foreach (string c in commands) { Do(c); }
        Assert.True(Shows(text), text);
        Do("tap m_alert.submit");
    }

    /// <summary>The active page (or object) named like T, once it is there.</summary>
    public T Page<T>(float seconds = 30) where T : Component
    {
        T page = null;
        Engine.RunUntil(() => (page = GameObject.Find(typeof(T).Name)?.GetComponent<T>()) != null, seconds);
        return page;
    }

    /// <summary>Arranges user 2's fields (or, with account, its account's) through the server's own user edit.</summary>
    public void EditUser2(string dat, bool account = false)
    {
        string json = "{\"dbName\":\"" + (account ? "guid\",\"where\":{\"id\"" : "data\",\"where\":{\"guid_id\"") + ":\"\\u00012\"},\"dat\":" + dat + ",\"guid\":\"" + User2 + "\"}";
        using (HttpClient http = new HttpClient())
        {
            FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { ["postData"] = json });
            string url = "http://127.0.0.1:" + Server.Port + "/v/server/post_app.php?webNo=000009&type=game_userEdit";
            Assert.Contains("\"code\":0", http.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result);
        }
    }

    public void Dispose()
    {
        Engine.Reset();
        CultureInfo.CurrentCulture = m_culture;
        Server.Dispose();
        foreach (string v in new[] { "UNITY_PLATFORM", "UNITY_WEB_REDIRECT", "WECHAT_LOGIN" }) { Environment.SetEnvironmentVariable(v, null); }
        if (m_android) { RemoveSavedGuid(); }
        if (Directory.Exists(Camera)) { foreach (string f in Directory.GetFiles(Camera).Except(m_pictures)) { File.Delete(f); } }
    }

    private static void RemoveSavedGuid()
    {
        string dir = Path.GetDirectoryName(SavedLogin);
        if (File.Exists(SavedLogin)) { File.Delete(SavedLogin); }
        if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any()) { Directory.Delete(dir); }
    }
}
