// The start: builds the main scene (what the Unity scene file would hold) and runs the engine
// loop paced to the wall clock, 30 frames a second, reading console commands from standard input
// between frames and printing what they answer. Ends at Application.Quit or end of input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    private static readonly string[] TabPages = { "ServerList", "Children", "TaskList", "Vip", "Mine" };
    // Mine's menu rows (m_items): the page each opens (modName) and its title (name).
    private static readonly string[,] MineRows = { { "Children", "推广赚钱" }, { "Vip", "开通城主" }, { "TaskProxyManage", "代发管理" },
        { "TaskProxySenderHelp", "代发说明" }, { "Helper", "新手帮助" }, { "Business", "商务合作" } };
    // The order states: the names of Mine's order buttons and of TaskOrder's tabs, and the tabs' labels.
    private static readonly string[] OrderStates = { "A", "C", "D", "E", "F" };
    private static readonly string[] OrderLabels = { "进行中", "审核中", "已通过", "未通过", "申诉中" };

    /// <summary>
    /// Builds "Main Camera" carrying MainInit, its fields filled as a prefab's would be, then set as
    /// the scene sets them. Awake runs once it is all in place. Returns "Main Camera".
    /// Pages made later get their prefab's data through Engine.PrefabMade.
    /// </summary>
    public static GameObject BuildMainScene()
    {
        Engine.PrefabMade = PrefabData;
        GameObject holder = new GameObject("scene");
        holder.SetActive(false);
        GameObject cam = Object.Instantiate(Resources.Load<GameObject>("MainInit"), holder.transform);
        cam.name = "Main Camera";
        MainInit main = cam.GetComponent<MainInit>();

        BottomNavigation bottom = main.m_bottomNavigation;
        bottom.m_guideMenus = Grow(bottom.m_guideMenus, TabPages.Length, "m_guideMenus", n => new BottomNavigation.GuideMenuStr
        {
            image = Part(n + ".image", bottom.transform).GetComponent<RawImage>(),
            value = Part(n + ".value", bottom.transform).GetComponent<Text>(),
            button = Part(n + ".button", bottom.transform).GetComponent<Button>()
        });
        for (int i = 0; i < TabPages.Length; i++) { bottom.m_guideMenus[i].modName = TabPages[i]; }
        Object.DestroyImmediate(bottom.m_target);
        bottom.m_target = bottom.gameObject;
        bottom.m_target.SetActive(false);

        TopNavigation top = main.m_topNavigation;
        Panel(top.m_target, top.m_title, top.m_back, top.m_topMenu.transform);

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

    // What the prefabs of pages made later hold and no code can infer.
    private static void PrefabData(GameObject page)
    {
        switch (page.name)
        {
            case "Mine":
                Mine mine = page.GetComponent<Mine>();
                mine.m_items = Grow(mine.m_items, MineRows.GetLength(0), "m_items", n => new Mine.ItemStr { submit = Part(n + ".submit", page.transform).GetComponent<Button>() });
                for (int i = 0; i < mine.m_items.Length; i++) { mine.m_items[i].modName = MineRows[i, 0]; mine.m_items[i].name = MineRows[i, 1]; }
                mine.m_orders = Grow(mine.m_orders, OrderStates.Length, "m_orders", n => Part(n, page.transform).GetComponent<Button>());
                for (int i = 0; i < OrderStates.Length; i++) { mine.m_orders[i].name = OrderStates[i]; }
                break;
            case "TaskOrder":
                TaskOrder order = page.GetComponent<TaskOrder>();
                order.m_buttons = Grow(order.m_buttons, OrderStates.Length, "m_buttons", n => new TaskOrder.ButtonStr
                {
                    target = Part(n + ".target", page.transform).GetComponent<Button>(),
                    value = Part(n + ".value", page.transform).GetComponent<Text>()
                });
                for (int i = 0; i < OrderStates.Length; i++) { order.m_buttons[i].name = OrderStates[i]; order.m_buttons[i].value.text = OrderLabels[i]; }
                break;
            case "TaskBox":
                // A part per task type, hidden until the task's type shows one; the link and poster parts'
                // verify slots hold their pictures and button, hidden until a sample fills them; the
                // popups for a user out of the day's takes and for a picture hold their parts and start hidden.
                TaskBox box = page.GetComponent<TaskBox>();
                Panel(box.m_shown.canvas.gameObject, box.m_shown.target, box.m_shown.close, box.m_shown.transform, box.m_shown.save, box.m_shown.share);
                Panel(box.m_addFake.canvas, box.m_addFake.close, box.m_addFake.menuShare, box.m_addFake.menuVip);
                GameObject[] parts = box.m_box.target;
                foreach (GameObject part in parts) { part.SetActive(false); }
                foreach (TaskHonbaoLJ.PicStr pic in parts[1].GetComponent<TaskHonbaoLJ>().m_verify.pics) { Panel(pic.transform.gameObject, pic.help, pic.load, pic.addImage); }
                foreach (TaskHonbaoHB.PicStr pic in parts[2].GetComponent<TaskHonbaoHB>().m_verify.pics) { Panel(pic.transform.gameObject, pic.help, pic.load, pic.addImage); }
                break;
            case "TaskList":
                // The invite popup, shown on the first visit only, and a second popup no code shows.
                TaskList list = page.GetComponent<TaskList>();
                Panel(list.m_cargo1.target);
                Panel(list.m_cargo2.target);
                break;
            case "TaskManage":
                Panel(page.GetComponent<TaskManage>().m_add.target);
                break;
            case "TaskSender":
                // A type's help, and the boxes and markers of the types not chosen at the open.
                TaskSender sender = page.GetComponent<TaskSender>();
                Panel(sender.m_navBar.message.target);
                for (int i = 1; i < sender.m_navBar.buttons.Length; i++) { Panel(sender.m_navBar.buttons[i].box); Panel(sender.m_navBar.buttons[i].flag); }
                break;
            case "Chongzhi":
                Panel(page.GetComponent<Chongzhi>().m_box.target);
                break;
            case "ServerBox":
                ServerBox.ShownStr shown = page.GetComponent<ServerBox>().m_shown;
                Panel(shown.canvas.gameObject, shown.target, shown.close, shown.transform, shown.save, shown.share);
                break;
            case "Loading":
                // The login panel, hidden until the page finds no saved login.
                Loading loading = page.GetComponent<Loading>();
                Panel(loading.m_target, loading.m_submit, loading.m_cancle, loading.m_note);
                break;
        }
    }

    // The array as the prefab holds it: the filler's parts, then the rest up to count made alike.
    private static T[] Grow<T>(T[] filled, int count, string field, Func<string, T> make)
    {
        T[] res = new T[count];
        for (int i = 0; i < count; i++) { res[i] = i < filled.Length ? filled[i] : make(field + "[" + i + "]"); }
        return res;
    }

    private static GameObject Part(string name, Transform parent)
    {
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(name), parent);
        go.name = name;
        return go;
    }

    // A panel or popup that holds its parts and starts hidden.
    private static void Panel(GameObject target, params Component[] parts)
    {
        foreach (Component c in parts) { c.transform.SetParent(target.transform, false); }
        target.SetActive(false);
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
