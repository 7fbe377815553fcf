/*
 * Tests the map page and a task's page. TaskListTestKit holds the steps that other test classes
 * share: reaching the map and closing its first-visit popup, writing a small PNG to pick, and
 * finding a task's marker. Marker numbers are not read from the app. MarkerOf rebuilds them from
 * the server's temp_task rows in the order the map is expected to use, so a test can open a task
 * by id. The tests tap through each task kind (reading, link and poster) and check the server's
 * notes, the user's counts and the files saved for submitted pictures.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The map tests' steps: the map with its first-visit invite popup closed, a picture, a task's page, the markers.</summary>
internal static class TaskListTestKit
{
    /// <summary>
    /// A saved login for user 3 in the caret-separated form the app stores, with the guid id as its
    /// first field.
    /// </summary>
    public const string Guid3 = "3^eccbc87e4b5ce2fe28308fd9f2a7baf3^2020030100000003";

    /// <summary>Waits for the map page and closes the invite popup of the first visit.</summary>
    public static void OnMap(App app)
    {
        // The screen text is the failure message, so a missing invite reports what was shown
        // instead.
        Assert.True(app.Shows("奖励1元"), app.Screen);
        Assert.NotNull(app.Page<TaskList>());
        // The close tap must answer with an empty string, which fails the test if the popup's
        // close button is not there.
        Assert.Equal("", app.Do("tap m_cargo1.close"));
        app.Do("wait 0.2");
    }

    public static string Picture()
    {
        // A fixed temp path, so each call overwrites the same file. The 4 by 6 texture only has to
        // be a valid PNG.
        string path = Path.Combine(Path.GetTempPath(), "j7a-pick.png");
        File.WriteAllBytes(path, new Texture2D(4, 6).EncodeToPNG());
        return path;
    }

    /// <summary>
    /// The reply begins with the count, as in "5 marker(s)", followed by space-separated entries
    /// that the reading test indexes.
    /// </summary>
    public static string Markers(App app) { return app.Do("marker"); }

    /// <summary>Taps the task's marker and waits for its page to show the text.</summary>
    public static void Open(App app, string taskId, string shows)
    {
        app.Do(MarkerOf(app, taskId));
        Assert.True(app.Shows(shows));
    }

    /// <summary>The marker of an up task on a fresh map: the map takes up to 10 up tasks, newest first.</summary>
    public static string MarkerOf(App app, string taskId)
    {
        // Example: up tasks 1, 3, 4 and 5 order as 5, 4, 3, 1, so task 4 is "marker 2". A task
        // that is not up or falls outside the ten gets IndexOf −1 and so "marker 0".
        var up = app.Server.Rows("temp_task").Where(r => (string)r["is_up"] == "Y").Select(r => int.Parse((string)r["id"]))
            .OrderByDescending(id => id).Take(10).ToList();
        return "marker " + (up.IndexOf(int.Parse(taskId)) + 1);
    }
}

public class TaskListBoxTests
{
    [Fact]
    public void MapPageShowsNoticeInviteAndCityAndLeadsToItsPages()
    {
        using (App app = new App())
        {
            Assert.True(app.Shows("公告:欢迎使用附近红包：发红包，抢红包，赚零花！"));
            Assert.True(app.Shows("每邀请一名好友进入平台，奖励1元"));
            Assert.True(app.Shows("未知城主"));
            GameObject popBar = GameObject.Find("Main Camera").GetComponent<MainInit>().m_popBar.target;
            // The pop bar must come up within 5, and only the first popup is on screen.
            Assert.True(Engine.RunUntil(() => popBar.activeSelf, 5));
            Assert.DoesNotContain("m_cargo2", app.Screen); // only the invite popup
            // The popup's submit opens the invite page and hides the pop bar.
            app.Do("tap m_cargo1.submit");
            Assert.NotNull(app.Page<Children>());
            Assert.False(popBar.activeSelf);

            app.Do("tap m_guideMenus[2].button");
            app.Page<TaskList>();
            app.Do("wait 1");
            Assert.False(popBar.activeSelf); // the invite popup is for the first visit only
            Assert.DoesNotContain("m_cargo", app.Screen);
            // The city button opens the VIP page. The sender and my-tasks buttons are then each
            // reached from a freshly loaded map or by backing out of the sender.
            app.Do("tap m_city.submit");
            Assert.NotNull(app.Page<Vip>());

            app.Do("tap m_guideMenus[2].button");
            app.Page<TaskList>();
            app.Do("wait 1");
            app.Do("tap m_sender");
            Assert.NotNull(app.Page<TaskSender>());
            Assert.True(app.Shows("m_title  text \"发红包\""));
            app.Do("wait 1");
            // m_back leaves the sender page, and the half second lets the map return before its
            // my-tasks button is tapped.
            app.Do("tap m_back");
            app.Do("wait 0.5");
            app.Do("tap m_myTask");
            Assert.NotNull(app.Page<TaskManage>());
            Assert.True(app.Shows("m_title  text \"我的发布\""));
        }
    }

    [Fact]
    public void OnAndroidTheMapGetsAMarkerPerTaskTheCityAndAnUpdateAsk()
    {
        // App is built outside a using so the finally can restore Console.Error before disposing
        // it.
        App app = new App(android: true, savedGuid: App.User2);
        TextWriter err = Console.Error;
        StringWriter log = new StringWriter();
        try
        {
            // The version file is written into the server's web root before the map shows, and its
            // 1.0.4 is the version the update message names.
            File.WriteAllText(Path.Combine(app.Server.WwwRoot, "temp/000009/version_android_value.chao"), "1.0.4");
            Assert.True(app.Shows("杭州市城主"));
            app.Do("wait 1");
            Assert.DoesNotContain("Loading/", app.Screen); // a saved login: no login panel
            int up = app.Server.Rows("temp_task").Count(r => (string)r["is_up"] == "Y");
            // The marker count is min(up, 10), so 12 up tasks would still give 10 markers.
            Assert.StartsWith(Math.Min(up, 10) + " marker(s)", TaskListTestKit.Markers(app));
            Assert.True(app.Shows("检测到新版本V1.0.4，请尽快更新体验。"));
            // Error output is redirected to a string writer just before OK, so the download jump
            // that follows can be searched in the log.
            Console.SetError(log);
            app.Do("tap m_message.ok");
            app.Do("wait 0.2");
            Assert.Contains("autoPageInJump=download", log.ToString());
        }
        finally { Console.SetError(err); app.Dispose(); }
    }

    [Fact]
    public void ReadingTaskCountsDownThenPaysAndItsMarkerMakesRoom()
    {
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            TaskListTestKit.OnMap(app);
            // MarkerOf returns "marker N", Substring(7) takes N, and 4 + N indexes the space-split
            // marker reply to pick task 5's entry for the later check that it is gone.
            string first = TaskListTestKit.Markers(app).Split(' ')[4 + int.Parse(TaskListTestKit.MarkerOf(app, "5").Substring(7))];
            TaskListTestKit.Open(app, "5", "普通浏览红包"); // a reading task of 10 s and 0.3
            Assert.True(app.Shows("代发的普通红包"));
            app.Has("m_title  text \"红包详情\"", "m_name  text \"红包达人\"", "0%</color> 已领取");
            // Opening before the countdown ends is refused and writes no note for task 5.
            app.Alerts("阅读时间未到，请稍后再试", "tap m_open");
            Assert.Empty(app.Server.Notes("temp_task").Where(n => (string)n["temp_task_id"] == "5"));
            // Waits up to 15 for the countdown to show 1, then 1.1 more so it has run out before
            // the tap.
            Assert.True(app.Shows("m_forceTime.text  text \"1\"", 15));
            app.Do("wait 1.1");
            app.Do("tap m_open");
            Assert.True(app.Shows("领取成功，获得0.30金币"));
            // Exactly one note for task 5 by user 2, in state D, records the paid take.
            var note = app.Server.Notes("temp_task").Single(n => (string)n["temp_task_id"] == "5");
            Assert.Equal("2", note["guid_id"]);
            Assert.Equal("D", note["o_state"]);
            app.Do("tap m_alert.submit");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null, 5));
            app.Do("wait 0.5");
            string markers = TaskListTestKit.Markers(app);
            // A trailing space on both strings makes the check match a whole entry, so an entry
            // that merely starts with the old one does not count.
            Assert.DoesNotContain(first + " ", markers + " ");
            Assert.StartsWith("5 marker(s)", markers); // one more was loaded in its place
        }
    }

    [Fact]
    public void LinkTaskNeedsEveryPictureThenSendsThemForReviewAndTakenOnesShowLook()
    {
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            TaskListTestKit.OnMap(app);
            TaskListTestKit.Open(app, "3", "分享海报红包"); // a poster task user 2 already took (note F)
            // The poster component sits on the third child of the box's target. For a task already
            // taken, its look button shows and the open button stays hidden.
            TaskHonbaoHB poster = app.Page<TaskBox>().m_box.target[2].GetComponent<TaskHonbaoHB>();
            Assert.True(Engine.RunUntil(() => poster.m_submit.look.activeSelf, 5));
            Assert.False(poster.m_submit.open.gameObject.activeSelf);
            app.Do("tap m_back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null, 5));
            app.Do("wait 0.2");

            TaskListTestKit.Open(app, "4", "分享链接红包"); // a link task of 0.4 with 1 sold and 2 awaiting review of 300
            Assert.True(app.Shows("第一步：长按复制链接"));
            app.Has("1%</color> 已领取", "我的链接红包", "<size=65>0.40</size>");
            app.Do("wait 0.5");
            // Sharing succeeds on its own, but open is refused until every required picture slot
            // is filled.
            app.Alerts("分享完成", "tap m_public.share");
            app.Alerts("请上传所有待审核图片", "tap m_submit.open");
            string png = TaskListTestKit.Picture();
            // Each slot is filled by tapping its add button and picking the same PNG.
            for (int i = 0; i < 2; i++) { app.Do("tap m_verify.pics[" + i + "].addImage"); app.Do("pick " + png); }
            app.Alerts("请上传所有待审核图片", "tap m_submit.open"); // the third is still missing
            app.Do("tap m_verify.pics[2].addImage");
            app.Do("pick " + png);
            app.Do("tap m_submit.open");
            Assert.True(app.Shows("提交完成，请等待审核"));
            // The submission leaves one note for task 4 by user 2 in state C, and the server keeps
            // all three pictures under that note's submit folder.
            var note = app.Server.Notes("temp_task").Single(n => (string)n["temp_task_id"] == "4" && (string)n["guid_id"] == "2");
            Assert.Equal("C", note["o_state"]);
            string dir = Path.Combine(app.Server.WwwRoot, "other/000009/temp_task_dat/4/" + note["id"] + "/submit/c");
            Assert.Equal(3, Directory.GetFiles(dir).Length);
            Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null, 5));
        }
    }

    [Fact]
    public void PosterTaskSavesAndSharesItsPictureAndSubmits()
    {
        using (App app = new App(android: true, savedGuid: TaskListTestKit.Guid3))
        {
            TaskListTestKit.OnMap(app);
            // A sample file is removed from the server's web root before the task opens. The page
            // still opens and offers two submit slots, as checked below.
            File.Delete(Path.Combine(app.Server.WwwRoot, "other/000009/temp_task/3/verify/c/03.jpg"));
            TaskListTestKit.Open(app, "3", "分享海报红包"); // a poster task, not taken by user 3, with two samples
            Assert.True(app.Shows("保存海报分享到朋友圈，截图提交审核"));
            app.Do("wait 0.5");
            Assert.DoesNotContain("m_shown", app.Screen);
            // The public submit shows the picture viewer on the pop bar, and close removes it from
            // the screen.
            app.Do("tap m_public.submit");
            Assert.True(app.Shows("m_popBar.target/m_shown.canvas/m_shown.close"));
            app.Do("tap m_shown.close");
            Assert.DoesNotContain("m_shown", app.Screen);
            app.Do("tap m_public.save");
            Assert.True(app.Shows("图片已保存至/sdcard/DCIM/Camera/IMG_FJHB_"));
            // The saved path is the text after the saved message up to the next quote.
            string saved = app.Screen.Split("图片已保存至")[1].Split('"')[0];
            Assert.True(File.Exists(saved));
            app.Do("tap m_alert.submit");
            app.Do("tap m_public.share");
            Assert.True(app.Shows("分享完成", 5));
            app.Do("tap m_alert.submit");
            string png = TaskListTestKit.Picture();
            // A submit slot a sample.
            Assert.Contains("m_verify.pics[1].transform/m_verify.pics[1].addImage", app.Screen);
            Assert.DoesNotContain("m_verify.pics[2]", app.Screen);
            for (int i = 0; i < 2; i++) { app.Do("tap m_verify.pics[" + i + "].addImage"); app.Do("pick " + png); }
            app.Do("tap m_submit.open");
            Assert.True(app.Shows("提交完成，请等待审核"));
            // User 3's note for task 3 is in state C after both slots are submitted.
            Assert.Equal("C", app.Server.Notes("temp_task").Single(n => (string)n["temp_task_id"] == "3" && (string)n["guid_id"] == "3")["o_state"]);
        }
    }

    [Theory]
    [InlineData("menuVip")]
    [InlineData("menuShare")]
    public void UserOutOfTodaysTakesGetsThePopupToShareOrBecomeVip(string menu)
    {
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            TaskListTestKit.OnMap(app);
            // Each take waits out its countdown and closes the task page. Afterwards user 2's
            // done_task_count reads 0.
            foreach (string id in new[] { "1", "5" }) // the day's 2 takes (seed.json daily_takes), two reading tasks
            {
                app.Do(TaskListTestKit.MarkerOf(app, id)); // a taken task's marker comes back last
                Assert.True(app.Shows("m_forceTime.text  text \"1\"", 15));
                app.Alerts("领取成功", "wait 1.1", "tap m_open");
                Assert.True(Engine.RunUntil(() => GameObject.Find("TaskBox") == null, 5));
                app.Do("wait 0.5");
            }
            Assert.Equal("0", VipChildrenMailTests.User(app, "2")["done_task_count"]);

            app.Do("marker 1"); // task 4, now first
            Assert.True(app.Shows("分享链接红包"));
            Assert.DoesNotContain("m_addFake", app.Screen);
            app.Do("wait 0.5");
            // Open on the link task now shows the VIP-or-share popup instead of taking it. Either
            // choice opens its page and no note is written for task 4.
            app.Do("tap m_submit.open");
            Assert.True(app.Shows("m_addFake.canvas/m_addFake.menuVip"));
            app.Do("tap m_addFake." + menu);
            if (menu == "menuVip") { Assert.NotNull(app.Page<Vip>()); } else { Assert.NotNull(app.Page<Children>()); }
            Assert.DoesNotContain(app.Server.Notes("temp_task"), n => (string)n["temp_task_id"] == "4" && (string)n["guid_id"] == "2");
        }
    }
}
