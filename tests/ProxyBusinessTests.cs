/*
 * Walks proxy sends from the map page through the type page to the item page, then proxy
 * management and business contact from the Mine tab. Each flow is driven by taps and typed text.
 * After each confirmed action it reads back app.Server's notes and rows for the table involved, so
 * each test checks the screen against what the server holds. Each test runs on a fresh App with
 * user 2's starting data.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 9, jobs 4–6: proxy sends (TaskProxySender, TaskProxySenderMain), managing them (TaskProxyManage), business contact (Business).</summary>
public class ProxyBusinessTests
{
    private static void Tap(App app, string name) { ServiceTests.Tap(app, name); }

    /// <summary>The map page's proxy button, then the type button N.</summary>
    private static void OpenProxyType(App app, int type)
    {
        TaskListTestKit.OnMap(app);
        Tap(app, "m_myProxyTask");
        // Waiting for the third type button makes sure the type page has built its buttons before
        // one is tapped.
        Assert.True(app.Shows("TaskProxySender/m_submits[2]"));
        Tap(app, "m_submits[" + type + "]");
        // This label shows once the chosen type's item page has its figures on screen.
        Assert.True(app.Shows("奖励金币:"));
    }

    /// <summary>The Mine tab's menu row N (the start's data: 2 代发管理, 5 商务合作), under its title.</summary>
    private static void OpenMineRow(App app, int row, string title)
    {
        Tap(app, "m_guideMenus[4].button");
        Tap(app, "m_items[" + row + "].submit");
        Assert.True(app.Shows("m_title  text \"" + title + "\""));
    }

    [Fact]
    public void ProxySend_ListsTypeSendsAndReloads()
    {
        using (App app = new App())
        {
            OpenProxyType(app, 1);
            string s = app.Screen;
            app.Has("任务总数:100个", "任务单价:0.30金币", "代付任务币:30.00");
            // 100 tasks at 0.30 each make the 30.00 task coins paid, which the reward then
            // includes.
            Assert.Contains("奖励金币:35.00", s); // money_reward 5 + cost 30
            Assert.Contains("预计完成天数:3天", s);
            Assert.Single(s.Split('\n').Where(l => l.Contains("TaskProxySenderMainItem/m_button"))); // type B only

            TaskProxySenderMain page = app.Page<TaskProxySenderMain>();
            Tap(app, "TaskProxySenderMainItem/m_button");
            Assert.True(app.Shows("是否确定代发该红包？"));
            Tap(app, "m_message.ok");
            Assert.True(app.Shows("代发红包完成"));
            // The last note is the one this send just wrote; it names proxy 2 and a task whose
            // type is B.
            var note = app.Server.Notes("temp_proxytask").Last();
            Assert.Equal("2", note["temp_proxytask_id"]);
            Assert.Equal("B", app.Server.Rows("temp_task").Single(r => r["id"].Equals(note["temp_task_id"]))["a_type"]);
            // User 2 starts with 500 task coins, as the Mine profile shows, so 500 − 30 leaves
            // 470.
            Assert.Equal("470", VipChildrenMailTests.User(app, "2")["money_task"]); // its 30 task coins
            Tap(app, "m_alert.submit");
            // Reloaded with the same type.
            Assert.True(Engine.RunUntil(() => app.Page<TaskProxySenderMain>() != page && !MainInit.IsLoading()));
            Assert.True(app.Shows("任务总数:100个"));
            Assert.Single(app.Screen.Split('\n').Where(l => l.Contains("TaskProxySenderMainItem/m_button")));

            // Back reloads the type page, and back from it reloads the map page.
            TaskProxySender types = app.Page<TaskProxySender>();
            TaskList map = app.Page<TaskList>();
            app.Do("back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskProxySenderMain") == null && app.Page<TaskProxySender>() != types));
            // The rebuilt type page carries a flush mark, which makes its own back rebuild the map
            // page, as checked next.
            Assert.True(app.Page<TaskProxySender>().GetFlushMark());
            // Gives the rebuilt type page a few frames before back is sent to it.
            app.Do("wait 0.2");
            app.Do("back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskProxySender") == null && app.Page<TaskList>() != map));
        }
    }

    [Fact]
    public void ProxySend_TooFewCoinsGoesToChongzhi()
    {
        using (App app = new App())
        {
            TaskListTestKit.OnMap(app);
            // With only 20 task coins, the item button reports the shortage instead of asking to
            // confirm, and closing that alert opens the recharge page.
            app.EditUser2("{\"money_task\":\"20\"}");
            Tap(app, "m_myProxyTask");
            Assert.True(app.Shows("TaskProxySender/m_submits[2]"));
            Tap(app, "m_submits[0]");
            Assert.True(app.Shows("奖励金币:"));
            // Waits for loading to end so the tap reaches a loaded item.
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading()));
            Tap(app, "TaskProxySenderMainItem/m_button");
            Assert.True(app.Shows("您当前的任务币不足"));
            Tap(app, "m_alert.submit");
            Assert.True(app.Shows("任务币充值"));
            // No note is added for the refused send.
            Assert.Single(app.Server.Notes("temp_proxytask")); // the seed's only
        }
    }

    [Fact]
    public void ProxyManage_ShowsFinishedSendOpensTaskAndDeletes()
    {
        using (App app = new App())
        {
            TaskListTestKit.OnMap(app);
            OpenMineRow(app, 2, "代发管理");
            Assert.True(app.Shows("红包编号:5"));
            string s = app.Screen;
            // The finished send shows 100%, its paid and reward figures, and a delete button.
            app.Has("100%已完成", "普通红包", "[已完成]", "预计完成:7/3", "代付任务币:30.00", "奖励金币:35.00", "m_buttons.delete");
            // A finished send offers no share button.
            Assert.DoesNotContain("m_buttons.share", s);

            Tap(app, "m_id.btn");
            Assert.True(app.Shows("任务详情"));
            Assert.True(app.Shows("代发的普通红包"));
            app.Do("wait 0.5");
            app.Do("back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null));

            Tap(app, "m_buttons.delete");
            Assert.True(Engine.RunUntil(() => !app.Screen.Contains("红包编号:5")));
            // Delete keeps the server's note but moves its o_state to "B".
            Assert.Equal("B", app.Server.Notes("temp_proxytask").Single()["o_state"]);
        }
    }

    [Fact]
    public void ProxyManage_AndroidSharesARunningSend()
    {
        // Sharing runs on the Android start, logged in as user 2 through the saved login.
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            OpenProxyType(app, 2);
            Tap(app, "TaskProxySenderMainItem/m_button");
            Tap(app, "m_message.ok");
            Assert.True(app.Shows("代发红包完成"));
            Tap(app, "m_alert.submit");
            // Each wait lets a page finish before the next back; the two backs leave the item page
            // and the type page for the map, whose bottom bar opens Mine.
            app.Do("wait 1");
            app.Do("back");
            app.Do("wait 1");
            app.Do("back");
            app.Do("wait 1");
            OpenMineRow(app, 2, "代发管理");
            // The send just made shows 0% and the running state.
            Assert.True(app.Shows("0%已完成"));
            app.Has("[进行中]", "预计完成:0/3");
            app.Do("wait 0.5"); // the cover loads, then share listens
            Tap(app, "m_buttons.share");
            Assert.True(app.Shows("分享完成"));
        }
    }

    [Fact]
    public void Business_ChecksEachFieldThenSubmits()
    {
        using (App app = new App())
        {
            TaskListTestKit.OnMap(app);
            OpenMineRow(app, 5, "商务合作");
            string[,] steps = {
                { "", "联系人不能为空" }, { "m_linkman 张三", "请填写有效手机号" }, { "m_phone 12345678901", "请填写有效手机号" },
                { "m_phone 13800138000", "微信号不能为空" }, { "m_wechat wx_zs", "意向/目的不能为空" } };
            for (int i = 0; i < steps.GetLength(0); i++)
            {
                // The first step submits with every field still empty.
                if (steps[i, 0] != "") { app.Do("type " + steps[i, 0]); }
                Tap(app, "Business/m_submit");
                Assert.True(app.Shows(steps[i, 1]));
                Tap(app, "m_alert.submit");
            }
            app.Do("type m_dowhat 广告合作");
            Tap(app, "Business/m_submit");
            Assert.True(app.Shows("是否确定提交合作资料？"));
            Tap(app, "m_message.ok");
            Assert.True(app.Shows("提交完成，请等待平台与您联系"));
            var note = app.Server.Notes("temp_business").Single();
            // The four stored fields are joined with "|" so that one assertion checks all of them
            // in order.
            Assert.Equal("张三|13800138000|wx_zs|广告合作", note["linkman"] + "|" + note["phone"] + "|" + note["wechat"] + "|" + note["dowhat"]);
            Tap(app, "m_alert.submit");
            // Closing the success alert also closes Business and returns to Mine.
            Assert.True(Engine.RunUntil(() => GameObject.Find("Business") == null && GameObject.Find("Mine") != null));
        }
    }
}
