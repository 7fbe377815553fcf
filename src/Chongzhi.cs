/*
 * Loads a paged list of recharge amounts into a scroll view and turns a chosen amount into a
 * payment. Start requests the first page, and Update requests the next one when the list is pulled
 * past its bottom. Each response goes through AnalysisChongzhiList, which builds one ChongzhiItem
 * per entry and advances the page and kpage counters that the next request sends. A tapped item or
 * a typed amount goes to ChongzhiSet, which opens a confirmation box; its yes button runs a
 * chained order-then-pay request sequence that ends by opening an external app on Android. Each
 * request here locks MainInit's loading state until its callback, and IsLoading gates new work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class Chongzhi : MonoBehaviour
{
    public ToolsEx m_tools;
    [System.Serializable]
    public struct ItemListStr {
        public RectTransform transform;
        /// <summary>
        /// Page number sent with the next list request; it only advances once kpage reaches
        /// loadCount.
        /// </summary>
        public int page;
        /// <summary>
        /// Items already received on the current page, sent as kpage so the server can continue a
        /// partly filled page.
        /// </summary>
        public int kpage;
        /// <summary>
        /// Page size, sent as count; it is also the threshold that rolls page over.
        /// </summary>
        public int loadCount;
    }

    [System.Serializable]
    public struct BoxStr {
        public GameObject target;
        public Button yes;
        public Button no;
        /// <summary>
        /// Set by ChongzhiSet each time the box opens and run by the yes button, so only the most
        /// recent selection is ever submitted.
        /// </summary>
        public System.Action action;
    }

    public ItemListStr m_itemList;
    public ScrollRect m_scrollRect;
    public InputField m_input;
    public BoxStr m_box;
    /// <summary>
    /// Gates the pull-to-load check in Update; ScrollToBottom clears it and restores it five
    /// seconds later.
    /// </summary>
    private bool m_scrollBottomEn;

    void Awake() {
        m_scrollBottomEn = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The first page is requested with page and kpage at whatever the inspector set, and the
        // reply goes through the same parsing path as later pages.
        JsonData _chongzhiJson = GetChongzhiListJsonData();
        MainInit.LockLoading(true);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"),
            MainInit.BuildPostData(_chongzhiJson),
            delegate(UnityEngine.Networking.UnityWebRequest __request) {
                MainInit.UnlockLoading();
                DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (_json != null) {
                    AnalysisChongzhiList(_json);
                }
            }
        ));
        // A typed amount is used only if it parses as a float greater than zero; empty text, text,
        // 0 and negatives are ignored.
        m_input.onEndEdit.AddListener(delegate(string __value){
            float _cost = 0;
            if (float.TryParse(__value, out _cost) && _cost > 0) {
                ChongzhiSet("2", _cost);
            }
        });

        m_box.no.onClick.AddListener(
            delegate(){
                m_box.target.SetActive(false);
            }
        );

        // The stored action is run before the box hides, and it stays stored, so reopening the box
        // without a new ChongzhiSet would repeat it.
        m_box.yes.onClick.AddListener(
            delegate(){
                if (m_box.action != null) {
                    m_box.action();
                }
                m_box.target.SetActive(false);
            }
        );
    }

    // Update is called once per frame
    void Update()
    {
        // _minus is the scrollable distance. For example, content 1000 tall in a 600 viewport
        // gives 400, so a load triggers once the content's anchored y passes 450, which is 50
        // units past the bottom. A list shorter than the viewport never triggers.
        float _minus = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
        if (_minus < m_scrollRect.content.anchoredPosition.y - 50 && _minus > 0 && m_scrollBottomEn == true) {
            StartCoroutine(ScrollToBottom());
        }
    }

    /// <summary>
    /// Waits for the end of the frame so the newly added items have been laid out before AutoHeight
    /// measures them.
    /// </summary>
    IEnumerator Resize() {
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
    }

    IEnumerator ScrollToBottom()
    {
        // Cleared at once so Update, which keeps firing while the list stays pulled, starts only
        // one load per five-second window.
        m_scrollBottomEn = false;
        // While another request is in flight, no request is sent, but the five-second wait still
        // runs before loading can trigger again.
        if (MainInit.IsLoading() == false) {
            JsonData _chongzhiJson = GetChongzhiListJsonData();
            MainInit.LockLoading(true);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"),
                MainInit.BuildPostData(_chongzhiJson),
                delegate(UnityEngine.Networking.UnityWebRequest __request) {
                    MainInit.UnlockLoading();
                    DecodeJson _json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                    if (_json != null) {
                        AnalysisChongzhiList(_json);
                    }
                }
            ));
        }
        yield return new WaitForSeconds(5);
        m_scrollBottomEn = true;
    }

    /// <summary>
    /// Polls a static string on the Java side once per second. "Wait" means no result yet and
    /// starts another poll with one fewer try; "OK" alerts success, and any other value alerts
    /// cancellation.
    /// </summary>
    IEnumerator WeixinPayWaitForResult(int __tryCount){
        yield return new WaitForSeconds(1);
        string _payCode = "Wait";
        using (AndroidJavaClass _unity3dPlayer = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
        {
            _payCode = _unity3dPlayer.GetStatic<string>("ComdKey");
        }
        // At zero tries the timeout alert is shown without checking the value just read, so a
        // start of 30 gives 31 reads, roughly 31 seconds.
        if (__tryCount > 0) {
            if(_payCode.Equals("Wait")){
                StartCoroutine(WeixinPayWaitForResult(__tryCount - 1));
            } else if (_payCode.Equals("OK"))
            {
                MainInit.Alert("支付完成");
            }
            else
            {
                MainInit.Alert("支付取消");
            }
        }else{
            MainInit.Alert("支付超时，请重新再试");
        }
    }

    // Display WeChat pay UI
    private void WeixinPay(string __appID, string __partnerId, string __perpayId, string __package, string __nonceStr, int __timeStamp, string __sign)
    {
        // On every other platform this method does nothing, so no polling starts either.
        if (Application.platform == RuntimePlatform.Android)
        {
            /**
             * '_sign'为签名，具体生成方法，请参考微信支付给的文档
             *
             */
            using (AndroidJavaClass _unity3dPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject _unityActivity = _unity3dPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                // The Java pay call runs on the Android UI thread through runOnUiThread.
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    using (AndroidJavaClass _unityPlayer = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                    {
                        _unityPlayer.CallStatic(
                            "WechatPay",
                            __appID,
                            __partnerId,
                            __perpayId,
                            __package,
                            __nonceStr,
                            __timeStamp.ToString(),
                            __sign
                        );
                        // Polling starts right after the native pay call returns and reads the
                        // result field the Java side is expected to update.
                        StartCoroutine(WeixinPayWaitForResult(30));
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Does nothing while a request is loading. Otherwise it shows the confirmation box and stores
    /// the payment chain as its action. The chain adds a recharge note for the id and cost, then
    /// sends the returned oid to game_nuoyiPay, then opens the returned qrcode through a native
    /// Android call.
    /// </summary>
    private void ChongzhiSet(string __id, float __cost) {
        if (MainInit.IsLoading() == false) {
            m_box.target.SetActive(true);
            // Replaces any earlier action, so tapping several items before confirming only keeps
            // the last one.
            m_box.action = delegate(){

                JsonData _chongzhiNoteAddJson = GetChongzhiNoteAddJsonData(__id, __cost);
                MainInit.LockLoading(true);
                StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"),
                    MainInit.BuildPostData(_chongzhiNoteAddJson),
                    delegate(UnityEngine.Networking.UnityWebRequest __request) {
                        Debug.Log(__request.downloadHandler.text);
                        MainInit.UnlockLoading();
                        // Uses the class's own decoder so error 306 gets its dedicated alert
                        // instead of the shared handling.
                        DecodeJson _json = GetVisibleJson(__request.downloadHandler.text);
                        if (_json != null) {
                            JsonData _nuoyiPayJsonData = GetNuoyiPayJsonData(_json.get<string>("oid"));
                            MainInit.LockLoading(true);
                            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_nuoyiPay"),
                                MainInit.BuildPostData(_nuoyiPayJsonData),
                                delegate(UnityEngine.Networking.UnityWebRequest __request2) {
                                    MainInit.UnlockLoading();
                                    DecodeJson _json2 = MainInit.GetVisibleJson(__request2.downloadHandler.text);
                                    if (_json2 == null) {
                                        return;
                                    }
                                    // The qrcode string is turned into bytes with the platform
                                    // default encoding and then Base64, appended as a query value,
                                    // and the whole URL is escaped so it can ride inside the app
                                    // URI built below.
                                    string _url = UnityEngine.Networking.UnityWebRequest.EscapeURL("http://www.payjump.example/FJHB.php?autoPageInJump=alipay2&base64Url=" + System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(_json2.get<string>("qrcode"))));

                                    if (Application.platform == RuntimePlatform.Android)
                                    {
                                        using (AndroidJavaClass _unity3dPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                                        {
                                            AndroidJavaObject _unityActivity = _unity3dPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                                            _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                                            {
                                                using (AndroidJavaClass _unityPlayer = new AndroidJavaClass("com.ixtevia.opensomehot.HotTask"))
                                                {
                                                    _unityPlayer.CallStatic(
                                                        "OpenWeb",
                                                        _unityActivity,
                                                        "alipays://platformapi/startapp?appId=20000067&url=" + _url
                                                    );
                                                }
                                            }));
                                        }
                                    }
                                }
                            ));
                        }
                    }
                )
                );
            };
        }
    }

    /// <summary>
    /// Instantiates one ChongzhiItem per entry under the list container, showing its cost as the
    /// title and wiring its button to ChongzhiSet. A Resize coroutine is started for each item, and
    /// each one refits the height after that frame.
    /// </summary>
    private void AnalysisChongzhiList(DecodeJson __data) {
        DecodeJson _chongzhiList = __data.get<DecodeJson>("list");
        for (int _a = 0; _a < _chongzhiList.getCount(); _a++) {
            DecodeJson _chongzhiData = _chongzhiList.get<DecodeJson>(_a);
            GameObject _item = GameObject.Instantiate(Resources.Load<GameObject>("ChongzhiItem"), m_itemList.transform);
            RectTransform _itemRTransform = _item.GetComponent<RectTransform>();
            ChongzhiItem _itemScript = _item.GetComponent<ChongzhiItem>();
            string _chongzhiId = _chongzhiData.get<string>("id");
            _itemScript.SetId(_chongzhiId);
            _itemScript.SetTitle(_chongzhiData.get<string>("cost"));
            _itemScript.SetSubmit(ChongzhiSet);
            StartCoroutine(Resize());
        }
        // Paging example: with loadCount 10, a reply of 10 items makes kpage 10, so page goes up
        // by one and kpage returns to 0. A reply of 4 leaves page alone and the next request asks
        // with kpage 4. An empty reply changes nothing.
        m_itemList.kpage += _chongzhiList.getCount();
        if (m_itemList.kpage >= m_itemList.loadCount) {
            m_itemList.page ++;
            m_itemList.kpage = 0;
        }
    }

    /// <summary>
    /// Builds the list query, filtered with two BuildWhere conditions, from the current paging
    /// state, so it must be called just before each request to carry the latest page and kpage.
    /// </summary>
    private JsonData GetChongzhiListJsonData(bool __mix = false) {
        JsonData _result = new JsonData();
        _result["count"] = m_itemList.loadCount; //每一頁幾筆
        _result["where"] = new JsonData();
        _result["where"]["is_up"] = MainInit.BuildWhere(1, "Y");
        _result["where"]["a_type"] = MainInit.BuildWhere(1, "A");
        _result["dbName"] = "temp_chongzhi"; //DB Name
        _result["page"] = m_itemList.page; //目前頁數
        _result["kpage"] = m_itemList.kpage; //超過幾筆新頁數+1
        // With __mix true, the payload is wrapped with the server name under "server" and "data";
        // the calls in this class leave it false and send the bare payload.
        return __mix == true ? new JsonData(){
            ["server"] = "game_masterShopListGet",
            ["data"] = _result
        } : _result;
    }

    private JsonData GetChongzhiNoteAddJsonData(string __id, float __cost, bool __mix = false) {
        JsonData _result = new JsonData();
        _result["dbName"] = "temp_chongzhi"; //DB Name
        _result["id"] = __id; //选的列表编号 是那个列表就填那个编号
        _result["dat"] = new JsonData();
        _result["dat"]["paytype"] = "A"; //支付类型
        _result["dat"]["cost"] = __cost; //充值金额
        return __mix == true ? new JsonData(){
            ["server"] = "game_masterShopNoteAdd",
            ["data"] = _result
        } : _result;
    }

    /// <summary>
    /// Same shape as the nuoyi payload plus isApp true, with the oid wrapped in a one-element oids
    /// array.
    /// </summary>
    private JsonData GetWechatPayJsonData(string __oid, bool __mix = false) {
        JsonData _result = new JsonData();
        _result["dbName"] = "temp_chongzhi"; //DB Name
        _result["type"] = "note"; // 充值類型 default : 'user' , 其他請參考DB 關聯表欄位
        _result["oids"] = new JsonData(); //充值單號 陣列可多個
        _result["oids"].Add(__oid);
        _result["isApp"] = true;
        return __mix == true ? new JsonData(){
            ["server"] = "game_wechatPay",
            ["data"] = _result
        } : _result;
    }

    private JsonData GetNuoyiPayJsonData(string __oid, bool __mix = false) {
        JsonData _result = new JsonData();
        _result["dbName"] = "temp_chongzhi"; //DB Name
        _result["type"] = "note"; // 充值類型 default : 'user' , 其他請參考DB 關聯表欄位
        _result["oids"] = new JsonData(); //充值單號 陣列可多個
        _result["oids"].Add(__oid);
        return __mix == true ? new JsonData(){
            ["server"] = "game_nuoyiPay",
            ["data"] = _result
        } : _result;
    }

    /// <summary>
    /// Returns the parsed reply only when code is 0. A nonzero code with error 306 shows its own
    /// alert and yields null; any other nonzero code is passed to MainInit.GetVisibleJson, whose
    /// result is returned. Unparseable text yields null.
    /// </summary>
    private DecodeJson GetVisibleJson(string __jsonDat)
    {
        DecodeJson _json = DecodeJson.begin(__jsonDat);
        if (_json != null)
        {
            if (_json.get<int>("code") != 0)
            {
                if (_json.get<int>("error") == 306)
                {
                    MainInit.Alert("支付太频繁，请稍后再试");
                    return null;
                }
                else
                {
                    return MainInit.GetVisibleJson(__jsonDat);
                }
            }
            return _json;
        }
        return null;
    }
}
