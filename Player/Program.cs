// The start: builds the main scene (what the Unity scene file would hold) and runs the engine
// loop paced to the wall clock, 30 frames a second, reading console commands from standard input
// between frames and printing what they answer. Ends at Application.Quit or end of input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    private static readonly string[] TabPages = { "ServerList", "Children", "TaskList", "Vip", "Mine" };

    /// <summary>
    /// Builds "Main Camera" carrying MainInit, its fields filled as a prefab's would be, then set as
    /// the scene sets them. Awake runs once it is all in place. Returns "Main Camera".
    /// </summary>
    public static GameObject BuildMainScene()
    {
        GameObject holder = new GameObject("scene");
        holder.SetActive(false);
        GameObject cam = Object.Instantiate(Resources.Load<GameObject>("MainInit"), holder.transform);
        cam.name = "Main Camera";
        MainInit main = cam.GetComponent<MainInit>();

        BottomNavigation bottom = main.m_bottomNavigation;
        BottomNavigation.GuideMenuStr[] tabs = new BottomNavigation.GuideMenuStr[TabPages.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            if (i < bottom.m_guideMenus.Length) { tabs[i] = bottom.m_guideMenus[i]; }
            else
            {
                string n = "m_guideMenus[" + i + "]";
                tabs[i].image = Part(n + ".image", bottom.transform).GetComponent<UnityEngine.UI.RawImage>();
                tabs[i].value = Part(n + ".value", bottom.transform).GetComponent<UnityEngine.UI.Text>();
                tabs[i].button = Part(n + ".button", bottom.transform).GetComponent<UnityEngine.UI.Button>();
            }
            tabs[i].modName = TabPages[i];
        }
        bottom.m_guideMenus = tabs;
        Object.DestroyImmediate(bottom.m_target);
        bottom.m_target = bottom.gameObject;
        bottom.m_target.SetActive(false);

        TopNavigation top = main.m_topNavigation;
        Into(top.m_target, top.m_title, top.m_back, top.m_topMenu.transform);
        top.m_target.SetActive(false);

        Into(main.m_alert.target, main.m_alert.message, main.m_alert.submit);
        Into(main.m_message.target, main.m_message.message, main.m_message.ok, main.m_message.cancle);
        Into(main.m_toastBar.target, main.m_toastBar.value);
        main.m_alert.target.SetActive(false);
        main.m_message.target.SetActive(false);
        main.m_toastBar.target.SetActive(false);
        main.m_loadBar.target.SetActive(false);
        main.m_loadBar.enable = true;
        main.m_popBar.target.SetActive(false);
        main.m_inputBar.gameObject.SetActive(false);

        cam.transform.SetParent(null, false);
        Object.DestroyImmediate(holder);
        return cam;
    }

    private static GameObject Part(string name, Transform parent)
    {
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        return go;
    }

    private static void Into(GameObject target, params Component[] parts)
    {
        foreach (Component c in parts) { c.transform.SetParent(target.transform, false); }
    }

    public static void Main(string[] args)
    {
        BuildMainScene();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) { lines.Add(line); }
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        int waitFrames = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalMilliseconds;
            if (next > now) { Thread.Sleep((int)Math.Ceiling(next - now)); }
            next = Math.Max(next + Engine.FrameTime * 1000, clock.Elapsed.TotalMilliseconds - Engine.FrameTime * 1000);
            Engine.Step();
            if (waitFrames > 0) { waitFrames--; continue; }
            string cmd;
            while (!Engine.QuitRequested && waitFrames == 0 && lines.TryTake(out cmd))
            {
                string t = cmd.Trim();
                if (t == "wait" || t.StartsWith("wait "))
                {
                    waitFrames = EngineConsole.WaitFrames(t.Substring(4).Trim());
                    continue;
                }
                string output = EngineConsole.Execute(cmd);
                if (output != "") { Console.Out.WriteLine(output); Console.Out.Flush(); }
            }
            if (waitFrames == 0 && lines.IsCompleted) { Application.Quit(); }
        }
    }
}
