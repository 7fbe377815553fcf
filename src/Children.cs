/*
 * Builds the invite and referral page: on start it sends one batched server request and fills in
 * the balance, the invitee count and the reward-rule texts from the reply. It also draws a QR code
 * of the share link, and it keeps the header height tied to the screen width. It can save a poster
 * of the background with the QR code stamped on it. On Android it passes the page link, or that
 * saved poster, to a Java share method, then polls a Java static field to learn how the share
 * ended. All network replies come back through callbacks, and the layout heights are refreshed a
 * frame later.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using LitJson;

using ZXing;
using ZXing.Common;
using System.Globalization;

public class Children : MonoBehaviour
{
    [Serializable]
    public struct ChildrenTopStr
    {
        /// <summary>
        /// The header whose height is derived from its own width.
        /// </summary>
        public RectTransform transform;
        /// <summary>
        /// Height-to-width ratio of the header. For example, a rect 1080 wide with ratio 0.5
        /// becomes 540 high.
        /// </summary>
        public float imageRat;
        [HideInInspector]
        public float width;
    };

    [Serializable]
    public struct DetailStr
    {
        public ToolsEx tools;
        public Text value1;
        public Text value2;
        public Text value3;
        public Text value4;
    };

    [Serializable]
    public struct BoxStr
    {
        public Text money;
        public Text sum;
    };

    [Serializable]
    public struct ButtonsStr
    {
        public Button linker;
        public Button vip;
    };

    [Serializable]
    public struct SenderBarStr
    {
        /// <summary>
        /// Background image of the poster. SaveImage reads its texture as the base picture.
        /// </summary>
        public RawImage image;
        /// <summary>
        /// QR code overlay. Its anchors give the fractional area of the background that the code
        /// covers when the poster is saved.
        /// </summary>
        public RawImage code;
        public Button save;
        public Button share;
    };

    public ToolsEx m_tools;
    public ChildrenTopStr m_childrenTop;
    public DetailStr m_detail;
    public Button m_sender;
    public BoxStr m_box;
    public ButtonsStr m_buttons;
    public SenderBarStr m_senderBar;
    public Texture m_icon;

    private void Awake()
    {
        // Zero never equals a real Screen.width, so the first Update always sizes the header.
        m_childrenTop.width = 0;
    }

    void Start()
    {
        JsonData postData = new JsonData();
        postData["serverDatas"] = new JsonData();

        // The mixed reply lists its results in this same order, and AnalysisBoxDataAndUserListData
        // reads them by index 0–4. Reordering these calls means reordering its arguments too.
        postData["serverDatas"].Add(GetMaskJsonData(true));
        postData["serverDatas"].Add(GetMineJsonData(true));
        postData["serverDatas"].Add(GetUserCountJsonData(true));
        postData["serverDatas"].Add(GetCensus2CaseJsonData(true));
        postData["serverDatas"].Add(GetCensus3CaseJsonData(true));

        // The loading lock is released at the start of the callback, before the reply is parsed.
        // When GetVisibleJson returns null, nothing on the page is filled in.
        MainInit.LockLoading();
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(postData), (__request) => {
            MainInit.UnlockLoading();
            DecodeJson result = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (result != null)
            {
                DecodeJson datas = result.get<DecodeJson>("datas");
                AnalysisBoxDataAndUserListData(
                    datas.get<DecodeJson>(0),
                    datas.get<DecodeJson>(1),
                    datas.get<DecodeJson>(2),
                    datas.get<DecodeJson>(3),
                    datas.get<DecodeJson>(4)
                );
            }
        }));

        m_sender.onClick.AddListener(delegate ()
        {
            MainInit.PushCanvas("ChildrenHelp", "推广攻略");
        });

        m_buttons.vip.onClick.AddListener(delegate ()
        {
            MainInit.SwitchTo(3);
        });

        m_buttons.linker.onClick.AddListener(ShareWeb);

        m_senderBar.save.onClick.AddListener(delegate ()
        {
            SaveImage((__path, __data) => {
                MainInit.Alert("图片已保存至" + __path);
            });
        });

        m_senderBar.share.onClick.AddListener(ShareImage);

        LoadCode();
    }

    void Update()
    {
        // Uses the screen width as the trigger, but the new height is computed from the header
        // rect's current width.
        if (m_childrenTop.width != Screen.width)
        {
            float newHeight = m_childrenTop.transform.rect.width * m_childrenTop.imageRat;
            m_childrenTop.transform.sizeDelta = new Vector2(m_childrenTop.transform.sizeDelta.x, newHeight);
            m_childrenTop.width = Screen.width;

            // Text heights depend on the new header size, so they are recomputed after layout.
            StartCoroutine(Resize());
        }
    }

    IEnumerator Resize()
    {
        // Waits until the layout pass of this frame has run, so that AutoHeight measures settled
        // sizes.
        yield return new WaitForEndOfFrame();
        m_detail.tools.AutoHeight();
        m_tools.AutoHeight();
    }

    /// <summary>
    /// Polls the Java static field "ComdKey" once per second and restarts itself with one try fewer
    /// while it still reads "Wait". Started with 30, it gives up after about 30 seconds. The count
    /// is checked before the key, so the final poll at count 0 reports a timeout even if the key
    /// has changed.
    /// </summary>
    IEnumerator ShareWebWaitForResult(int __tryCount)
    {
        yield return new WaitForSeconds(1);
        string comdKey = "Wait";
        using (var actionClass = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
        {
            comdKey = actionClass.GetStatic<string>("ComdKey");
        }
        if(__tryCount > 0)
        {
            if(comdKey.Equals("Wait"))
            {
                StartCoroutine(ShareWebWaitForResult(__tryCount - 1));
            }
            else
            {
                MainInit.Alert("分享完成");
            }
        }
        else
        {
            MainInit.Alert("分享超时，请重新再试");
        }
    }

    /// <summary>
    /// Does nothing off Android.
    /// </summary>
    void ShareWeb()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var actionClass = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    // m_icon must be a readable Texture2D. Otherwise ic is null, or
                    // EncodeToPNG fails. It is encoded here, on Unity's main thread.
                    Texture2D ic = m_icon as Texture2D;
                    byte[] thumb = ic.EncodeToPNG();
                    // The WeChat share call is made on the Android UI thread; the result is
                    // polled back on the main thread.
                    actionClass.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
                    {
                        using (var actionClass_wx = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                        {
                            actionClass_wx.CallStatic("WechatShareWeb", MainInit.GetShareUrl(), "给附近的人发传单广告", "给附近的人发广告，还能抢红包赚零花，公司营销、商家推广、互联网产品广告、微商吸粉...", thumb, 0);
                            // The polling coroutine must be started from Unity's main thread, not
                            // from the Android UI thread that runs this delegate.
                            MainInit.RunOnMainThread(() => StartCoroutine(ShareWebWaitForResult(30)));
                        }
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Saves the poster first, then shares that file's path and its JPEG bytes. Like SaveImage, it
    /// does nothing off Android.
    /// </summary>
    void ShareImage()
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            SaveImage((__path, __data) => {
                using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var actionClass = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        Texture2D ic = m_icon as Texture2D;
                        byte[] thumb = ic.EncodeToPNG();
                        actionClass.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
                        {
                            using (var actionClass_wx = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                            {
                                actionClass_wx.CallStatic("WechatShareImage", __path, __data, thumb, 0);
                                MainInit.RunOnMainThread(() => StartCoroutine(ShareWebWaitForResult(30)));
                            }
                        }));
                    }
                }
            });
        }
    }

    void LoadCode()
    {
        // Draws the share link as a 256×256 QR code with no quiet-zone margin. The URL is encoded
        // as UTF-8.
        BarcodeWriter writer = new BarcodeWriter();
        writer.Options = new EncodingOptions();
        writer.Options.Height = 256;
        writer.Options.Width = 256;
        writer.Options.Margin = 0;
        writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
        writer.Format = BarcodeFormat.QR_CODE;
        // Write returns 256×256 pixels, which exactly fills the texture created below.
        Color32[] code = writer.Write(MainInit.GetShareUrl());
        Texture2D img = new Texture2D(256, 256);
        img.SetPixels32(code);
        img.Apply();
        m_senderBar.code.texture = img;
    }

    /// <summary>
    /// Composites the QR code onto the background and writes the result as a JPEG to the camera
    /// folder. It then passes the file path and bytes to the callback. Off Android it neither saves
    /// nor calls back.
    /// </summary>
    void SaveImage(Action<string, byte[]> __cb)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Works on a copy scaled to the source's own size, so the texture on screen is not
            // painted over.
            Texture2D bg = MainInit.ScaleTexture((Texture2D)m_senderBar.image.texture, m_senderBar.image.texture.width, m_senderBar.image.texture.height);

            RectTransform rt = m_senderBar.code.GetComponent<RectTransform>();
            // Maps the overlay's anchors, as fractions of its parent, onto background pixels. For
            // example, with a width of 1000 and anchors 0.7 to 0.95: x = 700 and width = 950 − 700
            // = 250. Texture rows and anchors both count from the bottom, so y needs no flip.
            int x = (int)Math.Ceiling(rt.anchorMin.x * bg.width);
            int width = (int)Math.Ceiling(rt.anchorMax.x * bg.width) - x;
            int y = (int)Math.Ceiling(rt.anchorMin.y * bg.height);
            int height = (int)Math.Ceiling(rt.anchorMax.y * bg.height) - y;

            // The QR texture is scaled to the exact target rectangle. This way GetPixels yields
            // width × height pixels, as SetPixels requires.
            Texture2D code = MainInit.ScaleTexture((Texture2D)m_senderBar.code.texture, width, height);

            bg.SetPixels(x, y, width, height, code.GetPixels());
            bg.Apply();

            string savePath = "/sdcard/DCIM/Camera";
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            byte[] bdata = bg.EncodeToJPG();
            // The file name uses whole seconds since 1970 measured in local time. Two saves within
            // the same second write to the same file name.
            TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string fileName = string.Format(savePath + "/IMG_FJHB_{0}.jpg", Convert.ToInt64(ts.TotalSeconds));
            File.WriteAllBytes(fileName, bdata);

            MainInit.UpdatePicture(fileName);

            __cb(fileName, bdata);
        }
    }

    /// <summary>
    /// The parameter numbers follow the ids requested in GetMaskJsonData. Index 0–12 of the reply
    /// is passed in that order: 1, 2, 3, then 7 through 16.
    /// </summary>
    void SetDetailText(string __m1, string __m2, string __m3, string __m7, string __m8, string __m9, string __m10, string __m11, string __m12, string __m13, string __m14, string __m15, string __m16)
    {
        
        // The four tiers here use ids 1, 2, 3 and then 14, so the fourth tier's value is passed
        // out of numeric order.
        m_detail.value1.text = "您每邀请一名A进入平台，并抢至少5个以上红包，您可获得" + __m1 + "邀请币奖励；A邀请B进入平台，并抢至少5个以上红包，您可获得" + __m2 + "邀请币奖励；B邀请C进入平台，并抢至少5个以上红包，您可获得" + __m3 + "邀请币奖励；C邀请D进入平台，并抢至少5个以上红包，您可获得"+__m14+"邀请币奖励。";
        // Rates arrive as fractions and are shown as percentages, e.g. "0.05" becomes 5.
        // float.Parse throws on a non-numeric value; it reads the server's dot as the decimal
        // separator whatever the device's culture.
        m_detail.value2.text = "A充值任务币，您可获得充值金额" + float.Parse(__m7, CultureInfo.InvariantCulture) * 100 + "%邀请币奖励；B充值任务币，您可获得充值金额" + float.Parse(__m8, CultureInfo.InvariantCulture) * 100 + "%邀请币奖励；C充值任务币，您可获得充值金额" + float.Parse(__m9, CultureInfo.InvariantCulture) * 100 + "%邀请币奖励；D充值任务币，您可获得充值金额"+float.Parse(__m15, CultureInfo.InvariantCulture)*100+"%邀请币奖励。";
        m_detail.value3.text = "您可获得A抢红包所获得金币金额" + float.Parse(__m10, CultureInfo.InvariantCulture) * 100 + "%金币奖励；您可获得B完成任务所获得金币金额" + float.Parse(__m11, CultureInfo.InvariantCulture) * 100 + "%金币奖励；您可获得C完成任务所获得金币金额" + float.Parse(__m12, CultureInfo.InvariantCulture) * 100 + "%金币奖励；您可获得D完成任务所获得金币金额"+float.Parse(__m16, CultureInfo.InvariantCulture)*100+"%金币奖励。";
        // The value is inserted as sent, without parsing.
        m_detail.value4.text = "您每邀请一名A进入平台，您可增加" + __m13 + "个抢红包名额奖励。";
    }

    void SetMoney(float __money, float __moneyTask)
    {
        // N2 gives two decimals with group separators in the current culture. For example, 1234.5
        // becomes "1,234.50".
        m_box.money.text = String.Format("{0:N2}", __money) + "邀请币";
    }

    void SetSum(string __sum)
    {
        // The count string is shown exactly as the server returned it.
        m_box.sum.text = __sum + "人";
    }

    /// <summary>
    /// Receives the five mixed-reply results in request order. Only the first row of the "mine" and
    /// "user count" lists is read. The balance comes from the census-2 sum.
    /// </summary>
    void AnalysisBoxDataAndUserListData(DecodeJson __maskData, DecodeJson __mineData, DecodeJson __userData, DecodeJson __census2Data, DecodeJson __census3Data)
    {
        DecodeJson mineDataList = __mineData.get<DecodeJson>("list");
        DecodeJson userDataList = __userData.get<DecodeJson>("list");
        DecodeJson maskDataList = __maskData.get<DecodeJson>("list");

        DecodeJson census2DataList = __census2Data.get<DecodeJson>("list");
        DecodeJson census3DataList = __census3Data.get<DecodeJson>("list");

        DecodeJson mineData = mineDataList.get<DecodeJson>(0);
        DecodeJson userStati = userDataList.get<DecodeJson>(0);

        bool isVIP = mineData.get<string>("is_vip") == "Y";
        // The sums are read straight from each census "list" value, not from a row inside it.
        SetMoney(census2DataList.get<float>("cost_sum"), census3DataList.get<float>("cost_sum"));
        SetSum(userStati.get<string>("_sum_id"));
        SetDetailText(
            maskDataList.get<DecodeJson>(0).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(1).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(2).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(3).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(4).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(5).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(6).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(7).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(8).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(9).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(10).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(11).get<string>("arg_1"),
            maskDataList.get<DecodeJson>(12).get<string>("arg_1")
        );
        // The new texts change their heights, so the layout is remeasured after this frame.
        StartCoroutine(Resize());
    }

    /// <summary>
    /// Builds the invitee-count query: it filters on parent_guid_id with the current user's id and
    /// asks for the "_sum_id" field. With __mix set, the payload is wrapped as {server, data} so
    /// that game_mixPost can route it. Otherwise the bare payload is returned.
    /// </summary>
    JsonData GetUserCountJsonData(bool __mix = false)
    {
        JsonData post = new JsonData();

        post["where"] = new JsonData();
        post["where"]["parent_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());

        post["page"] = 0;
        post["select"] = new JsonData();
        post["select"]["guid_id"] = MainInit.BuildSelect(2, "_sum_id");

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_userListGet", ["data"] = post };
        }
        return post;
    }

    JsonData GetMaskJsonData(bool __mix = false)
    {
        JsonData post = new JsonData();

        post["page"] = 0;

        post["where"] = new JsonData();
        // These thirteen ids must match the thirteen arguments of SetDetailText, in this order.
        post["where"]["id"] = MainInit.BuildWhere(3, "[1,2,3,7,8,9,10,11,12,13,14,15,16]");

        post["dbName"] = "temp_mast";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopListGet", ["data"] = post };
        }
        return post;
    }

    /// <summary>
    /// Sums "cost" into "cost_sum" over the current user's temp_census rows with temp_census_id 2.
    /// GetCensus3CaseJsonData is identical except that it uses id 3.
    /// </summary>
    JsonData GetCensus2CaseJsonData(bool __mix = false)
    {
        JsonData post = new JsonData();

        post["dbName"] = "temp_census";
        post["wheres"] = new JsonData();

        JsonData context = new JsonData();
        context["note"] = new JsonData();
        context["note"]["n"] = "?";
        context["note"]["w"] = new JsonData();
        context["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        context["note"]["w"]["temp_census_id"] = MainInit.BuildWhere(1, "2");

        post["wheres"].Add(context);

        post["calculate"] = new JsonData();
        post["calculate"]["cost"] = "cost_sum";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopNoteFastGet", ["data"] = post };
        }

        return post;
    }

    /// <summary>
    /// Its sum is passed to SetMoney as the second value.
    /// </summary>
    JsonData GetCensus3CaseJsonData(bool __mix = false)
    {
        JsonData post = new JsonData();

        post["dbName"] = "temp_census";
        post["wheres"] = new JsonData();

        JsonData context = new JsonData();
        context["note"] = new JsonData();
        context["note"]["n"] = "?";
        context["note"]["w"] = new JsonData();
        context["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        context["note"]["w"]["temp_census_id"] = MainInit.BuildWhere(1, "3");

        post["wheres"].Add(context);

        post["calculate"] = new JsonData();
        post["calculate"]["cost"] = "cost_sum";

        if (__mix)
        {
            return new JsonData() { ["server"] = "game_masterShopNoteFastGet", ["data"] = post };
        }

        return post;
    }

    /// <summary>
    /// Fetches the current user's own record, at most one row. Its first row is read in
    /// AnalysisBoxDataAndUserListData.
    /// </summary>
    JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData post = new JsonData();

        post["page"] = 0;
        post["count"] = 1;
        post["admin"] = true;

        post["where"] = new JsonData();
        post["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if (__mix)
        {
            return new JsonData() { ["server"] = "game_userListGet", ["data"] = post };
        }
        return post;
    }
}
