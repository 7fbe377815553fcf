/*
 * Drives the my-tasks list, the review of submissions and the my-takes list against the seeded
 * server data. After each action it checks both the screen and the server's rows and notes.
 * OpenManage reaches the list from the map and waits for task 4's number. Row and State read a
 * task row or a take note's state straight from the server. Next waits for a new TaskOrder page
 * after an action reloads it. The assertions depend on the seed's figures, such as task 4's 300 in
 * all at 0.40 with one done and two awaiting review.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, jobs 4-6: my published tasks (TaskManage, from TaskList's 我的发布), the review of their
// submissions (TaskVerify) and my takes by state (TaskOrder, from Mine's order buttons).
public class TaskManageVerifyOrderTests
{
    /// <summary>
    /// Screen-path prefix of a list item's controls. A tap with it reaches the first match, which
    /// is the newest item.
    /// </summary>
    private const string Item = "TaskManageItem/";

    private static void OpenManage(App app)
    {
        app.Page<TaskList>();
        app.Do("wait 0.5");
        app.Do("tap TaskList/m_myTask");
        // Task 4's number showing means the list has loaded.
        Assert.True(app.Shows("红包编号:4"));
    }

    private static Dictionary<string, object> Row(App app, string table, string id)
    {
        // First throws when no row has the id, which fails the test at that point.
        return app.Server.Rows(table).First(r => (string)r["id"] == id);
    }

    private static string State(App app, string oid)
    {
        // Looks a take up by its oid, such as 4_1, and returns its one-letter state.
        return (string)app.Server.Notes("temp_task").First(n => (string)n["oid"] == oid)["o_state"];
    }

    [Fact]
    public void ManageListsMyTasksAddsCountAndTakesOneDown()
    {
        using (App app = new App())
        {
            OpenManage(app);
            string s = app.Screen;
            // No add dialog is on screen before the add button is tapped.
            Assert.DoesNotContain("m_add.", s);
            // task 4 (B, up): 300 in all, 1 sold, two submissions awaiting review
            foreach (string t in new[] { "\"链接红包\r\\n[上架中]\"", "单价　:0.40", "总量　:300", "进行中:0", "待审核:2", "已完成:1", "剩余　:297",
                "\"海报红包\r\\n[审核中]\"", "\"普通红包\r\\n[上架中]\"", "红包编号:6" })
            {
                // The remaining count of 297 is 300 minus 0 in progress, 2 awaiting and 1 done.
                // Titles carry their state in brackets after an escaped newline.
                Assert.Contains(t, s);
            }

            // the newest item (task 4): add 10 at 0.40 each
            app.Do("tap " + Item + "m_buttons.add");
            // 10 more at 0.40 cost 4.00 coins, as the confirm says. After it the count is 300 + 10
            // = 310 and the balance 500 − 4 = 496.
            app.Do("type m_add.input 10");
            app.Do("tap m_add.submit");
            Assert.True(app.Shows("是否确定追加10个红包？这将消耗4.00个任务币。"));
            app.Alerts("追加成功", "tap m_message.ok");
            Assert.Equal("310", Row(app, "temp_task", "4")["count"]);
            Assert.Equal("496", VipChildrenMailTests.User(app, "2")["money_task"]);
            Assert.True(app.Shows("总量　:310"));

            // delete asks, then takes it down and reloads
            app.Do("tap " + Item + "m_buttons.delete");
            // After OK the reloaded item shows the off-shelf label and the row's is_up reads N.
            Assert.True(app.Shows("是否确定删除红包"));
            app.Do("tap m_message.ok");
            Assert.True(app.Shows("[已下架]"));
            Assert.Equal("N", Row(app, "temp_task", "4")["is_up"]);
        }
    }

    [Fact]
    public void ManageRefusesEmptyOrUnaffordableCountsAndOpensItsPages()
    {
        using (App app = new App())
        {
            OpenManage(app);
            // A count of 0 is refused like an empty one. The dialog stays open, so the next step
            // only retypes in it.
            app.Alerts("追加数量不能为空", "tap " + Item + "m_buttons.add", "type m_add.input 0", "tap m_add.submit");
            // 2000 × 0.40 = 800 task coins, user 2 holds 500
            app.Alerts("您当前的任务币不足", "type m_add.input 2000", "tap m_add.submit");
            // The refusal opens the recharge page and leaves the count at 300. Back returns to the
            // list, where the still-open add dialog is then closed.
            Assert.True(app.Shows("m_canvas/Chongzhi/"));
            Assert.Equal("300", Row(app, "temp_task", "4")["count"]);
            app.Do("tap m_topNavigation/m_target/m_back");
            app.Do("wait 0.2");
            app.Do("tap m_add.close");

            // The item's id button opens the task page, and the list's own sender button opens the
            // publishing page.
            app.Do("tap " + Item + "m_id.btn");
            Assert.True(app.Shows("m_canvas/TaskBox/"));
            Assert.True(app.Shows("任务详情"));
            app.Do("tap m_topNavigation/m_target/m_back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null));
            app.Do("wait 0.2");
            app.Do("tap TaskManage/m_sender");
            Assert.True(app.Shows("m_canvas/TaskSender/"));
        }
    }

    [Fact]
    public void VerifyBrowsesApprovesRejectsAndBackReloadsManage()
    {
        using (App app = new App())
        {
            OpenManage(app);
            app.Do("tap " + Item + "m_buttons.verify");
            TaskVerify tv = app.Page<TaskVerify>();
            Assert.True(app.Shows("提交人:小明"));
            app.Has("m_title  text \"我的链接红包\"", "+<size=80>0</size>.40");
            // note 4_1 holds two pictures: two slots shown, each with its loaded picture
            Assert.True(Engine.RunUntil(() => tv.m_verify.pics.Take(2).All(p => p.m_pic2.texture.name != "blank")));
            // A submission with two pictures activates only the first two slots, and the third
            // stays hidden.
            Assert.Equal(new[] { true, true, false }, tv.m_verify.pics.Select(p => p.transform.gameObject.activeSelf));
            app.Do("wait 0.5");
            // The first texture is kept to prove later that a picture arriving for another
            // submission does not replace it.
            Texture first = tv.m_verify.pics[0].m_pic2.texture;

            app.Do("tap m_next");
            Assert.True(app.Shows("提交人:小红"));
            Assert.Equal(new[] { true, false, false }, tv.m_verify.pics.Select(p => p.transform.gameObject.activeSelf));
            // back before 小红's pictures arrive: they don't take 小明's slot
            app.Do("tap m_prev");
            app.Do("wait 0.5");
            Assert.Same(first, tv.m_verify.pics[0].m_pic2.texture);
            app.Do("tap m_next");
            // A second next past the last submission leaves the same one shown.
            app.Do("tap m_next"); // past the last: nothing more awaits
            app.Do("wait 0.5");
            Assert.Contains("提交人:小红", app.Screen);
            app.Do("tap m_prev");
            Assert.True(app.Shows("提交人:小明"));

            // Approving moves on to the next submission and sets note 4_1 to D, and the taker gets
            // a 0.4 look note.
            app.Do("tap m_ok");
            Assert.True(app.Shows("是否确定审核通过？"));
            app.Do("tap m_message.ok");
            Assert.True(app.Shows("提交人:小红"));
            Assert.Equal("D", State(app, "4_1"));
            // the taker (user 3) earns the take's cost with its 红包收入[金币] row in 明细
            Assert.Contains(app.Server.Notes("temp_look"), n => (string)n["guid_id"] == "3" && (string)n["temp_look_id"] == "1" && (string)n["cost"] == "0.4");

            // Rejecting the last submission sets 4_4 to E and, with none left, hides the review
            // canvas.
            app.Do("tap m_cancle");
            Assert.True(app.Shows("是否确定拒绝通过？"));
            app.Do("tap m_message.ok");
            Assert.True(Engine.RunUntil(() => !tv.m_canvas.activeSelf));
            Assert.Equal("E", State(app, "4_4"));

            app.Do("tap m_topNavigation/m_target/m_back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskVerify") == null));
            // The reloaded list no longer shows 2 awaiting, and three items each show 0 awaiting.
            Assert.True(Engine.RunUntil(() => app.Screen.Contains("红包编号:4") && !app.Screen.Contains("待审核:2")));
            Assert.Equal(3, app.Screen.Split('\n').Count(l => l.Contains("待审核:0")));
        }
    }

    [Fact]
    public void VerifyWithNothingAwaitingStaysHidden()
    {
        using (App app = new App())
        {
            // task 6 (C, under review) has nothing submitted: tap its own verify button
            OpenManage(app);
            Transform list = app.Page<TaskManage>().m_itemList.transform;
            // Task 6's item is found by its id value and its verify button is invoked directly,
            // since the Item prefix would only reach the first item.
            TaskManageItem six = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<TaskManageItem>()).First(i => i.m_id.value == "6");
            six.m_buttons.verify.onClick.Invoke();
            GameObject go = app.Page<TaskVerify>().gameObject;
            app.Do("wait 1");
            // With nothing submitted the canvas stays hidden, and tapping OK opens no confirm.
            Assert.False(go.GetComponent<TaskVerify>().m_canvas.activeSelf);
            Assert.DoesNotContain("提交人:", app.Screen);
            app.Do("tap TaskVerify/m_ok");
            app.Do("wait 0.2");
            Assert.DoesNotContain("是否确定", app.Screen);
        }
    }

    // The page TaskOrder, once a new one stands in place of old.
    private static TaskOrder Next(App app, TaskOrder old)
    {
        TaskOrder to = null;
        // The assignment inside the lambda keeps the last page found. Comparing it with old
        // demands a replaced page, and passing null accepts the first one.
        Assert.True(Engine.RunUntil(() => (to = GameObject.Find("TaskOrder")?.GetComponent<TaskOrder>()) != null && to != old));
        return to;
    }

    [Fact]
    public void OrderListsMyTakesByStateAndEditsTheirNotes()
    {
        using (App app = new App())
        {
            app.Page<TaskList>();
            app.Do("wait 0.5");
            app.Do("tap m_guideMenus[4].button");
            app.Page<Mine>();
            app.Do("wait 0.2");
            // Mine's C button lists takes under review, which offer cancel but not appeal.
            app.Do("tap Mine/C");
            TaskOrder to = Next(app, null);
            Assert.True(app.Shows("m_state  text \"审核中\""));
            string s = app.Screen;
            app.Has("m_title  text \"链接红包\"", "任务佣金　: 0.35", "m_buttons.cancle");
            Assert.DoesNotContain("m_buttons.force", s);

            // the state buttons switch the list: E offers delete and appeal
            app.Do("tap m_buttons[3].target");
            Assert.True(app.Shows("m_state  text \"未通过\""));
            Assert.DoesNotContain("m_state  text \"审核中\"", app.Screen);
            app.Has("任务佣金　: 0.50", "m_buttons.detele");
            Assert.DoesNotContain("m_buttons.cancle", app.Screen);
            // Appealing the E take sets note 8_3 to F and reloads the page, after which no E takes
            // remain.
            app.Do("tap m_buttons.force");
            Assert.True(app.Shows("是否确定提出申诉，等待官方评判？"));
            app.Do("tap m_message.ok");
            to = Next(app, to);
            Assert.Equal("F", State(app, "8_3"));
            app.Do("wait 0.5");
            Assert.DoesNotContain("TaskOrderItem", app.Screen); // reloaded in E: none left

            // F (both appeals now) offers resign
            app.Do("tap m_buttons[4].target");
            Assert.True(app.Shows("m_state  text \"申诉中\""));
            Assert.Equal(2, app.Screen.Split('\n').Count(l => l.Contains("m_state  text \"申诉中\"")));
            // Resigning one of the two appeals leaves one in F, and exactly one note ends in state
            // B.
            app.Do("tap m_buttons.cancle");
            Assert.True(app.Shows("是否确定放弃任务？"));
            app.Do("tap m_message.ok");
            Next(app, to);
            Assert.True(Engine.RunUntil(() => app.Screen.Split('\n').Count(l => l.Contains("m_state  text \"申诉中\"")) == 1));
            Assert.Equal(1, app.Server.Notes("temp_task").Count(n => (string)n["o_state"] == "B"));

            // The item's detail button opens the task's page on the main canvas.
            app.Do("tap m_buttons.detail");
            Assert.True(app.Shows("m_canvas/TaskBox/"));
        }
    }
}
