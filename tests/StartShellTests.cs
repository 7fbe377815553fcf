/*
 * Checks start-up and the shell around the pages through the same App driver. It covers the
 * desktop start that logs straight in, and the Android start with its delayed login panel and a
 * WeChat login driven by the WECHAT_LOGIN environment variable. It also covers tab switching, the
 * back key and the loading lock. Scene finds the MainInit on the camera, and the tests assert on
 * its navigation bars, canvases, alert, message and toast objects as well as on screen text and
 * Engine.time. The login tests set the variable before tapping submit, and the failure test
 * switches it between its two attempts.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The start (desktop and Android), the WeChat login, the navigation shell and the pages that only
// size themselves, driven as the Player joins them.
public class StartShellTests
{
    private static MainInit Scene() { return GameObject.Find("Main Camera").GetComponent<MainInit>(); }

    /// <summary>The scene once the map page is there.</summary>
    private static MainInit OnMap(App app)
    {
        // Only the wait matters: the page returned by Page is discarded and the scene is looked up
        // afresh.
        app.Page<TaskList>(5);
        return Scene();
    }

    [Fact]
    public void DesktopStartLogsInAsUser2AndOpensTheMapTabAfterHalfASecond()
    {
        using (App app = new App())
        {
            MainInit main = Scene();
            Assert.NotNull(app.Page<TaskList>(5));
            // Engine.time of at least 0.5 shows that the map tab did not open before the
            // half-second delay.
            Assert.True(Engine.time >= 0.5f);
            Assert.Equal("2", MainInit.GetMyGuidID());
            Assert.True(main.m_bottomNavigation.m_target.activeSelf);
            Assert.Equal("GuideHouse/3On", main.m_bottomNavigation.m_guideMenus[2].image.texture.name);
            Assert.True(app.Shows("公告:欢迎使用附近红包", 5));
        }
    }

    [Fact]
    public void AndroidStartShowsTheLoginPanelAfterASecond()
    {
        using (App app = new App(android: true))
        {
            MainInit main = Scene();
            Assert.NotNull(app.Page<Loading>(5));
            // t0 is taken once the loading page exists. The submit button must be absent now and
            // present later, with at least one second of engine time in between.
            float t0 = Engine.time;
            Assert.DoesNotContain("m_submit", app.Screen);
            Assert.True(app.Shows("Loading/m_target/m_submit  [button]", 5));
            Assert.True(Engine.time - t0 >= 1f);
            Assert.Equal("https://www.appserver.example/FJHB.php?autoPage=index&parentId=0", MainInit.GetShareUrl());
            Assert.False(main.m_bottomNavigation.m_target.activeSelf);

            // The policy note opens over the login panel and sets the top bar's title. The 0.3
            // waits give it time to open and close, after which both bars are hidden again as they
            // were for the login panel.
            app.Do("tap m_note");
            Assert.NotNull(app.Page<Note>(2));
            Assert.Equal("隐私政策与服务协议", main.m_topNavigation.m_title.text);
            app.Do("wait 0.3");
            app.Do("back");
            app.Do("wait 0.3");
            Assert.Null(GameObject.Find("Note"));
            Assert.False(main.m_topNavigation.m_target.activeSelf);
            Assert.False(main.m_bottomNavigation.m_target.activeSelf);
        }
    }

    [Fact]
    public void WechatLoginMakesTheUserSavesItsGuidAndOpensTheMap()
    {
        using (App app = new App(android: true))
        {
            // The variable is set before the login button appears, so the later submit tap already
            // sees it.
            Environment.SetEnvironmentVariable("WECHAT_LOGIN", "code42");
            Assert.True(app.Shows("Loading/m_target/m_submit", 5));
            app.Do("tap m_submit");
            Assert.NotNull(app.Page<TaskList>(10));
            // The saved login is caret-separated. Its first field equals the current guid id and
            // its third is the code prefixed with UN_, so code42 becomes UN_code42.
            string[] guid = File.ReadAllText(App.SavedLogin).Split('^');
            Assert.Equal("UN_code42", guid[2]);
            Assert.Equal(guid[0], MainInit.GetMyGuidID());
            Assert.True(Scene().m_bottomNavigation.m_target.activeSelf);
        }
    }

    [Fact]
    public void WechatLoginFailsOrTimesOutAndAsksAgainAndCancelQuits()
    {
        using (App app = new App(android: true))
        {
            Assert.True(app.Shows("Loading/m_target/m_submit", 5));
            // FAIL brings a failure alert within 3. After it is dismissed and 2 more pass, no
            // alert remains and no map page was made.
            Environment.SetEnvironmentVariable("WECHAT_LOGIN", "FAIL");
            app.Do("tap m_submit");
            Assert.True(app.Shows("登入失败", 3));
            app.Do("tap m_alert.submit");
            app.Do("wait 2");
            Assert.DoesNotContain("m_alert.message", app.Screen);
            Assert.Null(GameObject.Find("TaskList"));

            // No code within five polls: the alert, and WeChat is asked again.
            Environment.SetEnvironmentVariable("WECHAT_LOGIN", "Wait");
            app.Do("tap m_submit");
            // The timeout alert must not show within the first 5 but must show within the next 2,
            // which brackets when the polling gives up.
            Assert.False(app.Shows("登入超时，请重新再试", 5));
            Assert.True(app.Shows("登入超时，请重新再试", 2));
            app.Do("tap m_alert.submit");
            // Cancel on the login panel requests the quit.
            app.Do("tap m_cancle");
            Assert.True(Engine.QuitRequested);
        }
    }

    [Fact]
    public void TabsLoadOnePageAndTurnTheirIconsOnAndOff()
    {
        using (App app = new App())
        {
            // The map object is kept so its destruction can be checked: a destroyed Unity object
            // compares as false, which Assert.False(map) relies on.
            GameObject map = app.Page<TaskList>(5).gameObject;
            MainInit main = Scene();
            BottomNavigation.GuideMenuStr[] tabs = main.m_bottomNavigation.m_guideMenus;
            app.Do("tap m_guideMenus[4].button");
            Assert.NotNull(app.Page<Mine>(2));
            app.Do("wait 0.5");
            Assert.False(map);
            // After a tab switch exactly one page stays on the main canvas and the before-canvas
            // is empty.
            Assert.Equal(1, main.m_canvas.childCount);
            Assert.Equal(0, main.m_beforeCanvas.childCount);
            // Icons switch by texture name, On or Off plus the tab number. An inactive icon turns
            // grey at 0.5, while the active one takes the main colour.
            Assert.Equal("GuideHouse/3Off", tabs[2].image.texture.name);
            Assert.Equal("GuideHouse/5On", tabs[4].image.texture.name);
            Assert.Equal(MainInit.GetMainColor(), tabs[4].value.color);

            app.Do("tap m_guideMenus[0].button");
            GameObject list = app.Page<ServerList>(2).gameObject;
            Assert.Equal("GuideHouse/5Off", tabs[4].image.texture.name);
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), tabs[4].image.color);
            Assert.Equal(MainInit.GetMainColor(), tabs[0].image.color);
            // Tapping the already active tab again keeps the same list object alive, and the
            // canvas still holds one page.
            app.Do("tap m_guideMenus[0].button");
            app.Do("wait 0.5");
            Assert.True(list);
            Assert.Equal(1, main.m_canvas.childCount);
        }
    }

    [Fact]
    public void EscapeGoesBackUnlessLockedAndTwiceOnTheRootQuits()
    {
        using (App app = new App())
        {
            MainInit main = OnMap(app);
            app.Do("tap m_guideMenus[4].button");
            app.Page<Mine>(2);
            app.Do("wait 0.3");
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading(), 5));
            app.Do("tap m_note");
            Assert.NotNull(app.Page<Note>(2));
            Assert.False(main.m_bottomNavigation.m_target.activeSelf);
            app.Do("wait 0.3");

            // With loading locked, back does nothing and both pages stay. Once unlocked but with
            // an alert open, back is ignored again until the alert's submit runs its callback and
            // hides the alert.
            MainInit.LockLoading();
            app.Do("back");
            Assert.Equal(2, main.m_canvas.childCount);
            MainInit.UnlockLoading();
            bool alerted = false;
            MainInit.Alert("提示", () => alerted = true);
            app.Do("back");
            Assert.Equal(2, main.m_canvas.childCount);
            app.Do("tap m_alert.submit");
            Assert.True(alerted);
            Assert.False(main.m_alert.target.activeSelf);

            // Back from the note returns to Mine, leaving one page, the bottom bar shown and the
            // top bar hidden.
            app.Do("back");
            app.Do("wait 0.1");
            Assert.Equal(1, main.m_canvas.childCount);
            Assert.True(main.m_bottomNavigation.m_target.activeSelf);
            Assert.False(main.m_topNavigation.m_target.activeSelf);

            // On the root page the first back only shows a toast. After 1.2 the toast is gone and
            // the next back does not quit, so the quit needs the back that follows within the
            // window.
            app.Do("back");
            Assert.Contains("再按1次退出", app.Screen);
            app.Do("wait 1.2");
            Assert.False(main.m_toastBar.target.activeSelf);
            app.Do("back");
            Assert.False(Engine.QuitRequested);
            app.Do("back");
            Assert.True(Engine.QuitRequested);
        }
    }

    [Fact]
    public void TapsWaitForTheLoadingLockAndTheMessageAsks()
    {
        using (App app = new App())
        {
            MainInit main = OnMap(app);
            app.Do("tap m_guideMenus[3].button");
            Assert.True(app.Shows("99个任务币开通城主", 5));
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading(), 5));

            // A tap under the loading lock is dropped, so no message opens. Once unlocked, the
            // same tap asks for confirmation and cancel closes it.
            MainInit.LockLoading();
            app.Do("tap m_submit.submit");
            app.Do("wait 0.1");
            Assert.False(main.m_message.target.activeSelf);
            MainInit.UnlockLoading();
            app.Do("tap m_submit.submit");
            Assert.True(app.Shows("是否确定开通该等级的城主？", 1));
            app.Do("tap m_message.cancle");
            Assert.False(main.m_message.target.activeSelf);

            app.Do("tap m_guideMenus[4].button");
            app.Page<Mine>(2);
            app.Do("wait 0.3");
            // Exit asks first, and OK requests the quit.
            app.Do("tap m_exit");
            Assert.True(app.Shows("是否确定退出该账号和应用程序？", 1));
            app.Do("tap m_message.ok");
            Assert.True(Engine.QuitRequested);
        }
    }
}
