/*
 * Exercises three pages reached from the bottom menu through the App harness: the Vip tab, the
 * Children tab with its share QR code, and the Mail list. Each test checks both the visible texts
 * and the rows the fake server stores. Small helpers look up a user or letter by id, read the
 * current alert text from the screen dump, and open a tab starting from the map. Coin figures
 * follow from user 2's seeded balances, such as 500 task coins before the 99-coin purchase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>Issue 8, jobs 6-8: the Vip tab, the Children tab (desktop and Android) and the mail page.</summary>
public class VipChildrenMailTests
{

    /// <summary>
    /// First throws when no user has that id, so a bad id fails the test at the lookup.
    /// </summary>
    internal static Dictionary<string, object> User(App app, string id) { return app.Server.Users().First(u => (string)u["guid_id"] == id); }
    private static Dictionary<string, object> Letter(App app, string id) { return app.Server.Notes("temp_letter").First(n => (string)n["id"] == id); }

    private static string Alert(App app)
    {
        // The wait's result is ignored. If no alert appears in 10 seconds, FirstOrDefault below
        // yields null and the caller's assertion fails on that.
        Engine.RunUntil(() => app.Screen.Contains("m_alert.message"), 10);
        // Adding 6 skips the `text "` marker, and TrimEnd removes the closing quote, leaving only
        // the alert text.
        return app.Screen.Split('\n').Where(l => l.Contains("m_alert.message")).Select(l => l.Substring(l.IndexOf("text \"") + 6).TrimEnd('"')).FirstOrDefault();
    }

    /// <summary>Taps bottom tab N and waits for its page T to show the text.</summary>
    private static T Open<T>(App app, string tab, string shows) where T : Component
    {
        // Starting from the map makes the bottom-menu path valid whatever page the test was on.
        TaskListTestKit.OnMap(app);
        app.Do("tap m_guideMenus[" + tab + "].button");
        Assert.True(app.Shows(shows));
        return app.Page<T>();
    }

    [Fact]
    public void Vip_ShowsRewardsPriceAndFriends_ThenBuysOnce()
    {
        using (App app = new App())
        {
            Vip vip = Open<Vip>(app, "3", "m_itemList.transform/VipItem/m_money");
            app.Has("m_detail.value1  text \"每发展1名您的好友成为代理，您将获得10金币奖励。\"", "您都能获得5金币奖励（真正实现躺赚）\"",
                "m_submit.name  text \"99个任务币开通城主\"");
            // My VIP friends (users 3 and 4, not the plain 5): their VIP friends and the census 1 sums they brought.
            Assert.True(Engine.RunUntil(() => vip.m_itemList.transform.childCount == 2, 5));
            // Builds one "name count money" string per VipItem in child order, so the expected
            // list also fixes the row order.
            var rows = Enumerable.Range(0, 2).Select(i => vip.m_itemList.transform.GetChild(i).GetComponent<VipItem>())
                .Select(v => v.m_name.text + " " + v.m_count.text + " " + v.m_money.text).ToList();
            Assert.Equal(new[] { "小明 1 10.00", "小红 0 5.00" }, rows);

            app.Do("tap m_submit.submit");
            Assert.True(app.Shows("是否确定开通该等级的城主？"));
            // Cancelling the confirm must leave no top-up note for user 2.
            app.Do("tap m_message.cancle");
            Assert.Empty(app.Server.Notes("temp_chongzhi").Where(n => (string)n["guid_id"] == "2"));
            app.Do("tap m_submit.submit");
            app.Do("tap m_message.ok");
            Assert.Equal("开通成功", Alert(app));
            Assert.Equal("Y", User(app, "2")["is_vip"]);
            // 500 task coins minus the 99 price leaves 401.
            Assert.Equal("401", User(app, "2")["money_task"]);
            app.Do("tap m_alert.submit");
            // The reloaded page knows I am a city lord now.
            Assert.NotSame(vip, app.Page<Vip>());
            Assert.True(app.Shows("VipItem/m_money"));
            app.Do("tap m_submit.submit");
            // A second purchase is refused and the balance stays at 401.
            Assert.Equal("您已经是城主，请勿重复开通", Alert(app));
            Assert.Equal("401", User(app, "2")["money_task"]);
        }
    }

    [Fact]
    public void Vip_TooFewCoins_SendsToChongzhi()
    {
        using (App app = new App())
        {
            Assert.True(app.Shows("TaskList/"));
            // 98.5 is half a coin below the 99 price, so the purchase is refused and is_vip stays
            // N.
            app.EditUser2("{\"money_task\":\"98.5\"}");
            Assert.Equal("98.5", User(app, "2")["money_task"]);

            Open<Vip>(app, "3", "VipItem/m_money");
            app.Do("tap m_submit.submit");
            Assert.Equal("您当前的任务币不足", Alert(app));
            app.Do("tap m_alert.submit");
            Assert.NotNull(app.Page<Chongzhi>());
            Assert.True(app.Shows("m_title  text \"任务币充值\""));
            Assert.Equal("N", User(app, "2")["is_vip"]);
        }
    }

    [Fact]
    public void Children_ShowsRewardsSumsAndQr_HelpAndVip()
    {
        using (App app = new App())
        {
            Children ch = Open<Children>(app, "1", "邀请币\"");
            app.Has("您可获得1邀请币奖励；A邀请B", "您可获得0.1邀请币奖励。\"",
                "m_detail.value2  text \"A充值任务币，您可获得充值金额10%邀请币奖励；B充值任务币，您可获得充值金额5%邀请币奖励；C充值任务币，您可获得充值金额2%邀请币奖励；D充值任务币，您可获得充值金额1%邀请币奖励。\"",
                "D完成任务所获得金币金额1%金币奖励。\"", "m_detail.value4  text \"您每邀请一名A进入平台，您可增加3个抢红包名额奖励。\"");
            // The balance and headcount are read straight from the box's text components.
            Assert.Equal("15.50邀请币", ch.m_box.money.text);
            Assert.Equal("3人", ch.m_box.sum.text);
            Texture2D code = (Texture2D)ch.m_senderBar.code.texture;
            Assert.Equal(256, code.width);
            // The code texture must decode, through ReadQr, to exactly the share URL.
            Assert.Equal(MainInit.GetShareUrl(), ReadQr(code.GetPixels32(), 256, 256));

            // Off Android, save and share do nothing.
            app.Do("tap m_senderBar.save");
            app.Do("wait 0.5");
            // Off Android, save shows no alert even after half a second.
            Assert.DoesNotContain("m_alert.message", app.Screen);

            app.Do("tap m_sender");
            // The help page opens and is closed again with back before the Vip button is tried.
            Assert.True(Engine.RunUntil(() => GameObject.Find("ChildrenHelp") != null, 5));
            Assert.True(app.Shows("m_title  text \"推广攻略\""));
            app.Do("back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("ChildrenHelp") == null, 5));
            app.Do("wait 0.5");
            // The Vip button replaces the Children page, which must be destroyed within 5 seconds.
            app.Do("tap m_buttons.vip");
            Assert.NotNull(app.Page<Vip>());
            Assert.True(Engine.RunUntil(() => GameObject.Find("Children") == null, 5));
        }
    }

    [Fact]
    public void Children_Android_SharesLinkAndSavesAndSharesPoster()
    {
        // Starts on the Android path already logged in as user 2, so share and save actually run.
        using (App app = new App(android: true, savedGuid: App.User2))
        {
            Children ch = Open<Children>(app, "1", "3人");
            app.Do("tap m_buttons.linker");
            Assert.Equal("分享完成", Alert(app));
            app.Do("tap m_alert.submit");

            // The poster with its code drawn in, as a JPEG in the camera folder.
            app.Do("tap m_senderBar.save");
            string msg = Alert(app);
            Assert.StartsWith("图片已保存至" + App.Camera + "/IMG_FJHB_", msg);
            Texture2D saved = new Texture2D(0, 0);
            // Substring(6) drops the six-character message prefix and leaves the file path. The
            // file must decode as an image as wide as the poster.
            Assert.True(saved.LoadImage(File.ReadAllBytes(msg.Substring(6))));
            Assert.Equal(ch.m_senderBar.image.texture.width, saved.width);
            app.Do("tap m_alert.submit");

            app.Do("tap m_senderBar.share");
            Assert.Equal("分享完成", Alert(app));
        }
    }

    [Fact]
    public void Mail_ListsNewestFirst_MoreOnScroll_CollectReadLook()
    {
        using (App app = new App())
        {
            TaskListTestKit.OnMap(app); // the invite popup, which holds Escape, closed
            app.Do("tap m_guideMenus[4].button");
            Assert.True(app.Shows("m_mail.submit"));
            app.Do("wait 0.2");
            app.Do("tap m_mail.submit");
            Mail mail = app.Page<Mail>();
            // The first page holds 10 letters.
            Assert.True(Engine.RunUntil(() => mail.m_itemList.transform.childCount == 10, 5));
            // Summarises each row as its title plus a word for each visible marker: new, get, read
            // and look.
            Func<Mail, List<string>> rows = m => Enumerable.Range(0, m.m_itemList.transform.childCount)
                .Select(i => m.m_itemList.transform.GetChild(i).GetComponent<MailItem>())
                .Select(it => it.m_title.text + (it.m_new.activeSelf ? " new" : "") + (it.m_buttons.getter.gameObject.activeSelf ? " get" : "")
                    + (it.m_buttons.read.gameObject.activeSelf ? " read" : "") + (it.m_buttons.look.gameObject.activeSelf ? " look" : "")).ToList();
            Assert.Equal(new[] { "提现被驳回", "活动礼品已发货", "活动礼品拒绝发货", "提现被驳回", "服务未通过审核 look", "红包任务未通过审核 look",
                "普通红包 new get read look", "提现已放款", "红包发布未通过审核 new read look", "服务已审核 new read look" }, rows(mail));
            Assert.Equal("开启普通红包，获得金币0.1500，请尽快领取！", mail.m_itemList.transform.GetChild(6).GetComponent<MailItem>().m_detail.value.text);

            // Scrolled past the end by more than 50: the next page comes (the two letters the start collected).
            app.Do("scroll Mail/m_scrollRect");
            // Scrolling loads one more page, taking the list from 10 to 12 rows.
            Assert.True(Engine.RunUntil(() => mail.m_itemList.transform.childCount == 12, 5));
            Assert.Equal(new[] { "好友发布任务", "红包任务已完成 look" }, rows(mail).Skip(10));
            Assert.Equal("您提交的红包任务[7]已审核通过，获得金币0.3500，请尽快领取！", mail.m_itemList.transform.GetChild(11).GetComponent<MailItem>().m_detail.value.text);

            // Row 6 has the only getter, and its letter is id 6. Collecting sets that letter's
            // state to C and its lid to 1.
            app.Do("tap m_buttons.getter");
            Assert.True(Engine.RunUntil(() => Letter(app, "6")["o_state"] as string == "C", 5));
            Assert.Equal("1", Letter(app, "6")["lid"]);
            // its 0.15 went to 金币 (12.5 and the start's 0.35) with a 红包收入[金币] row
            Assert.Equal("13", User(app, "2")["money"]);
            var row = app.Server.Notes("temp_look").Last();
            // The newest ledger row is of kind 1 with a cost of 0.15.
            Assert.Equal(("1", "0.15"), ((string)row["temp_look_id"], (string)row["cost"]));
            // The page reloads after collecting, so page() looks it up again and the wait assigns
            // the new instance to mail.
            Func<Mail> page = () => GameObject.Find("Mail")?.GetComponent<Mail>();
            Assert.True(Engine.RunUntil(() => (mail = page()) != null && mail.GetFlushMark() && mail.m_itemList.transform.childCount == 10, 5));
            // After collecting, row 6 keeps only its look button.
            Assert.Equal("普通红包 look", rows(mail)[6]);

            app.Do("tap m_buttons.read");
            Assert.True(Engine.RunUntil(() => Letter(app, "3")["o_state"] as string == "B", 5));
            Assert.True(Engine.RunUntil(() => (mail = page()) != null && mail.m_itemList.transform.childCount == 10 && rows(mail)[9] == "服务已审核 look", 5));
            // One read tap changes letter 3 to state B and clears that row's new and read markers.
            // Letter 4 keeps state A, so only one letter changed.
            Assert.Equal("A", Letter(app, "4")["o_state"]);

            app.Do("tap m_buttons.look");
            // Look on a service letter opens ServerBox.
            ServerBox sb = app.Page<ServerBox>();
            Assert.NotNull(sb);
            Assert.True(app.Shows("服务详情"));
            Assert.True(app.Shows("我的服务"));
            app.Do("back");
            Assert.True(Engine.RunUntil(() => GameObject.Find("ServerBox") == null, 5));
            app.Do("wait 0.5");
            app.Do("tap m_buttons.look 4"); // 红包发布未通过审核
            // The trailing 4 picks the fourth look button counting from 1; in the row list that is
            // row index 8.
            Assert.NotNull(app.Page<TaskBox>());
            Assert.True(app.Shows("任务详情"));
            Assert.True(app.Shows("审核中的海报红包"));
        }
    }

    // Reads a QR code from bottom-up pixels (Unity's row order), with a quiet zone added round it.
    private static string ReadQr(Color32[] px, int w, int h)
    {
        // A quiet zone of 16 white pixels on each side grows 256 to 288 per axis, which the reader
        // needs around the code.
        const int pad = 16;
        int W = w + 2 * pad, H = h + 2 * pad;
        byte[] gray = Enumerable.Repeat((byte)255, W * H).ToArray();
        // Output row y reads source row h-1-y, which turns Unity's bottom-up rows top-down; each
        // pixel becomes the average of r, g and b.
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) { Color32 c = px[(h - 1 - y) * w + x]; gray[(y + pad) * W + x + pad] = (byte)((c.r + c.g + c.b) / 3); }
        var bmp = new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(new ZXing.RGBLuminanceSource(gray, W, H, ZXing.RGBLuminanceSource.BitmapFormat.Gray8)));
        // The ?. turns a failed decode that returns no result into a null string.
        return new ZXing.QrCode.QRCodeReader().decode(bmp)?.Text;
    }
}
