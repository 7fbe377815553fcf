/*
 * Covers the withdrawal pages for gold and invite coins, their record lists, and the top-up page.
 * App taps through the Mine page and the fake server is checked for the notes each action leaves.
 * Open routes to Mine from wherever the previous step left the app, Submit taps an amount and
 * checks the alert, and CashAfter edits user 2 first. With those edits each withdrawal rule can be
 * reached in turn. Most tests end by counting the request table, so a rejected submit that still
 * stored a request fails.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Issue 8, jobs 3-5: gold and invite-coin withdrawals with their records, and the top-up.</summary>
public class WalletTests
{
    private static void Open(App app, string menu)
    {
        // From the Children or Vip page, the bottom tab returns to Mine. With no Mine page,
        // OpenMine is used. Otherwise the top back button returns from the current sub-page.
        if (GameObject.Find("Children") != null || GameObject.Find("Vip") != null) { app.Do("tap m_guideMenus[4].button"); app.Do("wait 0.5"); }
        else if (GameObject.Find("Mine") == null) { MineLookTests.OpenMine(app); }
        else { app.Do("tap m_topNavigation/m_target/m_back"); app.Do("wait 0.3"); }
        Assert.True(MineLookTests.Loaded(app));
        app.Do("tap Mine/m_menus." + menu);
        // The page object's name is the menu name with its first letter capitalised, so "cashJoin"
        // waits for "CashJoin".
        string page = char.ToUpper(menu[0]) + menu.Substring(1);
        Assert.True(Engine.RunUntil(() => GameObject.Find(page) != null), page);
    }

    private static void Submit(App app, int button, string alert)
    {
        app.Do("wait 0.1");
        // Taps made while the loading bar is up can miss their buttons, so submitting waits for it
        // to clear.
        Assert.True(Engine.RunUntil(() => !MainInit.IsLoading(), 5));
        // A negative button skips choosing an amount, which tests the no-amount check.
        if (button >= 0) { app.Do("tap m_navBar.buttons[" + button + "].target"); }
        app.Do("tap m_submit");
        // On failure, the assertion message lists every alert and message line on screen.
        Assert.True(app.Shows("m_alert.message  text \"" + alert + "\"", 3), alert + " | " + string.Join(" / ", app.Screen.Split('\n').Where(l => l.Contains("m_alert.message") || l.Contains("m_message"))));
        // Dismissing the alert leaves the next step free of it.
        app.Do("tap m_alert.submit");
    }

    /// <summary>Edits user 2 (unless dat is null), opens Cash again and submits amount N, which meets the alert.</summary>
    private static void CashAfter(App app, string dat, int button, string alert)
    {
        if (dat != null) { app.EditUser2(dat); }
        Open(app, "cash");
        Submit(app, button, alert);
    }

    private static int Count(App app, string table) { return app.Server.Notes(table).Count; }

    /// <summary>Chooses amount button N, submits and confirms; the request is then the newest note of the table.</summary>
    private static (string, string, string, string) Withdraw(App app, int button, string yuan, string table)
    {
        app.Do("tap m_navBar.buttons[" + button + "].target");
        app.Do("tap m_submit");
        Assert.True(app.Shows("是否确定提现" + yuan + "元？"));
        app.Alerts("m_alert.message  text \"提交完成，请等待审核\"", "tap m_message.ok");
        var note = app.Server.Notes(table).Last();
        // The request id column is named after the table plus "_id". The tuple holds that id, the
        // user, the cost and the state.
        return ((string)note[table + "_id"], (string)note["guid_id"], (string)note["cost"], (string)note["o_state"]);
    }

    [Fact]
    public void CashWithdrawsThirtyAndCashLookListsMyWithdrawals()
    {
        using (App app = new App())
        {
            // Gives 100 gold and makes user 2 a VIP with a past vip_date.
            app.EditUser2("{\"money\":\"100\",\"is_vip\":\"Y\",\"vip_date\":\"20200101\"}");
            Open(app, "cash");
            Assert.True(app.Shows("您的金币：<size=70><color=#FF0000FF>100.35</color></size>")); // and the letter the start collected
            // Button 1 is the 30 amount of set 3; A is the pending state.
            Assert.Equal(("3", "2", "30", "A"), Withdraw(app, 1, "30", "temp_cashset"));
            // The page came again with the 30 taken (a 提现[金币] row) and now counts the new request.
            Assert.True(app.Shows("您的金币：<size=70><color=#FF0000FF>70.35</color></size>"));
            // The deduction is logged as a ledger row of kind 8 costing 30.
            Assert.Contains(app.Server.Notes("temp_look"), n => (string)n["temp_look_id"] == "8" && (string)n["cost"] == "30");
            Submit(app, 1, "24小时内最多提现1次");
            // The seeded request plus the new one makes 2; the refused repeat added none.
            Assert.Equal(2, Count(app, "temp_cashset"));

            app.Do("tap Cash/m_look");
            Assert.True(app.Shows("CashLookItem/m_value  text \"30.00<size=40>[待放款]</size>\""));
            string[] rows = app.Screen.Split('\n').Where(l => l.Contains("CashLookItem/")).ToArray();
            // Each record gives a title line and a value line. The new pending request lists
            // before the older paid one.
            Assert.Equal(new[] { "提现", "30.00<size=40>[待放款]</size>", "提现(新人专享)", "0.30<size=40>[已放款]</size>" },
                rows.Select(r => r.Substring(r.IndexOf("text \"") + 6).TrimEnd('"')).ToArray());
        }
    }

    [Fact]
    public void CashChecksComeInTheCodesOrder()
    {
        using (App app = new App())
        {
            Open(app, "cash");
            Submit(app, -1, "请选择提现金额");
            // Button 1 needs more gold than the seeded balance.
            Submit(app, 1, "您的金币不足");
            // User 2 already took the newcomer's 0.3 (seed note of set 1).
            Submit(app, 0, "您已经参与过该新人单次福利了");
            // A login_date of today triggers the new-user wait even with 100 gold.
            CashAfter(app, "{\"money\":\"100\",\"login_date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\"}", 0, "新注册用户须隔天才能提现");
            // An older login passes that check, but button 1 needs VIP, and the alert leads to the
            // Vip page.
            CashAfter(app, "{\"login_date\":\"20200301\"}", 1, "城主专享提现需要开通城主");
            Assert.True(app.Shows("99个任务币开通城主"));
            // Becoming VIP today still refuses button 1, with a different alert.
            CashAfter(app, "{\"is_vip\":\"Y\",\"vip_date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\"}", 1, "平台正在调试金币提现接口，七个工作日后可恢复正常提现");
            // Button 2 requires at least five sub-lords.
            CashAfter(app, "{\"vip_date\":\"20200101\"}", 2, "城主代理专享提现需要至少5名下级城主");
            // After the limit file is rewritten, the same button 1 gives another alert and lands
            // on the Children page.
            File.WriteAllText(Path.Combine(app.Server.WwwRoot, "temp/000009/coin_max_value.chao"), "[\"1\",\"0\",\"5\"]");
            CashAfter(app, null, 1, "请增加下级城主继续提现");
            Assert.True(app.Shows("m_canvas/Children/"));
            File.WriteAllText(Path.Combine(app.Server.WwwRoot, "temp/000009/coin_max_value.chao"), "[\"1\",\"3\",\"5\"]");
            // account: true edits the account record; a phone-type account is refused.
            app.EditUser2("{\"type\":\"phone\"}", account: true);
            CashAfter(app, null, 1, "使用非微信账户无法提现");
            // Only the seeded request remains; every check above blocked storing.
            Assert.Equal(1, Count(app, "temp_cashset"));
        }
    }

    [Fact]
    public void CashJoinWithdrawsInviteCoinsWithItsChecksAndListsThem()
    {
        using (App app = new App())
        {
            Open(app, "cashJoin");
            Assert.True(app.Shows("您的邀请币：<size=70><color=#FF0000FF>60.05</color></size>")); // and the letter the start collected
            Submit(app, -1, "请选择提现金额");
            // 20 invite coins is not enough for button 1.
            app.EditUser2("{\"money_join\":\"20\"}");
            Open(app, "cashJoin");
            Submit(app, 1, "您的邀请币不足");
            app.EditUser2("{\"type\":\"phone\"}", account: true);
            Open(app, "cashJoin");
            Submit(app, 0, "使用非微信账户无法提现");
            app.EditUser2("{\"type\":\"weixin\"}", account: true);
            Open(app, "cashJoin");
            app.Do("wait 0.1");
            Assert.True(Engine.RunUntil(() => !MainInit.IsLoading(), 5));
            // Button 0 withdraws 15 as request 1 in the pending state; 20 - 15 leaves 5.00.
            Assert.Equal(("1", "2", "15", "A"), Withdraw(app, 0, "15", "temp_cashjoin"));
            Assert.True(app.Shows("您的邀请币：<size=70><color=#FF0000FF>5.00</color></size>"));
            // A second withdrawal inside 48 hours is refused.
            Submit(app, 0, "48小时内最多提现1次");

            app.Do("tap CashJoin/m_look");
            Assert.True(app.Shows("CashLookItem/m_value  text \"15.00<size=40>[待放款]</size>\""));
            // The list shows the new pending 15 alongside an earlier paid 15.
            app.Has("CashLookItem/m_value  text \"15.00<size=40>[已放款]</size>\"", "CashLookItem/m_title  text \"提现\"");

            Assert.Equal(2, Count(app, "temp_cashjoin"));
        }
    }

    [Fact]
    public void ChongzhiOrdersAListedOrTypedAmountThatStaysUnpaid()
    {
        using (App app = new App())
        {
            MineLookTests.OpenMine(app);
            Assert.True(MineLookTests.Loaded(app));
            app.Do("tap Mine/m_menus.chongzhi");
            Chongzhi page = app.Page<Chongzhi>();
            Assert.True(app.Shows("ChongzhiItem/m_title  text \"100元\""));
            Assert.Equal(new[] { "10元", "30元", "50元", "100元" },
                Enumerable.Range(0, page.m_itemList.transform.childCount).Select(i => page.m_itemList.transform.GetChild(i).GetComponent<ChongzhiItem>().m_title.text).ToArray());

            // The confirm box stays hidden until an amount is picked.
            Assert.False(page.m_box.target.activeSelf);
            app.Do("tap ChongzhiItem/m_button");
            Assert.True(page.m_box.target.activeSelf);
            app.Do("tap m_box.no");
            Assert.False(page.m_box.target.activeSelf);
            // Do returns a message instead of tapping when the target is inactive, so a hidden yes
            // button cannot place an order.
            Assert.Equal("no active button m_box.yes", app.Do("tap m_box.yes"));
            app.Do("wait 0.2");
            Assert.Equal(0, Count(app, "temp_chongzhi"));

            // The first row, 10元.
            app.Do("tap ChongzhiItem/m_button 1");
            app.Do("tap m_box.yes");
            Assert.False(page.m_box.target.activeSelf);
            Assert.True(Engine.RunUntil(() => Count(app, "temp_chongzhi") == 1 && !MainInit.IsLoading(), 5));
            app.Do("wait 0.2");
            var order = app.Server.Notes("temp_chongzhi")[0];
            // A preset amount orders item 3 at cost 10; state A means it stays unpaid, and no
            // alert appears.
            Assert.Equal(("3", "10", "A"), ((string)order["temp_chongzhi_id"], (string)order["cost"], (string)order["o_state"]));
            Assert.DoesNotContain("m_alert.message", app.Screen);

            // Zero and text open nothing; a typed amount goes to id 2 with its cost.
            app.Do("type m_input 0");
            app.Do("type m_input abc");
            Assert.False(page.m_box.target.activeSelf);
            // A valid typed amount opens the box and orders item 2 with the typed cost of 12.5.
            app.Do("type m_input 12.5");
            Assert.True(page.m_box.target.activeSelf);
            app.Do("tap m_box.yes");
            Assert.True(Engine.RunUntil(() => Count(app, "temp_chongzhi") == 2 && !MainInit.IsLoading(), 5));
            order = app.Server.Notes("temp_chongzhi")[1];
            Assert.Equal(("2", "12.5", "A"), ((string)order["temp_chongzhi_id"], (string)order["cost"], (string)order["o_state"]));
        }
    }

    [Fact]
    public void AndroidChongzhiOpensThePayLinkInAlipay()
    {
        // The original error writer is restored in finally, so a failing assertion cannot leave
        // Console.Error redirected for later tests.
        TextWriter old = Console.Error;
        StringWriter err = new StringWriter();
        try
        {
            using (App app = new App(android: true, savedGuid: App.User2))
            {
                TaskListTestKit.OnMap(app);
                app.Do("tap m_guideMenus[4].button");
                Assert.True(MineLookTests.Loaded(app));
                app.Do("tap Mine/m_menus.chongzhi");
                Assert.True(app.Shows("ChongzhiItem/m_title  text \"100元\""));
                // The redirect starts just before the tap, so only output from ordering is
                // searched.
                Console.SetError(err);
                app.Do("tap ChongzhiItem/m_button");
                app.Do("tap m_box.yes");
                Assert.True(Engine.RunUntil(() => err.ToString().Contains("HotTask: open "), 5));
                // Substring(14) removes the fourteen-character "HotTask: open " prefix and leaves
                // the link that was opened.
                string url = err.ToString().Split('\n').First(l => l.StartsWith("HotTask: open ")).Substring(14).Trim();
                const string head = "alipays://platformapi/startapp?appId=20000067&url=";
                Assert.StartsWith(head, url);
                // Opening the pay link leaves the order in state A, unpaid.
                Assert.Equal("A", (string)app.Server.Notes("temp_chongzhi")[0]["o_state"]);
            }
        }
        finally { Console.SetError(old); }
    }
}
