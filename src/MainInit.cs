/*
 * Acts as the app's single scene controller: it boots the session, stacks and swaps UI pages,
 * shows modal overlays and bridges to the Android activity and its map view. Awake stores the one
 * instance in a static field, so the static helpers work only after it has run. Start chains web
 * requests: it reads the static-file version, and on Android then reads the share root before
 * opening the loading page and setting up native parts. Pages live under m_canvas as a stack, with
 * m_beforeCanvas holding pages that are waiting to be destroyed. Alerts, messages and pop bars
 * share m_pageLock and a counted map-touch lock, and each show call is paired with a hide call
 * that releases them.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LitJson;
using System.Globalization;

public class MainInit : MonoBehaviour {
    /// <summary>
    /// level counts nested LockLoading calls. enable is true when no strong lock is held, so
    /// IsLoading reads it inverted.
    /// </summary>
    [Serializable] public struct LoadBarStr { public GameObject target; public bool enable; public int level; }
    [Serializable] public struct PopBarStr { public GameObject target; }
    /// <summary>
    /// action runs when submit is pressed, before the alert hides.
    /// </summary>
    [Serializable] public struct AlertBarStr { public GameObject target; public Text message; public Button submit; [HideInInspector] public Action action; }
    /// <summary>
    /// ok runs action but leaves the box open, so the caller must call MessageHide. cancle closes
    /// it without running action.
    /// </summary>
    [Serializable] public struct MessageBarStr { public GameObject target; public Text message; public Button ok; public Button cancle;[HideInInspector] public Action action; }
    /// <summary>
    /// action runs after the toast's timer hides it. A newer Toast call replaces it.
    /// </summary>
    [Serializable] public struct ToastBarStr { public GameObject target; public Text value;[HideInInspector] public Action action; }
    public RectTransform m_root;
    public LoadBarStr m_loadBar;
    public PopBarStr m_popBar;
    public RectTransform m_canvas;
    public RectTransform m_beforeCanvas;
    public TopNavigation m_topNavigation;
    public BottomNavigation m_bottomNavigation;
    public AlertBarStr m_alert;
    public MessageBarStr m_message;
    public RectTransform m_inputBar;
    public GameObject m_navigationBar;
    public ToastBarStr m_toastBar;
    public Immersive m_immersive;
    private string m_webVersion;           //静态文件版本号
    private string m_webKRoot;             //静态文件kRoot
    private string m_uid;
    private string m_sumGuid;
    private string m_uniond;
    /// <summary>
    /// Counts Escape presses on the root page: the first press shows a toast, and a second press
    /// before the toast ends quits.
    /// </summary>
    private int m_quitCount;
    /// <summary>
    /// The running page fade-in, kept so a new fade or a page removal can stop it.
    /// </summary>
    private Coroutine m_fateAmi;
    /// <summary>
    /// The running toast close timer, kept so a new toast can restart it.
    /// </summary>
    private Coroutine m_toastAmi;
    /// <summary>
    /// Whether the native map is shown. TouchMapEn does nothing while this is false.
    /// </summary>
    private bool m_mapEn;
    /// <summary>
    /// Nesting depth of requests to block map touches. Only the 0 to 1 step and the step back to 0
    /// reach the native side.
    /// </summary>
    private int m_mapTouchLock;
    /// <summary>
    /// True while an alert, message or pop bar is open. It stops Escape from popping pages.
    /// </summary>
    private bool m_pageLock;
    private Youlianghui m_youlianghui;
    private readonly ConcurrentQueue<Action> m_mainActions = new ConcurrentQueue<Action>();   //其他线程交给主线程的事
    /// <summary>
    /// Set in Awake. Every static member reads its state through it.
    /// </summary>
    private static MainInit m_instance;

    // Use this for initialization
    void Awake()
    {
        // Set first so that static helpers called from other components' Start methods find the
        // instance.
        m_instance = this;
        // The uid stays "0" until BeginGame stores the logged-in user, and BuildPostData sends
        // that value.
        m_uid = "0";
        m_sumGuid = "";
        m_uniond = "";
        m_quitCount = 0;
        m_mapEn = false;
        m_pageLock = false;
        m_mapTouchLock = 0;
        m_webVersion = "ixtevia_web_3_1";
        m_webKRoot = "www";
        m_youlianghui = new Youlianghui();
    }

    void Start()
    {
        // Android fetches the version and then the share root before it opens the loading page.
        // Other platforms fetch only the version and start with a fixed session.
        if (Application.platform == RuntimePlatform.Android)
        {
            // This reply becomes m_webVersion, and GetWebSite and every URL built from it depend
            // on it. The next request must wait for it.
            StartCoroutine(HttpLoad.DynGet(GetWebRoot() + "config.chao", (__request) =>
            {
                m_webVersion = __request.downloadHandler.text;
                // GetWebSite now uses the version just loaded, so the share_value file is read
                // from that versioned folder.
                StartCoroutine(HttpLoad.DynGet(GetWebSite() + GetWebTempFile("share_value.chao"), (__request2) =>
                {
                    m_webKRoot = __request2.downloadHandler.text;
                    GameObject obj = LoadCanvas("Loading");
                    Loading _loading = obj.GetComponent<Loading>();
                    // The callback runs once immersive mode knows the status bar height, which the
                    // input helper uses as its base offset.
                    m_immersive.BeginImmersive(true, true, () =>
                    {
                        InputFieldHelperer.SetBaseDisRectHeight(m_immersive.GetStateBarHeight());
                        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                            AndroidJavaObject _unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                            // The SDK init, MapBegin and the navigation bar query run on the
                            // Android UI thread. Their results go back to Unity through
                            // RunOnMainThread, because Unity objects may be used only on the main
                            // thread.
                            _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                            {
                                using (AndroidJavaClass _WXEntry = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity")) {
                                    _WXEntry.CallStatic("Init", _unityActivity, GetAppID());
                                }
                                _unityActivity.Call("SetBackgroundColor", 238, 238, 238, 255);
                                _unityActivity.Call<int>("MapBegin", 0); //初始化
                                bool _hasNavigationBar = _unityActivity.Call<bool>("HasNavigationBar");
                                // The layout change and the loading task run on the next Update,
                                // so that the nav bar state is known before loading starts.
                                RunOnMainThread(() =>
                                {
                                    SetNavagationBarEn(_hasNavigationBar);
                                    _loading.BeginTask();
                                });
                            }));
                        }
                    });
                }));
            }));
        }
        else
        {
            // This path skips the native setup and starts a session at once with fixed ids once
            // the version is known.
            StartCoroutine(HttpLoad.DynGet(GetWebRoot() + "config.chao", (__request) =>
            {
                m_webVersion = __request.downloadHandler.text;
                BeginGame("2", "9ce176e1b837335581e036dfac6d2a76", "2020022949561019");
            }));
        }
        // The button listeners are added synchronously in Start, so they exist before any request
        // returns. Submit releases the page and map locks, runs the caller's action and then hides
        // the alert.
        m_alert.submit.onClick.AddListener(() =>
        {
            m_instance.m_pageLock = false;
            TouchMapEn(true);
            if (m_alert.action != null) { m_alert.action(); }
            m_alert.target.SetActive(false);
        });
        // ok only runs the action. Closing the message is left to MessageHide.
        m_message.ok.onClick.AddListener(() =>
        {
            if (m_message.action != null) { m_message.action(); }
        });
        // cancel releases the same locks as MessageHide and ignores m_message.action.
        m_message.cancle.onClick.AddListener(() =>
        {
            m_instance.m_pageLock = false;
            TouchMapEn(true);
            m_message.target.SetActive(false);
        });
    }

    // Update is called once per frame
    void Update()
    {
        Action _action;
        // Drains everything queued by other threads, including actions queued while draining, so
        // each action runs once on the main thread in FIFO order.
        while (m_mainActions.TryDequeue(out _action)) { _action(); }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // With more than one page, Escape goes back. On the root page it starts the
            // double-press quit.
            if (m_instance.m_canvas.childCount > 1)
            {
                // Back is ignored while a strong loading lock or a modal overlay is active. A weak
                // LockLoading still allows it.
                if (!IsLoading() && !m_pageLock) { GoBack(); }
            }
            else
            {
                // On the first press the toast's 1 s callback resets the count, so a second press
                // must come within that second. For example: press (0 to 1), press 0.5 s later
                // (count is 1) and the app quits.
                if (m_quitCount == 0)
                {
                    Toast("再按1次退出", 1.0f, () =>
                    {
                        m_quitCount = 0;
                    });
                }
                else if (m_quitCount == 1)
                {
                    Application.Quit();
                }
                m_quitCount++;
            }
        }
    }

    /// <summary>
    /// Forwards a marker id to TaskList unchanged.
    /// </summary>
    public void OnMarkerClick(string __id)
    {
        TaskList.OnMarkerClick(__id);
    }

    /// <summary>
    /// Raises the page area, the bottom bar and the toast by the system navigation bar's height
    /// when that bar exists. For example, with a bar of height 96 and a bottom bar of height 120,
    /// the bottom bar spans 96 to 216 and the toast sits at 146. Without the bar it spans 0 to 120
    /// and the toast sits at 50.
    /// </summary>
    void SetNavagationBarEn(bool __en)
    {
        RectTransform navi = m_bottomNavigation.GetComponent<RectTransform>();
        RectTransform rect = m_navigationBar.GetComponent<RectTransform>();
        m_navigationBar.SetActive(__en);
        float naviBarHeight = navi.rect.height;
        if (__en)
        {
            // The toast always sits 50 units above whatever bar is at the bottom.
            m_toastBar.target.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, rect.rect.height + 50.0f);
            m_canvas.offsetMin = new Vector2(0.0f, rect.rect.height);
            navi.offsetMin = new Vector2(0.0f, rect.rect.height);
            navi.offsetMax = new Vector2(0.0f, rect.rect.height + naviBarHeight);
        }
        else
        {
            m_toastBar.target.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 50.0f);
            m_canvas.offsetMin = new Vector2(0.0f, 0.0f);
            navi.offsetMin = new Vector2(0.0f, 0.0f);
            navi.offsetMax = new Vector2(0.0f, naviBarHeight);
        }
    }

    // Unity 的接口只能在主线程调用：Android UI 线程、SDK 线程把这些事交给主线程的下一次 Update
    public static void RunOnMainThread(Action __action)
    {
        // Any thread may call this, because the queue is concurrent. The action runs during a
        // later Update on the main thread.
        m_instance.m_mainActions.Enqueue(__action);
    }

    public static void LoadYoulianghuiSplashAd(string __code, Action<bool> __loadCB)
    {
        // Off Android no ad is loaded, and the callback reports success at once so callers
        // continue as usual.
        if (Application.platform != RuntimePlatform.Android) { __loadCB(true); return; }
        m_instance.m_youlianghui.LoadSplashAd(__code, __loadCB, m_instance);
    }
    public static void LoadYoulianghuiRewardAd(string __code, Action<bool> __loadCB, Action __finishCB, Action __clickCB, bool __reqPost)
    {
        m_instance.m_youlianghui.LoadRewardVideoAd(__code, __loadCB, __finishCB, __clickCB, m_instance, __reqPost);
    }

    /// <summary>
    /// Makes the prefab the only page. Old pages move to m_beforeCanvas and stay visible behind the
    /// new page until its fade-in ends, and then they are destroyed.
    /// </summary>
    public static GameObject LoadCanvas(string __profab)
    {
        // SetParent removes the child at once, so index 0 always points at the next remaining page
        // and the loop ends when none are left.
        while (m_instance.m_canvas.childCount > 0)
        {
            m_instance.m_canvas.GetChild(0).SetParent(m_instance.m_beforeCanvas);
        }
        m_instance.m_topNavigation.Clean();
        // The prefab is loaded by resource path, and that same path is stored as the object's
        // name.
        GameObject res = GameObject.Instantiate(Resources.Load<GameObject>(__profab), m_instance.m_canvas);
        CanvasGroup cg = res.AddComponent<CanvasGroup>();
        cg.alpha = 0.0f;
        // The coroutine runs up to its first yield before this assignment. FateIn's own
        // StopFateAmi therefore stops the previous fade and not this one.
        m_instance.m_fateAmi = m_instance.StartCoroutine(FateIn(cg, () =>
        {
            ClearOtherCanvas();
        }));
        // ReloadCanvas reloads a page by its name, so the name must be the resource path.
        res.name = __profab;
        return res;
    }
    /// <summary>
    /// Stacks a new page over the current ones. Pages below stay fully visible but stop taking
    /// input, the top bar gets a back entry with the given title, and the bottom bar hides.
    /// </summary>
    public static GameObject PushCanvas(string __profab, string __name, Func<GameObject, IEnumerator> __action = null)
    {
        // This assumes that every child has a CanvasGroup. The page methods here add one to each
        // page they create.
        for (int i = 0; i < m_instance.m_canvas.childCount; i++)
        {
            CanvasGroup cg = m_instance.m_canvas.GetChild(i).GetComponent<CanvasGroup>();
            cg.alpha = 1.0f;
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }
        // The optional action is handed to the top navigation's stack together with this page.
        m_instance.m_topNavigation.Push(__action);
        m_instance.m_topNavigation.Show(__name);
        m_instance.m_bottomNavigation.Hide();
        GameObject res = GameObject.Instantiate(Resources.Load<GameObject>(__profab), m_instance.m_canvas);
        CanvasGroup cg2 = res.AddComponent<CanvasGroup>();
        cg2.alpha = 0.0f;
        // The fade also clears m_beforeCanvas, which removes pages left from a LoadCanvas whose
        // fade was cut short.
        m_instance.m_fateAmi = m_instance.StartCoroutine(FateIn(cg2, () =>
        {
            ClearOtherCanvas();
        }));
        res.name = __profab;
        return res;
    }
    /// <summary>
    /// Removes the top page and gives input back to the page under it. It returns that page, or
    /// null when only the root page is left, so the root is never popped.
    /// </summary>
    public static GameObject PopCanvas()
    {
        int count = m_instance.m_canvas.childCount;
        if (count > 1)
        {
            GameObject res = m_instance.m_canvas.GetChild(count - 1).gameObject;
            m_instance.m_topNavigation.Pop(res);
            // Popping from two pages to one returns to the root. The top bar hides, and the bottom
            // bar comes back only if a session exists, meaning m_sumGuid is set.
            if (count == 2)
            {
                m_instance.m_topNavigation.Hide();
                if (m_instance.m_sumGuid != "")
                {
                    m_instance.m_bottomNavigation.Show();
                }
            }
            // The fading page may be the one being destroyed, so its fade is stopped first.
            StopFateAmi();
            GameObject.Destroy(res);
            // Destroy is deferred to the end of the frame, so the removed page still counts and
            // count - 2 is the page below it.
            Component com = m_instance.m_canvas.GetChild(count - 2);
            CanvasGroup cg = com.GetComponent<CanvasGroup>();
            cg.interactable = true;
            cg.blocksRaycasts = true;
            return com.gameObject;
        }
        return null;
    }
    /// <summary>
    /// Rebuilds the top page from its resource path at full opacity with no fade. The navigation
    /// stacks are left unchanged.
    /// </summary>
    public static GameObject ReloadCanvas()
    {
        int count = m_instance.m_canvas.childCount;
        if (count > 0)
        {
            GameObject res = m_instance.m_canvas.GetChild(count - 1).gameObject;
            StopFateAmi();
            GameObject.Destroy(res);
            // res.name can still be read because Destroy only takes effect at the end of the
            // frame.
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>(res.name), m_instance.m_canvas);
            obj.AddComponent<CanvasGroup>().alpha = 1.0f;
            obj.name = res.name;
            return obj;
        }
        return null;
    }
    /// <summary>
    /// Swaps the top page for a new one without changing the stack depth. It pops the old
    /// navigation entry, pushes the new one and shows the page at once without a fade.
    /// </summary>
    public static GameObject ReplaceCanvas(string __profab, string __name, Func<GameObject, IEnumerator> __action = null)
    {
        int count = m_instance.m_canvas.childCount;
        if (count > 0)
        {
            GameObject res = m_instance.m_canvas.GetChild(count - 1).gameObject;
            m_instance.m_topNavigation.Pop(res);
            StopFateAmi();
            GameObject.Destroy(res);
            m_instance.m_topNavigation.Push(__action);
            m_instance.m_topNavigation.Show(__name);
            GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>(__profab), m_instance.m_canvas);
            obj.AddComponent<CanvasGroup>().alpha = 1.0f;
            obj.name = __profab;
            return obj;
        }
        return null;
    }

    public static Color GetMainColor(float __ap = 1.0f)
    {
        return new Color(0.9297f, 0.2275f, 0.0863f, __ap);
    }
    public static string GetWebRoot()
    {
        return "https://www.appserver.example/";
    }
    /// <summary>
    /// Versioned static root. For example, it is root + m_webVersion + "/". Before config.chao
    /// returns, it uses the default version set in Awake.
    /// </summary>
    public static string GetWebSite()
    {
        return GetWebRoot() + m_instance.m_webVersion + "/";
    }
    /// <summary>
    /// The prefix is m_webKRoot, which on Android comes from share_value.chao and elsewhere stays
    /// the Awake default. The current uid is added as parentId.
    /// </summary>
    public static string GetShareUrl()
    {
        return m_instance.m_webKRoot + "FJHB.php?autoPage=index" + "&parentId=" + GetMyGuidID();
    }
    public static string GetAutoPageUrl(string __page)
    {
        return GetWebRoot() + "FJHB.php?autoPage=" + __page;
    }
    public static string GetAutoPageInJumpUrl(string __page)
    {
        return GetWebRoot() + "FJHB.php?autoPageInJump=" + __page;
    }
    /// <summary>
    /// For example, GetPostUrl("x") gives GetWebSite() + "server/post_app.php?webNo=" + GetWebNo()
    /// + "&amp;type=x". GetLoadUrl follows the same pattern with xdir.
    /// </summary>
    public static string GetPostUrl(string __type)
    {
        return GetWebSite() + "server/post_app.php?webNo=" + GetWebNo() + "&type=" + __type;
    }
    public static string GetLoadUrl(string __xdir)
    {
        return GetWebSite() + "server/load_app.php?webNo=" + GetWebNo() + "&xdir=" + __xdir;
    }
    
    /************************** HTTP GET/POST ****************************/
    
    public static WWWForm BuildPostData(JsonData __data)
    {
        WWWForm form = new WWWForm();
        // This writes the session into the caller's JsonData itself as "uid^sumGuid^uniond" and
        // then sends the whole object as one form field. After BeginGame("2", a, b), for example,
        // guid is "2^a^b".
        __data["guid"] = m_instance.m_uid + "^" + m_instance.m_sumGuid + "^" + m_instance.m_uniond;
        form.AddField("postData", __data.ToJson());
        return form;
    }
    /// <summary>
    /// Prefixes the value with one character made from the byte. A byte below 0x80 becomes the
    /// ASCII character with that code. BuildSelect does the same for strings.
    /// </summary>
    public static string BuildWhere(byte __type, object __value)
    {
        return Encoding.UTF8.GetString(new byte[] { __type }) + __value;
    }
    public static string BuildSelect(byte __type, string __value)
    {
        return Encoding.UTF8.GetString(new byte[] { __type }) + __value;
    }
    /// <summary>
    /// Per-site relative paths, such as "temp/" + GetWebNo() + "/share_value.chao". Callers prepend
    /// GetWebSite().
    /// </summary>
    public static string GetWebTempFile(string __file)
    {
        return "temp/" + GetWebNo() + "/" + __file;
    }
    public static string GetWebDataFile(string __file)
    {
        return "data/" + GetWebNo() + "/" + __file;
    }
    public static string GetWebOtherFile(string __file)
    {
        return "other/" + GetWebNo() + "/" + __file;
    }
    public static string GetMyGuidID(){
        return m_instance.m_uid;
    }
    public static string GetWebNo()
    {
        return "000009";
    }
    
    public static string GetAppID() {
        return "YOUR_WECHAT_APP_ID";
    }
    public static string GetAppSecret() {
        return "YOUR_WECHAT_APP_SECRET";
    }
    /// <summary>
    /// Builds the OAuth2 request that exchanges an authorization code for an access token with the
    /// app id and secret. GetUserInfoUrl then uses the returned token and openid.
    /// </summary>
    public static string GetAccessTokenUrl(string __code)
    {
        return "https://api.weixin.qq.com/sns/oauth2/access_token?appid=" + GetAppID() + "&secret=" + GetAppSecret() + "&code=" + __code + "&grant_type=authorization_code";
    }
    public static string GetUserInfoUrl(string __token, string __openID)
    {
        return "https://api.weixin.qq.com/sns/userinfo?access_token=" + __token + "&openid=" + __openID;
    }

    /// <summary>
    /// Returns the decoded reply only when its "code" is 0. A non-zero code shows an alert with the
    /// text for "error" and returns null. A null from DecodeJson.begin returns null with no alert.
    /// </summary>
    public static DecodeJson GetVisibleJson(string __jsonDat)
    {
        DecodeJson decode = DecodeJson.begin(__jsonDat);
        if (decode != null)
        {
            if (decode.get<int>("code") != 0) { MainInit.Alert(MainInit.GetError(decode.get<int>("error"))); }
            else { return decode; }
        }
        return null;
    }
    /// <summary>
    /// True while a strong loading lock is held, not merely while the overlay is visible.
    /// </summary>
    public static bool IsLoading() { return !m_instance.m_loadBar.enable; }
    /// <summary>
    /// __over shows the overlay. __weak keeps enable true, so IsLoading stays false and Escape can
    /// still go back. Each call adds one level, and each needs a matching UnlockLoading.
    /// </summary>
    public static void LockLoading(bool __over = true, bool __weak = false) {
        if (__over) { m_instance.m_loadBar.target.SetActive(true); }
        m_instance.m_loadBar.enable = __weak;
        // Nesting example: two locks give level 2. The first unlock takes it to 1 and the overlay
        // stays. The second takes it to 0 and hides it.
        m_instance.m_loadBar.level++;
    }
    public static void UnlockLoading(bool __force = false) {
        m_instance.m_loadBar.level--;
        // __force clears every level at once. The clamp to 0 also covers extra unlocks that would
        // push the level below zero.
        if(__force || m_instance.m_loadBar.level <= 0) {
            m_instance.m_loadBar.level = 0;
            m_instance.m_loadBar.enable = true;
            m_instance.m_loadBar.target.SetActive(false);
        }
    }
    /// <summary>
    /// Joins one field from each element into "[a,b,c]" with no quotes. An empty array gives "[]".
    /// </summary>
    public static string SingleArraySliceToString(DecodeJson __array, string __name, bool __repeatRemove = false, List<string> __listOut = null)
    {
        // A list passed in lets several calls share one de-duplication set. It gets every value,
        // repeats included.
        List<string> notRepeat = __listOut != null ? __listOut : new List<string>();
        StringBuilder sb = new StringBuilder("[");
        for (int i = 0, count = __array.getCount(); i < count; i++)
        {
            DecodeJson dj = __array.get<DecodeJson>(i);
            string val = dj.get<string>(__name);
            // For example, the values a, b, a with __repeatRemove give "[a,b]". Without it, they
            // give "[a,b,a]".
            if (!__repeatRemove || !notRepeat.Contains(val))
            {
                sb.Append(dj.get<string>(__name) + ",");
            }
            notRepeat.Add(val);
        }
        // This removes the trailing comma. The length check leaves "[" alone when nothing was
        // appended.
        if (sb.Length > 1) { sb.Remove(sb.Length - 1, 1); }
        sb.Append("]");
        return sb.ToString();
    }
    /// <summary>
    /// Counts elements by the value of one field. For example, a, b, a gives {a: 2, b: 1}.
    /// </summary>
    public static Dictionary<string, uint> SingleArrayGroupToCount(DecodeJson __array, string __name)
    {
        Dictionary<string, uint> res = new Dictionary<string, uint>();
        for (int i = 0, count = __array.getCount(); i < count; i++)
        {
            string key = __array.get<DecodeJson>(i).get<string>(__name);
            if (!res.ContainsKey(key)) { res.Add(key, 1); }
            else { res[key]++; }
        }
        return res;
    }
    public static Dictionary<string, float> SingleArrayGroupToCalculate(DecodeJson __array, string __name, string __item)
    {
        Dictionary<string, float> res = new Dictionary<string, float>();
        for (int i = 0, count = __array.getCount(); i < count; i++)
        {
            DecodeJson temp = __array.get<DecodeJson>(i);
            string key = temp.get<string>(__name);
            // The field is parsed with the invariant culture, so "1.5" always uses a dot. For
            // example, rows (x, "1.5") and (x, "2") sum to x: 3.5. Text that is not a number makes
            // float.Parse throw.
            float val = float.Parse(temp.get<string>(__item), CultureInfo.InvariantCulture);
            if (!res.ContainsKey(key)) { res.Add(key, val); }
            else { res[key] += val; }
        }
        return res;
    }
    public static Dictionary<string, DecodeJson> SingleArrayGroupToFat(DecodeJson __array, string __name)
    {
        Dictionary<string, DecodeJson> res = new Dictionary<string, DecodeJson>();
        for (int i = 0, count = __array.getCount(); i < count; i++)
        {
            DecodeJson temp = __array.get<DecodeJson>(i);
            string key = temp.get<string>(__name);
            // Plain assignment means a later element with the same key replaces an earlier one, so
            // the last element wins.
            res[key] = temp;
        }
        return res;
    }
    /// <summary>
    /// Cuts to __maxCount characters and adds "...". For example, "abcdef" with 4 gives "abcd...".
    /// A string at or under the limit comes back unchanged.
    /// </summary>
    public static string FixString(string __in, int __maxCount)
    {
        if (__in.Length > __maxCount)
        {
            return __in.Substring(0, __maxCount) + "...";
        }
        else
        {
            return __in;
        }
    }
    /// <summary>
    /// Moves the object into the pop container and returns its old parent, which the caller must
    /// hand back to HidePopBar. Only the newest pop is visible.
    /// </summary>
    public static Transform ShowPopBar(GameObject __obj)
    {
        Transform parent = __obj.transform.parent;
        Transform pop = m_instance.m_popBar.target.transform;
        __obj.transform.SetParent(pop, false);
        // The first pop locks the page and map touches and shows the container. Later pops only
        // hide the one below them, so the locks are taken once.
        if (pop.childCount == 1)
        {
            TouchMapEn(false);
            m_instance.m_pageLock = true;
            m_instance.m_popBar.target.SetActive(true);
            return parent;
        }
        else
        {
            // childCount - 2 is the previous top, because the new object was just appended last.
            pop.GetChild(pop.childCount - 2).gameObject.SetActive(false);
        }
        return parent;
    }
    /// <summary>
    /// Puts the object back under its old parent. When the container is empty the locks are
    /// released and it hides. Otherwise the new top is shown again.
    /// </summary>
    public static void HidePopBar(GameObject __obj , Transform __parent)
    {
        __obj.transform.SetParent(__parent, false);
        Transform pop = m_instance.m_popBar.target.transform;
        if (pop.childCount == 0)
        {
            TouchMapEn(true);
            m_instance.m_pageLock = false;
            m_instance.m_popBar.target.SetActive(false);
        }
        else
        {
            pop.GetChild(pop.childCount - 1).gameObject.SetActive(true);
        }
    }
    public static Transform GetRoot() { return m_instance.m_root; }
    public static RectTransform InputCanvasGet() { return m_instance.m_inputBar; }
    public static void InputCanvasShow() { m_instance.m_inputBar.gameObject.SetActive(true); }
    public static void InputCanvasHide() { m_instance.m_inputBar.gameObject.SetActive(false); }
    /// <summary>
    /// Blocks the page and map touches until submit is pressed. Only one alert exists, so a second
    /// call replaces the text and action of the first.
    /// </summary>
    public static void Alert(string __message, Action __action = null)
    {
        m_instance.m_pageLock = true;
        TouchMapEn(false);
        m_instance.m_alert.message.text = __message;
        m_instance.m_alert.action = __action;
        m_instance.m_alert.target.SetActive(true);
    }
    /// <summary>
    /// Shows the text for __sec seconds. A new toast replaces the pending action of the old one, so
    /// that action never runs.
    /// </summary>
    public static void Toast(string __message, float __sec, Action __action = null)
    {
        m_instance.m_toastBar.value.text = __message;
        m_instance.m_toastBar.target.SetActive(true);
        m_instance.m_toastBar.action = __action;
        if (m_instance.m_toastAmi != null) { m_instance.StopCoroutine(m_instance.m_toastAmi); }   //新的提示重新计时
        m_instance.m_toastAmi = m_instance.StartCoroutine(ToastClose(__sec));
    }
    /// <summary>
    /// Hides the toast and then runs its action. The quit counter relies on this to reset.
    /// </summary>
    public static IEnumerator ToastClose(float __sec)
    {
        yield return new WaitForSeconds(__sec);
        m_instance.m_toastBar.target.SetActive(false);
        if (m_instance.m_toastBar.action != null) { m_instance.m_toastBar.action(); }
    }
    /// <summary>
    /// Takes the same locks as Alert. The ok button only runs __action, so the caller must end with
    /// MessageHide.
    /// </summary>
    public static void MessageShow(string __message, Action __action = null)
    {
        TouchMapEn(false);
        m_instance.m_pageLock = true;
        m_instance.m_message.message.text = __message;
        m_instance.m_message.action = __action;
        m_instance.m_message.target.SetActive(true);
    }
    public static void MessageHide()
    {
        TouchMapEn(true);
        m_instance.m_pageLock = false;
        m_instance.m_message.target.SetActive(false);
    }
    /// <summary>
    /// Destroys every page and shows the bottom bar tab at __index. The top bar hides because no
    /// stacked page remains.
    /// </summary>
    public static void SwitchTo(int __index)
    {
        for (int i = 0, count = m_instance.m_canvas.childCount; i < count; i++)
        {
            // Looping by index is valid here because Destroy is deferred, so childCount and the
            // indexes stay fixed during the loop.
            GameObject.Destroy(m_instance.m_canvas.GetChild(i).gameObject);
        }
        m_instance.m_topNavigation.Hide();
        m_instance.m_bottomNavigation.Show();
        m_instance.m_bottomNavigation.SwitchTo(__index);
    }
    public static void HasMenu(bool __en)
    {
        m_instance.m_topNavigation.HideMenu(__en);
    }
    public static void GoBack()
    {
        MainInit.PopCanvas();
    }
    /// <summary>
    /// Stores the session ids used by BuildPostData and PopCanvas. A non-empty sumGuid is what lets
    /// PopCanvas show the bottom bar again.
    /// </summary>
    public static void BeginGame(string __uid, string __sumGuid, string __uniond)
    {
        m_instance.m_uid = __uid;
        m_instance.m_sumGuid = __sumGuid;
        m_instance.m_uniond = __uniond;
        m_instance.m_bottomNavigation.Show();
    }
    public static bool PhoneNumberCheck(string __phone)
    {
        // Requires exactly 11 digits that start with 1 followed by 3, 4, 5, 7 or 8. For example,
        // "13800000000" passes, while "16000000000" and a 10-digit number fail.
        return Regex.IsMatch(__phone, @"^1[34578]\d{9}$");
    }
    /// <summary>
    /// Resamples by bilinear reads at normalized coordinates. For a width of 4, columns sample u =
    /// 0, 0.25, 0.5 and 0.75.
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D __source, int __w, int __h)
    {
        Texture2D texture = new Texture2D(__w , __h);
        for (int i = 0; i < texture.height; i++)
        {
            for (int j = 0; j < texture.width; j++)
            {
                Color newColor = __source.GetPixelBilinear((float)j / (float)texture.width, (float)i / (float)texture.height);
                texture.SetPixel(j, i, newColor);
            }
        }
        // Apply uploads the pixels set above. Without it the texture would not show them.
        texture.Apply();
        return texture;
    }
    /// <summary>
    /// Writes the guid as plain text into a fixed file. On other platforms nothing is saved.
    /// </summary>
    public static void SaveMyGuid(string __guid)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string path = Application.persistentDataPath;   //应用私有目录，其他应用读不到
            string file = "cache.ixtevia";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.WriteAllText(path + "/" + file, __guid);
        }
    }
    /// <summary>
    /// Returns the saved guid, or "" when not on Android or when no file has been written yet.
    /// </summary>
    public static string ReadMyGuid()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string path = Application.persistentDataPath;   //应用私有目录，其他应用读不到
            string file = "cache.ixtevia";
            if (Directory.Exists(path) && File.Exists(path + "/" + file))
            {
                return File.ReadAllText(path + "/" + file);
            }
        }
        return "";
    }

    /// <summary>
    /// Acts only on Android and only when the state changes. The flag is updated at once on the
    /// main thread, while Show/Active or Hide/InActive run later on the UI thread.
    /// </summary>
    public static void SetMapActive(bool __active)
    {
        if (Application.platform == RuntimePlatform.Android && m_instance.m_mapEn != __active)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject _unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    AndroidJavaObject _mapHalper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                    _mapHalper.Call(__active ? "Show" : "Hide");
                    _mapHalper.Call(__active ? "Active" : "InActive");
                }));
            }
            m_instance.m_mapEn = __active;
        }
    }
    /// <summary>
    /// Counted like a lock. For example, two overlays give false, false (0 to 1 sends InActive, 1
    /// to 2 does nothing). Then true, true (2 to 1 does nothing, 1 to 0 sends Active).
    /// </summary>
    public static void TouchMapEn(bool __touch)
    {
        if(Application.platform == RuntimePlatform.Android && m_instance.m_mapEn)
        {
            if (__touch)
            {
                m_instance.m_mapTouchLock--;
                // Extra enables are clamped at 0, so an unmatched true cannot leave the count
                // negative.
                if (m_instance.m_mapTouchLock > 0) { return; }
                m_instance.m_mapTouchLock = 0;
            }
            else
            {
                m_instance.m_mapTouchLock++;
                if (m_instance.m_mapTouchLock > 1) { return; }
            }
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                AndroidJavaObject _unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    AndroidJavaObject _mapHalper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                    _mapHalper.Call(__touch ? "Active" : "InActive");
                }));
            }
        }
    }

    /// <summary>
    /// Asks Android's media scanner to index the file at __picdir so that it appears in media
    /// listings. The scan runs on the UI thread.
    /// </summary>
    public static void UpdatePicture(string __picdir)
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject _unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                using (AndroidJavaObject _mediaConnect = new AndroidJavaObject("android.media.MediaScannerConnection", _unityActivity, null)) {
                    string[] s = { __picdir };
                    _mediaConnect.CallStatic("scanFile", _unityActivity, s, null, null);
                }
            }));
        }
    }

    /// <summary>
    /// Destroys the pages parked by LoadCanvas. It runs once a new page has finished fading in.
    /// </summary>
    private static void ClearOtherCanvas()
    {
        for (int i = 0, count = m_instance.m_beforeCanvas.childCount; i < count; i++)
        {
            GameObject.Destroy(m_instance.m_beforeCanvas.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Adds 0.2 alpha per frame. From 0 it goes 0.2, 0.4, 0.6, 0.8, 1.0, so about 5 frames, and
    /// then it snaps to exactly 1 and runs __cb.
    /// </summary>
    private static IEnumerator FateIn(CanvasGroup __canvasGroup, Action __cb = null)
    {
        // This runs before m_fateAmi is set to this coroutine, so it stops the previous fade, and
        // that fade's callback never runs.
        StopFateAmi();
        while (__canvasGroup.alpha < 0.95f)
        {
            yield return new WaitForEndOfFrame();
            __canvasGroup.alpha += 0.2f;
        }
        __canvasGroup.alpha = 1.0f;
        if (__cb != null) { __cb(); }
    }
    /// <summary>
    /// Stops the current fade and clears the handle, so a later call has nothing to stop.
    /// </summary>
    private static void StopFateAmi()
    {
        if (m_instance.m_fateAmi != null)
        {
            m_instance.StopCoroutine(m_instance.m_fateAmi);
            m_instance.m_fateAmi = null;
        }
    }

    /// <summary>
    /// Maps server error codes to user-facing messages. Any code not listed gets the final default
    /// text.
    /// </summary>
    private static string GetError(int __code)
    {
        switch (__code)
        {
            case 101:
                return "重复注册";
            case 102:
                return "上传文件存在";
            case 201:
                return "该用户被封停";
            case 202:
                return "该用户没有权限";
            case 203:
                return "该用户非微信用户";
            case 301:
                return "无数据";
            case 302:
                return "上传文件已满";
            case 303:
                return "无需支付";
            case 304:
                return "支付已失效";
            case 305:
                return "支付错误";
            case 306:
                return "已售罄";
            case 307:
                return "放款失败";
            case 401:
                return "操作错误";
            case 402:
                return "系统繁忙，请稍后";
            case 403:
                return "参数错误";
            case 404:
                return "服务器紧急维护中";
            case 405:
                return "服务器维护中";
            default:
                return "未知错误";
        }
    }
}
