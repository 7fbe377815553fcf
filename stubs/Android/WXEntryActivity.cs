// Stands in for com.ixtevia.duozan.wxapi.WXEntryActivity, the app's WeChat bridge (sign-in,
// sharing, pay). Nothing reaches WeChat: sign-in answers a code that the web server stand-in turns
// into a user, shares end at once as sent, and pay (a billing stand-in) answers unpaid ("CANCEL").
// Answers arrive on the main loop after the call returns, so a poller started with the call reads
// "Wait" until then.
// The setting WECHAT_LOGIN (read per call) picks the sign-in's answer: unset or empty gives a
// fresh code each time (a new user), "FAIL" a refusal, "Wait" no answer (the login times out),
// any other text that fixed code (the same user each time).
using System;
using UnityEngine;

namespace Android
{
    [JavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity")]
    public class WXEntryActivity
    {
        public static string LoginCode = "Wait";
        public static string ComdKey = "Wait";

        public static void Init(object __activity, string __appId)
        {
        }

        public static void WechatLogin(string __state)
        {
            LoginCode = "Wait";
            string setting = Environment.GetEnvironmentVariable("WECHAT_LOGIN");
            string code = string.IsNullOrEmpty(setting) ? "code" + Guid.NewGuid().ToString("N") : setting;
            Answer(() => LoginCode = code);
        }

        public static void WechatShareImage(string __path, byte[] __data, byte[] __thumb, int __timeline)
        {
            Debug.Log("WeChat: share image " + __path + " (" + (__data == null ? 0 : __data.Length) + " bytes) to " + (__timeline == 1 ? "moments" : "a chat"));
            ComdKey = "Wait";
            Answer(() => ComdKey = "OK");
        }

        public static void WechatShareWeb(string __url, string __title, string __description, byte[] __thumb, int __timeline)
        {
            Debug.Log("WeChat: share page " + __url + " \"" + __title + "\" to " + (__timeline == 1 ? "moments" : "a chat"));
            ComdKey = "Wait";
            Answer(() => ComdKey = "OK");
        }

        public static void WechatPay(string __appId, string __partnerId, string __prepayId, string __package, string __nonceStr, string __timeStamp, string __sign)
        {
            Debug.Log("WeChat: pay " + __prepayId + " (not paid)");
            ComdKey = "Wait";
            Answer(() => ComdKey = "CANCEL");
        }

        private static void Answer(Action __answer)
        {
            Engine.RunOnMainThread(__answer);
        }
    }
}
