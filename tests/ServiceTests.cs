/*
 * Drives the running app through the services tab from start to end. Each test opens its own App,
 * reaches the list through the map's first bottom tab, then taps, types and picks files by name.
 * It checks both the rendered screen text and the server's stored notes, rows and files. Tap waits
 * briefly before every tap and requires the tap command to answer with an empty string, so a tap
 * aimed at a control that is not there fails the test at that step. The tests share no state, and
 * each disposes its App.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>Issue 9, jobs 1–3: the services tab (ServerList), a service's page (ServerBox), publishing one (ServerSender).</summary>
public class ServiceTests
{
    /// <summary>Taps once the page has run its Start (a few frames after it shows).</summary>
    internal static void Tap(App app, string name)
    {
        app.Do("wait 0.1");
        // An empty reply is the only accepted result, so any message coming back from the tap
        // command fails the test here.
        Assert.Equal("", app.Do("tap " + name));
    }

    private static void OpenServices(App app)
    {
        // OnMap closes the first-visit popup before the bottom tab is tapped, and seeing a seeded
        // service title proves that the list has loaded its items, not just the tab.
        TaskListTestKit.OnMap(app);
        Tap(app, "m_guideMenus[0].button");
        Assert.True(app.Shows("家电维修"));
    }

    [Fact]
    public void ServerList_ListsFiltersAndOpensServerBoxWithPictures()
    {
        using (App app = new App())
        {
            OpenServices(app);
            // Waiting for an item's image grid makes sure pictures are attached before the order
            // checks below read the screen.
            Assert.True(app.Shows("ServerItem/m_images.grid/"));
            string s = app.Screen;
            // Top one first, then newest; each with its poster's name, time and view count.
            Assert.True(s.IndexOf("搬家服务") < s.IndexOf("我的服务") && s.IndexOf("我的服务") < s.IndexOf("家电维修"));
            app.Has("text \"小明\"", "2020-03-01 08:00:00", "5000+");

            ServerList list = app.Page<ServerList>();
            // The first tap on the second filter narrows the list and paints its background with
            // the main colour. The second tap clears both the filter and the colour, and the full
            // list comes back.
            Tap(app, "m_submits[1].enter");
            Assert.True(Engine.RunUntil(() => { string t = app.Screen; return t.Contains("搬家服务") && !t.Contains("家电维修"); }));
            Assert.Equal(MainInit.GetMainColor(1f), list.m_submits[1].bg.color);
            Tap(app, "m_submits[1].enter");
            Assert.True(app.Shows("家电维修"));
            Assert.NotEqual(MainInit.GetMainColor(1f), list.m_submits[1].bg.color);

            Tap(app, "ServerItem/m_button"); // the newest item made: 家电维修 by 平台客服
            Assert.True(app.Shows("发布人:平台客服"));
            ServerBox box = app.Page<ServerBox>();
            app.Has("上门维修空调、冰箱、洗衣机", "服务详情");
            Assert.False(box.m_shown.canvas.gameObject.activeSelf);
            // The picture viewer starts inactive. Tapping the nav bar's child moves its canvas
            // under the pop bar and shows it. Closing puts the canvas back under the page's own
            // transform and hides it again, which the Same check on the parent proves.
            Tap(app, "m_navBar.transform/New Game Object");
            Assert.True(Engine.RunUntil(() => box.m_shown.canvas.gameObject.activeInHierarchy));
            Assert.Equal("m_popBar.target", box.m_shown.canvas.parent.name);
            Tap(app, "m_shown.close");
            Assert.Same(box.transform, box.m_shown.canvas.parent);
            Assert.False(box.m_shown.canvas.gameObject.activeSelf);
            app.Do("back");
            // Back destroys the page, so polling until Find returns null confirms that the back
            // press reached it.
            Assert.True(Engine.RunUntil(() => GameObject.Find("ServerBox") == null));
        }
    }

    [Fact]
    public void ServerSender_ChecksThenPublishesTopServiceWithPicture()
    {
        using (App app = new App())
        {
            OpenServices(app);
            Tap(app, "ServerList/m_sender");
            // The base price is 10 coins and the top option adds 20, giving 30. A second tap
            // removes it, so the toggle is checked both ways.
            Assert.True(app.Shows("共计:10.00个任务币"));
            Assert.Contains("我要发布置顶服务，额外支付20个任务币", app.Screen);
            Tap(app, "m_topSel.button");
            Assert.True(app.Shows("共计:30.00个任务币"));
            Tap(app, "m_topSel.button");
            Assert.True(app.Shows("共计:10.00个任务币"));

            // The empty-title check fires first and the empty-content check fires only once a
            // title is typed. Alerts takes the expected message, then the steps that should raise
            // it.
            app.Alerts("服务标题不能为空", "wait 0.1", "tap m_submit");
            app.Do("type m_title 开锁服务");
            app.Alerts("服务内容不能为空", "wait 0.1", "tap m_submit");

            string png = Path.GetTempFileName();
            File.WriteAllBytes(png, new Texture2D(8, 6).EncodeToPNG());
            try
            {
                // Two picks of the same temp PNG make two image items. The Split count is items
                // plus one, so 3 means two pictures. RunUntil stays inside the try so the file
                // still exists until both pictures show.
                for (int i = 0; i < 2; i++)
                {
                    Tap(app, "m_upload.add");
                    app.Do("pick " + png);
                }
                Assert.True(Engine.RunUntil(() => app.Screen.Split("ImageUploadItem/m_image").Length == 3));
            }
            finally { File.Delete(png); }
            // Deleting asks first. After OK only one item is left, which is why the server later
            // holds a single file.
            Tap(app, "ImageUploadItem/m_cha");
            Assert.True(app.Shows("是否确定删除该图片？"));
            Tap(app, "m_message.ok");
            Assert.True(Engine.RunUntil(() => app.Screen.Split("ImageUploadItem/m_image").Length == 2));

            // Top is turned back on so the charge is 30. Submitting without agreeing to the rules
            // is refused before any confirm appears.
            Tap(app, "m_topSel.button");
            app.Alerts("请阅读并同意发布规则", "wait 0.1", "tap m_submit");
            Tap(app, "m_agreeSel.look");
            Assert.True(app.Shows("发布规则"));
            app.Do("back");
            Assert.True(app.Shows("服务发布"));
            Tap(app, "m_agreeSel.button");
            Tap(app, "m_submit");
            Assert.True(app.Shows("是否确定发布服务信息？"));
            Tap(app, "m_message.ok");
            Assert.True(app.Shows("服务发布成功，等待审核"));
            Assert.True(Engine.RunUntil(() => GameObject.Find("ServerSender") == null));

            // Single requires exactly one cashier note. The balance check is 500 − 30 = 470.
            var note = app.Server.Notes("temp_cashier").Single();
            Assert.Equal("2", note["temp_cashier_id"]);
            Assert.Equal("开锁服务", note["title"]);
            Assert.Equal("A", note["paytype"]);
            Assert.Equal("470", VipChildrenMailTests.User(app, "2")["money_task"]); // the top service's 30
            // The kept picture is stored under the cashier note's own id in the server's web root.
            string dir = Path.Combine(app.Server.WwwRoot, "other/000009/temp_cashier_dat/2", note["id"].ToString(), "detail/c");
            Assert.Single(Directory.GetFiles(dir)); // the kept picture only, not the add button
        }
    }

    [Fact]
    public void ServerSender_TooFewCoinsForTopGoesToChongzhi()
    {
        using (App app = new App())
        {
            OpenServices(app);
            // The balance is set to 20 before the sender opens. 10 alone would fit, but with top
            // the total of 30 exceeds it, so submit leads to the recharge page and no cashier note
            // is written.
            app.EditUser2("{\"money_task\":\"20\"}");
            Tap(app, "ServerList/m_sender");
            Assert.True(app.Shows("共计:10.00个任务币"));
            Tap(app, "m_topSel.button");
            app.Alerts("您当前的任务币不足", "wait 0.1", "tap m_submit");
            Assert.True(app.Shows("任务币充值"));
            Assert.Empty(app.Server.Notes("temp_cashier"));
        }
    }

    [Fact]
    public void ServerBox_AndroidSavesAndSharesThePicture()
    {
        // Runs as Android with user 2's login already saved, so the map opens without the login
        // panel.
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            OpenServices(app);
            Tap(app, "ServerItem/m_button");
            Assert.True(app.Shows("发布人:平台客服"));
            Tap(app, "m_navBar.transform/New Game Object");
            // Save is tapped only after the loading state has cleared.
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading()));
            Tap(app, "m_shown.save");
            Assert.True(app.Shows("图片已保存至/sdcard/DCIM/Camera/IMG_FJHB_"));
            string screen = app.Screen;
            // The saved path is cut from the screen text, from the camera folder prefix up to the
            // next quote, and that file must exist on disk.
            Assert.True(File.Exists(screen.Substring(screen.IndexOf("/sdcard/DCIM/Camera/")).Split('"')[0]));
            Tap(app, "m_alert.submit");
            Tap(app, "m_shown.share");
            Assert.True(app.Shows("分享完成"));
        }
    }
}
