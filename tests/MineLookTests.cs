/*
 * Opens the Mine tab through the bottom bar and works it by tapping named objects through the
 * console and reading its screen dump. The tests check the profile figures and the pages behind
 * each button, that a changed Mail reloads Mine, that Android exit empties the saved login, and
 * that the ledger lists and pages its rows. Each test starts a fresh App, so the expected texts
 * and counts come from user 2's starting data on the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Issue 8, jobs 1-2: the Mine tab and the ledger (Look), through the app's own buttons.</summary>
public class MineLookTests
{
    /// <summary>Closes the start page's first-in invite box, then taps the bottom bar's tab 4.</summary>
    internal static Mine OpenMine(App app)
    {
        TaskListTestKit.OnMap(app);
        app.Do("tap m_guideMenus[4].button");
        // Found right after the tap without waiting, so the tab must create Mine within that call;
        // its data arrives later, which Loaded waits for.
        Mine mine = GameObject.Find("Mine").GetComponent<Mine>();
        return mine;
    }

    /// <summary>
    /// Waits up to 30 s for the money field's line in the dump, which these tests take as the
    /// profile having loaded.
    /// </summary>
    internal static bool Loaded(App app) { return app.Shows("Mine/m_infor.money  text"); }

    /// <summary>
    /// Takes the first line of the top bar's title, so the page check reads only the title and not
    /// other texts on screen.
    /// </summary>
    private static string Top(App app) { return app.Screen.Split('\n').First(l => l.Contains("m_topNavigation/m_target/m_title")); }

    [Fact]
    public void MineShowsProfileAndItsButtonsOpenTheirPages()
    {
        using (App app = new App())
        {
            Mine mine = OpenMine(app);
            Assert.True(Loaded(app));
            app.Has("text \"红包达人<size=40>(000002)</size>\"",
                "text \"金币<color=#FF0000FF>12.8500</color>\"",
                "text \"任务币<color=#FF0000FF>500.0000</color>\"",
                "text \"邀请币<color=#FF0000FF>60.0500</color>\"",
                "Mine/m_infor.city  text \"未知城主\"",
                "Mine/m_mail.count  text \"3\"");
            Assert.True(mine.m_mail.countObj.activeSelf);
            Assert.NotNull(mine.m_infor.pic.texture);

            string[,] pages = { { "m_menus.look", "Look", "明细" }, { "m_menus.cash", "Cash", "金币提现" },
                { "m_menus.cashJoin", "CashJoin", "邀请币提现" }, { "m_menus.chongzhi", "Chongzhi", "任务币充值" },
                { "m_mail.submit", "Mail", "站内信" }, { "m_note", "Note", "隐私政策与服务协议" },
                { "m_items[2].submit", "TaskProxyManage", "代发管理" }, { "m_items[3].submit", "TaskProxySenderHelp", "代发说明" },
                { "m_items[4].submit", "Helper", "新手帮助" }, { "m_items[5].submit", "Business", "商务合作" } };
            for (int i = 0; i < pages.GetLength(0); i++)
            {
                // An empty reply means the console found and tapped the named button.
                Assert.Equal("", app.Do("tap Mine/" + pages[i, 0]));
                app.Do("wait 0.1");
                // Waits for the page object and for loading to end, so the title and the back
                // button are in place before they are read and tapped.
                Assert.True(Engine.RunUntil(() => GameObject.Find(pages[i, 1]) != null && !MainInit.IsLoading()), pages[i, 1]);
                Assert.Contains("\"" + pages[i, 2] + "\"", Top(app));
                app.Do("tap m_topNavigation/m_target/m_back");
                // Waiting for the page to go before the next tap keeps two pages from being open
                // at once.
                Assert.True(Engine.RunUntil(() => GameObject.Find(pages[i, 1]) == null));
            }

            // Each order button opens TaskOrder on the state it is named after: user 2 has one take in each but A.
            string[] states = { "A", "C", "D", "E", "F" }, labels = { "进行中", "审核中", "已通过", "未通过", "申诉中" };
            for (int i = 0; i < states.Length; i++)
            {
                Assert.Equal("", app.Do("tap Mine/" + states[i]));
                app.Do("wait 0.1");
                Assert.True(Engine.RunUntil(() => GameObject.Find("TaskOrder") != null && !MainInit.IsLoading()));
                // For A the list is empty, so no state label appears at all; each other state
                // shows exactly one row, labelled after that state.
                Assert.Equal(i == 0 ? 0 : 1, app.Screen.Split('\n').Count(l => l.Contains("TaskOrderItem/m_state  text \"" + labels[i] + "\"")));
                Assert.Equal(i == 0 ? 0 : 1, app.Screen.Split('\n').Count(l => l.Contains("TaskOrderItem/m_state")));
                app.Do("tap m_topNavigation/m_target/m_back");
                Assert.True(Engine.RunUntil(() => GameObject.Find("TaskOrder") == null));
            }

            app.Do("tap Mine/m_items[0].submit");
            Assert.True(app.Shows("m_canvas/Children/"));
            // Item 0 replaces the canvas with Children, destroying Mine, so the tab is tapped
            // again before item 1 can be reached.
            Assert.True(Engine.RunUntil(() => GameObject.Find("Mine") == null));
            app.Do("tap m_guideMenus[4].button");
            Assert.True(Loaded(app));
            app.Do("tap Mine/m_items[1].submit");
            Assert.True(app.Shows("m_canvas/Vip/"));

            // A device that writes a decimal comma reads the server's dot all the same, and every digit.
            app.EditUser2("{\"money\":\"1234567.8912\",\"money_join\":\"0.35\"}");
            app.Culture("de-DE");
            app.Do("tap m_guideMenus[4].button");
            Assert.True(app.Shows("金币<color=#FF0000FF>1.234.567,8912</color>"));
            app.Has("邀请币<color=#FF0000FF>0,3500</color>");
        }
    }

    [Fact]
    public void MineShowsVipBadgeAndReloadsWhenMailChanged()
    {
        using (App app = new App())
        {
            app.EditUser2("{\"is_vip\":\"Y\"}");
            Mine mine = OpenMine(app);
            // Hidden by hand before loading ends, so the next check passes only if the load itself
            // turns the badge on from is_vip "Y".
            mine.m_infor.vip.SetActive(false);
            Assert.True(Loaded(app));
            Assert.True(mine.m_infor.vip.activeSelf);

            // Back from Mail without a change keeps this Mine.
            app.Do("tap Mine/m_mail.submit");
            Assert.True(app.Shows("MailItem/"));
            app.Do("tap m_topNavigation/m_target/m_back");
            app.Do("wait 0.5");
            // The same component means back without a change rebuilt nothing.
            Assert.Same(mine, GameObject.Find("Mine").GetComponent<Mine>());

            // Reading a letter marks Mail changed: back reloads Mine with one unread fewer.
            app.Do("tap Mine/m_mail.submit");
            Assert.True(app.Shows("MailItem/m_buttons.read"));
            app.Do("tap MailItem/m_buttons.read");
            // Waits for Mail's flush mark, the flag that a read letter sets and that makes back
            // rebuild Mine.
            Assert.True(Engine.RunUntil(() => GameObject.Find("Mail") != null && GameObject.Find("Mail").GetComponent<Mail>().GetFlushMark()));
            app.Do("wait 0.5");
            app.Do("tap m_topNavigation/m_target/m_back");
            // mine == null uses Unity's destroyed-object equality, so it turns true once the old
            // Mine is destroyed, while a new Mine is found.
            Assert.True(Engine.RunUntil(() => mine == null && GameObject.Find("Mail") == null && GameObject.Find("Mine") != null));
            // The expected count comes from the server's letters, unread ones (o_state "A") for
            // user 2, so it follows whatever the read changed.
            int unread = app.Server.Notes("temp_letter").Count(n => (string)n["getter_guid_id"] == "2" && (string)n["o_state"] == "A");
            Assert.True(app.Shows("Mine/m_mail.count  text \"" + unread + "\""));
        }
    }

    [Fact]
    public void AndroidMineShowsTheMapCityAndExitClearsTheSavedGuid()
    {
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            TaskListTestKit.OnMap(app);
            app.Do("tap m_guideMenus[4].button");
            // On the Android start the city comes from the map, instead of the unknown-city text
            // the other start shows.
            Assert.True(app.Shows("Mine/m_infor.city  text \"杭州市城主\""));
            Assert.True(Loaded(app));
            app.Do("tap Mine/m_exit");
            Assert.True(app.Shows("是否确定退出该账号和应用程序？"));
            app.Do("tap m_message.ok");
            Assert.True(Engine.QuitRequested);
            // Exit asks the engine to quit and leaves the saved login file in place but empty.
            Assert.Equal("", File.ReadAllText(App.SavedLogin));
        }
    }

    [Fact]
    public void LookListsMyLedgerNewestFirstAndLoadsMoreWhenScrolledPastTheBottom()
    {
        using (App app = new App())
        {
            OpenMine(app);
            Assert.True(Loaded(app));
            app.Do("tap Mine/m_menus.look");
            Look look = app.Page<Look>();
            Assert.True(app.Shows("LookItem/m_title"));
            app.Do("wait 0.5");
            string[] rows = app.Screen.Split('\n').Where(l => l.Contains("LookItem/")).ToArray();
            // Each LookItem shows three lines (title, value, time), so 30 lines are the first 10
            // entries: rows[3n] is a title, rows[3n+1] a value, rows[3n+2] a time.
            Assert.Equal(30, rows.Length);
            // Newest first (the two letters the start collected, then note 13, 提现驳回[邀请币] 15), each with its title by kind, sign and time.
            Assert.EndsWith("m_title  text \"好友抢红包奖励[邀请币]\"", rows[0]);
            Assert.EndsWith("m_value  text \"+0.0500\"", rows[1]);
            Assert.EndsWith("m_title  text \"红包收入[金币]\"", rows[3]);
            Assert.EndsWith("m_value  text \"+0.3500\"", rows[4]);
            Assert.EndsWith("m_title  text \"提现驳回[邀请币]\"", rows[6]);
            Assert.EndsWith("m_value  text \"+15.0000\"", rows[7]);
            Assert.EndsWith("m_timer  text \"2020-03-01 21:00:00\"", rows[8]);
            // The recharge entry is older than the first ten, so it must not show until the next
            // page loads.
            Assert.DoesNotContain("充值[任务币]\"", string.Join("\n", rows));

            // Dragged past its bottom: the next page comes.
            app.Do("scroll Look/m_scrollRect");
            // childCount counts the rows under m_itemList, so 15 means the second page added five
            // to the first ten.
            Assert.True(Engine.RunUntil(() => look.m_itemList.transform.childCount == 15, 3));
            string all = app.Screen;
            Assert.Contains("m_title  text \"充值[任务币]\"", all);
            Assert.EndsWith("m_timer  text \"2020-03-01 09:00:00\"", all.Split('\n').Last(l => l.Contains("LookItem/")));
            // Dragged again once the page listens again (after 5 s): nothing more comes.
            app.Do("wait 5");
            app.Do("scroll Look/m_scrollRect");
            app.Do("wait 1");
            Assert.Equal(15, look.m_itemList.transform.childCount);
        }
    }
}
