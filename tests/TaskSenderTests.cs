/*
 * Drives the task-sending page through the App harness. Each test opens the page from the map,
 * fills in one of the three task types and submits it. It then checks the rows, notes and upload
 * folders the server stores, not only the screen. Paths into the type tabs are built from the Tab
 * prefix plus an index. The two helpers check which type box is visible and how the
 * verification-picture slots fill and empty. Cost totals and the low-balance case assume user 2
 * starts with 500 task coins.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TaskSenderTests
{
    /// <summary>
    /// Appending an index and "]" gives a tab path, so Tab + 1 + "].target" selects the second type
    /// and Tab + 2 + "].box/" prefixes everything inside the third type's box.
    /// </summary>
    private const string Tab = "m_navBar.buttons[";

    /// <summary>
    /// Leaves the app on the map, taps the sender and waits half a second before returning, so
    /// later screen reads see the opened page. The caller disposes the returned App.
    /// </summary>
    private static App OpenSender()
    {
        App app = new App();
        TaskListTestKit.OnMap(app);
        app.Do("tap m_sender");
        Assert.NotNull(app.Page<TaskSender>());
        app.Do("wait 0.5");
        return app;
    }

    // Only the chosen type's box and marker show.
    private static void OnlyType(App app, int chosen)
    {
        // The screen dump holds a box path only while that box is shown. So for every index, the
        // box path and the flag marker must both be present for the chosen type and absent for the
        // others.
        TaskSender.ButtonsStr[] buttons = app.Page<TaskSender>().m_navBar.buttons;
        string screen = app.Screen;
        for (int i = 0; i < buttons.Length; i++)
        {
            Assert.Equal(i == chosen, screen.Contains(Tab + i + "].box/"));
            Assert.Equal(i == chosen, buttons[i].flag.activeInHierarchy);
        }
    }

    // Three verification pictures hide their add button; deleting one shows it again.
    private static void FillVerifyThenDeleteOne(App app, string box, string png)
    {
        // The same string is used two ways: as a tap target, and as a substring of the screen dump
        // to test whether the add button is visible.
        string add = box + "m_uploadVerify.navGuid/m_uploadVerify.add";
        // Each tap and pick adds one picture, and the third one fills the grid, so the add button
        // disappears.
        for (int i = 0; i < 3; i++) { app.Do("tap " + add); app.Do("pick " + png); }
        Assert.DoesNotContain(add, app.Screen);
        // Taps the delete control on an ImageUploadItem, confirms the prompt, and waits a tenth of
        // a second for the grid to lay out again.
        app.Do("tap " + box + "m_uploadVerify.navGuid/ImageUploadItem/m_cha");
        app.Do("tap m_message.ok");
        app.Do("wait 0.1");
        Assert.Contains(add, app.Screen);
        // Both callers pick the public picture before calling this, so its add button must stay
        // hidden; this shows the delete touched only the verify grid.
        Assert.DoesNotContain(box + "m_uploadPublic.ptr.navGuid/m_uploadPublic.ptr.add", app.Screen);
    }

    [Fact]
    public void PublishingAReadingTaskSendsItsPictureAndNoteAndReloadsTheMap()
    {
        using (App app = OpenSender())
        {
            TaskList map = GameObject.Find("TaskList").GetComponent<TaskList>();
            // The reading type opens by default with minimums of 0.15 per packet and 1000 packets,
            // and it is the only box shown.
            Assert.True(app.Shows("每一个红包的单价，不低于0.15元"));
            Assert.True(app.Shows("红包数量，不低于1000个"));
            OnlyType(app, 0);
            Assert.DoesNotContain("m_navBar.message", app.Screen);
            // The third tab's detail button opens an explanation popup; ok must remove it from the
            // screen again.
            app.Do("tap " + Tab + "2].detail");
            Assert.True(app.Shows("m_popBar.target/m_navBar.message.target/m_navBar.message.title  text \"海报红包说明\""));
            app.Do("tap m_navBar.message.ok");
            Assert.DoesNotContain("m_navBar.message", app.Screen);
            // Option 2 raises the price minimum to 0.25 and option 1 lowers it to 0.2, so the 0.2
            // typed below just meets it. The stored force_time of 10 comes from option 1.
            app.Do("choose " + Tab + "0].box/m_forceTime 2");
            Assert.True(app.Shows("不低于0.25元"));
            app.Do("choose " + Tab + "0].box/m_forceTime 1");
            Assert.True(app.Shows("不低于0.2元"));
            app.Do("tap " + Tab + "0].box/m_uploadPublic.ptr.navGuid/m_uploadPublic.ptr.add");
            app.Do("pick " + TaskListTestKit.Picture());
            app.Do("type " + Tab + "0].box/m_message 看图领红包");
            app.Do("type m_everyCost.input 0.2");
            app.Do("type m_count.input 1000");
            // The total is price times count: 0.2 × 1000 = 200.00 task coins.
            Assert.True(app.Shows("共计:200.00个任务币"));
            app.Do("tap m_agreeSel.button");
            app.Do("tap TaskSender/m_submit");
            Assert.True(app.Shows("是否确定发布红包？"));
            app.Alerts("红包发布成功，等待审核", "tap m_message.ok");
            // Unity's overloaded == makes map equal null once its object is destroyed. The test
            // needs both the old map and the sender gone within 5 seconds.
            Assert.True(Engine.RunUntil(() => map == null && GameObject.Find("TaskSender") == null, 5)); // the map page was made anew
            Assert.NotNull(app.Page<TaskList>());

            // The last temp_task row is the one just published; guid_id 2 is the logged-in user.
            var task = app.Server.Rows("temp_task").Last();
            Assert.Equal("2", task["guid_id"]);
            Assert.Equal("A", task["a_type"]);
            Assert.Equal("0.2", task["cost"]);
            Assert.Equal("1000", task["count"]);
            Assert.Equal("10", task["force_time"]);
            Assert.Equal("看图领红包", task["message"]);
            // Exactly one hot-list note must point at the new task's id.
            Assert.Single(app.Server.Notes("temp_hotmany"), n => (string)n["temp_task_id"] == (string)task["id"]);
            // The uploaded cover picture must be the only file in the task's title/c folder.
            string title = Path.Combine(app.Server.WwwRoot, "other/000009/temp_task/" + task["id"] + "/title/c");
            Assert.Single(Directory.GetFiles(title));

            // 0.20 × 1000 came off the task coins, with its ledger row
            app.Do("tap m_guideMenus[4].button");
            // 500 task coins minus the 200 spent leaves 300.0000 on the Mine page.
            Assert.True(app.Shows("任务币<color=#FF0000FF>300.0000</color>"));
            app.Do("tap Mine/m_menus.look");
            Assert.True(app.Shows("LookItem/m_value  text \"-200.0000\""));
            Assert.Contains("LookItem/m_title  text \"任务发布消费[任务币]\"", app.Screen);
        }
    }

    [Fact]
    public void PublishingALinkTaskCarriesItsSteps()
    {
        using (App app = OpenSender())
        {
            app.Do("tap " + Tab + "1].target");
            app.Do("wait 0.1"); // the box shown starts on the next frame
            // The link type has higher minimums: 0.35 per packet and 300 packets.
            Assert.True(app.Shows("每一个红包的单价，不低于0.35元"));
            Assert.True(app.Shows("红包数量，不低于300个"));
            OnlyType(app, 1);
            string png = TaskListTestKit.Picture();
            string box = Tab + "1].box/";
            app.Do("tap " + box + "m_uploadPublic.ptr.navGuid/m_uploadPublic.ptr.add");
            app.Do("pick " + png);
            FillVerifyThenDeleteOne(app, box, png);
            app.Do("type " + box + "m_title 我的分享");
            app.Do("type " + box + "m_message 请分享");
            app.Do("type StepItem/m_input 第一步");
            app.Do("tap StepItem/m_ptr.navGuid/m_ptr.add");
            app.Do("pick " + png);
            app.Do("tap " + box + "m_uploadStep.addNew");
            app.Do("wait 0.1");
            // The stored steps below show that this typing fills the newly added step rather than
            // overwriting the first one.
            app.Do("type StepItem/m_input 第二步");
            app.Do("type m_everyCost.input 0.35");
            app.Do("type m_count.input 300");
            // 0.35 × 300 = 105.00 task coins.
            Assert.True(app.Shows("共计:105.00个任务币"));
            app.Do("tap m_agreeSel.button");
            app.Do("tap TaskSender/m_submit");
            app.Do("tap m_message.ok");
            Assert.True(app.Shows("红包发布成功，等待审核"));

            var task = app.Server.Rows("temp_task").Last();
            Assert.Equal("B", task["a_type"]);
            Assert.Equal("我的分享", task["title"]);
            Assert.Equal("A", task["share_to"]);
            string dir = Path.Combine(app.Server.WwwRoot, "other/000009/temp_task/" + task["id"] + "/");
            // step.txt is JSON with one entry per step, each holding its text and a pic flag. Only
            // the first step got a picture, which matches the single file in step/c.
            DecodeJson steps = DecodeJson.begin(File.ReadAllText(dir + "step.txt"));
            Assert.Equal(2, steps.getCount());
            Assert.Equal("第一步", steps.get<DecodeJson>(0).get<string>("txt"));
            Assert.True(steps.get<DecodeJson>(0).get<bool>("pic"));
            Assert.Equal("第二步", steps.get<DecodeJson>(1).get<string>("txt"));
            Assert.False(steps.get<DecodeJson>(1).get<bool>("pic"));
            Assert.Single(Directory.GetFiles(dir + "step/c"));
            Assert.Single(Directory.GetFiles(dir + "title/c"));
            Assert.Equal(2, Directory.GetFiles(dir + "verify/c").Length); // TaskBox gives a submit slot a sample
        }
    }

    [Fact]
    public void ChecksRunInOrderBeforeAskingToConfirm()
    {
        using (App app = OpenSender())
        {
            // The row count taken now proves at the end that none of the rejected submits stored a
            // task.
            int tasks = app.Server.Rows("temp_task").Count;
            // Each submit shows the first check that fails. Fixing one field at a time walks the
            // order: content, empty price or count, price below 0.15, count below 1000, then
            // agreement.
            app.Alerts("展示内容不能都为空", "tap TaskSender/m_submit");
            app.Do("type " + Tab + "0].box/m_message 广告");
            app.Alerts("单价和数量不能为空", "tap TaskSender/m_submit");
            app.Do("type m_everyCost.input 0.1");
            app.Do("type m_count.input 1000");
            app.Alerts("单价不能低于要求标准", "tap TaskSender/m_submit");
            app.Do("type m_everyCost.input 0.15");
            app.Do("type m_count.input 999");
            app.Alerts("数量不能低于要求标准", "tap TaskSender/m_submit");
            app.Do("type m_count.input 1000");
            app.Alerts("请阅读并同意发布规则", "tap TaskSender/m_submit");
            app.Do("type m_everyCost.input 0.6"); // 600 of the 500 task coins user 2 has
            app.Do("tap m_agreeSel.button");
            app.Do("tap TaskSender/m_submit");
            // With the rules agreed, 0.6 × 1000 costs more than the balance. The low-coin alert's
            // submit button leads to the top-up page.
            Assert.True(app.Shows("您当前的任务币不足", 2));
            app.Do("tap m_alert.submit");
            Assert.NotNull(app.Page<Chongzhi>());
            Assert.True(app.Shows("m_title  text \"任务币充值\""));
            app.Do("wait 0.2");
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading(), 5)); // the loading bar covers the back button until then
            // Back returns to the sender with the typed fields still in place, so only price and
            // count are changed next.
            app.Do("tap m_back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Chongzhi") == null, 5));

            // 0.35 and 300 meet the link type's minimums, so switching to tabs 1 and 2 reaches
            // their missing-picture checks instead.
            app.Do("type m_everyCost.input 0.35");
            app.Do("type m_count.input 300");
            app.Alerts("封面图不能为空", "tap " + Tab + "1].target", "wait 0.1", "tap TaskSender/m_submit");
            app.Alerts("海报图不能为空", "tap " + Tab + "2].target", "wait 0.1", "tap TaskSender/m_submit");
            Assert.Equal(tasks, app.Server.Rows("temp_task").Count);
            app.Do("tap " + Tab + "2].box/m_uploadPublic.ptr.navGuid/m_uploadPublic.ptr.add");
            app.Do("pick " + TaskListTestKit.Picture());
            FillVerifyThenDeleteOne(app, Tab + "2].box/", TaskListTestKit.Picture());

            // The agreement's look button opens the rules page as a TaskAddLook object.
            app.Do("tap m_agreeSel.look");
            Assert.True(app.Shows("m_title  text \"发布规则\""));
            Assert.NotNull(GameObject.Find("TaskAddLook"));
        }
    }
}
