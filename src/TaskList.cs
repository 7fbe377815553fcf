/*
 * Runs a map screen of hongbao tasks. Start sends one batched post to game_mixPost, and the
 * replies come back in the same order as the five sub-requests: public text, task list, user,
 * version and mask. Each reply feeds the scrolling notice bar, the map markers, user setup or the
 * version check. Markers live in the static m_list, which the request count keeps toward ten, and
 * are topped up after a task box reports a change. On Android, map-helper calls run through
 * runOnUiThread, and their results come back through MainInit.RunOnMainThread before they touch
 * Unity objects or m_list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using LitJson;

public class TaskList : MonoBehaviour
{
    /// <summary>
    /// Popup panel data. preParent holds whatever ShowPopBar returned, so the close and submit
    /// handlers can pass it back to HidePopBar.
    /// </summary>
    [System.Serializable]
    public struct CargoStr
    {
        public GameObject target;
        public Text detail;
        public ToolsEx tools;
        public Button submit;
        public Button close;
        [HideInInspector] public Transform preParent;
    }

    [System.Serializable]
    public struct CityStr
    {
        public Text name;
        public GameObject mark;
        public Button submit;
        /// <summary>
        /// Set by SetCity from the user's is_vip field; mark is shown only when this is false.
        /// </summary>
        [HideInInspector] public bool vip;
    }

    [System.Serializable]
    public struct TextBarStr
    {
        public RectTransform transform;
        public RectTransform canvas;
        public Text text;
        /// <summary>
        /// Pixels added to the canvas x position on every Update call, so the speed depends on
        /// frame rate; its sign picks the scroll direction.
        /// </summary>
        public float step;
    }

    /// <summary>
    /// One task on the map. id is the server row id and is used to exclude loaded rows and to find
    /// removed ones. marker is the string the map helper returns on Android and stays null on other
    /// platforms. aType picks the icon.
    /// </summary>
    public struct HongbaoStr
    {
        public string id;
        public string marker;
        public string aType;
    }

    public ToolsEx m_tools;
    public TextBarStr m_textBar;
    public Button m_sender;
    public Button m_myProxyTask;
    public Button m_myTask;
    public CargoStr m_cargo1;
    public CargoStr m_cargo2;
    public CityStr m_city;
    public Texture[] m_hongBaoIcon;

    /// <summary>
    /// Set in Awake so the static OnMarkerClick can reach instance callbacks such as TaskBoxBack.
    /// </summary>
    private static TaskList m_instance = null;
    /// <summary>
    /// These statics outlive any one instance. m_cargoFirstIn makes the invite popup open once per
    /// run, and m_mapFirstIn makes the circle and click callback get set up once.
    /// </summary>
    private static bool m_cargoFirstIn = true;
    private static bool m_mapFirstIn = true;
    /// <summary>
    /// True while a pushed canvas is open; OnMarkerClick ignores clicks until a back callback
    /// clears it.
    /// </summary>
    private static bool m_mapIgnore = false;
    private static List<HongbaoStr> m_list = new List<HongbaoStr>();

    private void Awake()
    {
        m_instance = this;
    }

    private void Start()
    {
        // Each helper called with true wraps its request as {server, data}. Reply datas[i] matches
        // the i-th Add: for example, datas[2] is the user list and datas[4] is the mask, and both
        // go to AnalysisBeginJobData.
        JsonData temp = new JsonData();
        temp["serverDatas"] = new JsonData();
        temp["serverDatas"].Add(GetPublicTextJsonData(true));
        // Asks for ten markers minus those already held. With 3 in m_list the count is 7 and those
        // 3 ids are passed through the where clause.
        temp["serverDatas"].Add(GetTaskListJsonData(10 - m_list.Count, true));
        temp["serverDatas"].Add(GetMineJsonData(true));
        temp["serverDatas"].Add(GetVersionJsonData(true));
        temp["serverDatas"].Add(GetMaskJsonData(true));
        // The loading lock set here blocks LoadMoreMarker until the callback unlocks it. A null
        // visible reply skips all parsing, but the lock is still released.
        MainInit.LockLoading(true, false); StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(temp), (UnityWebRequest request) =>
        {
            MainInit.UnlockLoading(false);
            DecodeJson visibleJson = MainInit.GetVisibleJson(request.downloadHandler.text);
            if(null != visibleJson)
            {
                DecodeJson datas = visibleJson.get<DecodeJson>("datas");
                AnalysisPublicText(datas.get<DecodeJson>(0));
                AnalysisBeginJobData(datas.get<DecodeJson>(2), datas.get<DecodeJson>(4));
                AnalysisMarkersData(datas.get<DecodeJson>(1));
                AnalysisVersion(datas.get<DecodeJson>(3));
            }
        }));
        
        // The sender, proxy-sender and manage buttons share one pattern: they block marker clicks
        // and map touch, then push a canvas whose back callback restores both.
        m_sender.onClick.AddListener(delegate ()
        {
            m_mapIgnore = true;
            MainInit.TouchMapEn(false);
            MainInit.PushCanvas("TaskSender", "发红包", TaskSenderBack);
        });

        m_myProxyTask.onClick.AddListener(delegate ()
        {
            m_mapIgnore = true;
            MainInit.TouchMapEn(false);
            MainInit.PushCanvas("TaskProxySender", "代发红包", TaskProxySenderBack);
        });

        m_myTask.onClick.AddListener(delegate ()
        {
            m_mapIgnore = true;
            MainInit.TouchMapEn(false);
            MainInit.PushCanvas("TaskManage", "我的发布", TaskManageBack);
        });

        m_city.submit.onClick.AddListener(delegate ()
        {
            MainInit.SwitchTo(3);
        });

        // Closing a cargo popup both hides it and hands the saved parent back to HidePopBar.
        m_cargo1.close.onClick.AddListener(delegate ()
        {
            m_cargo1.target.SetActive(false);
            MainInit.HidePopBar(m_cargo1.target, m_cargo1.preParent);
        });

        m_cargo2.close.onClick.AddListener(delegate ()
        {
            m_cargo2.target.SetActive(false);
            MainInit.HidePopBar(m_cargo2.target, m_cargo2.preParent);
        });

        // Submit on the first cargo popup also closes it before switching views.
        m_cargo1.submit.onClick.AddListener(delegate ()
        {
            m_cargo1.target.SetActive(false);
            MainInit.HidePopBar(m_cargo1.target, m_cargo1.preParent);
            MainInit.SwitchTo(1);
        });
    }

    private void Update()
    {
        Vector2 pos = m_textBar.canvas.anchoredPosition;
        // Moves the notice canvas one step per frame; RollTextBar wraps it when it leaves the bar.
        RollTextBar(pos.x + m_textBar.step);
    }

    /// <summary>
    /// Matches the clicked marker string against m_list and opens the box for the first hit. An
    /// unknown id, or a click while m_mapIgnore is set, does nothing.
    /// </summary>
    public static void OnMarkerClick(string __id)
    {
        if(m_mapIgnore) { return; }
        foreach(HongbaoStr data in m_list)
        {
            if(__id == data.marker)
            {
                m_mapIgnore = true;
                MainInit.TouchMapEn(false);
                // Setting m_mapIgnore before pushing stops repeated marker clicks from stacking
                // boxes; TaskBoxBack clears it.
                MainInit.PushCanvas("TaskBox", "红包详情", m_instance.TaskBoxBack).GetComponent<TaskBox>().SetId(data.id);
                break;
            }
        }
    }

    /// <summary>
    /// Reparents the given transform under MainInit's root.
    /// </summary>
    public void PopInput(Transform __input)
    {
        __input.SetParent(MainInit.GetRoot());
    }

    private void SetCity(bool __isVip)
    {
        // The placeholder text stays on non-Android platforms or until the Android callback
        // replaces it.
        m_city.name.text = "未知城主";
        if(Application.platform == RuntimePlatform.Android)
        {
            using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject _unityActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                // GetCity is called on the Android UI thread, and the Text is written back on
                // Unity's main thread, because Unity UI objects must not be touched from other
                // threads.
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    AndroidJavaObject _mapHelper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                    string _city = _mapHelper.Call<string>("GetCity");
                    MainInit.RunOnMainThread(() => m_city.name.text = _city + "城主");
                }));
            }
        }
        m_city.vip = __isVip;
        m_city.mark.SetActive(!__isVip);
    }

    /// <summary>
    /// Wraps the notice canvas between min and max. For example, with a canvas 300 wide and a bar
    /// 500 wide, a leftward step that takes x below -300 jumps it to 500, so the text re-enters
    /// from the right. Passing the result of a rightward step above 500 jumps it to -300.
    /// </summary>
    private void RollTextBar(float __posX)
    {
        float min = -m_textBar.canvas.rect.width;
        float max = m_textBar.transform.rect.width;
        if(__posX < min) { __posX = max; }
        else if(__posX > max) { __posX = min; }
        Vector2 pos = m_textBar.canvas.anchoredPosition;
        pos.x = __posX;
        m_textBar.canvas.anchoredPosition = pos;
    }

    private void LoadMoreMarker()
    {
        // Skipped while any loading lock is held, which prevents overlapping list requests.
        if(!MainInit.IsLoading())
        {
            // Posts the bare, unwrapped request straight to game_masterShopListGet, so the reply
            // is the list object itself rather than a datas array.
            JsonData temp = GetTaskListJsonData(10 - m_list.Count);
            MainInit.LockLoading(true, false); StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"), MainInit.BuildPostData(temp), (UnityWebRequest request) =>
            {
                MainInit.UnlockLoading(false);
                DecodeJson visibleJson = MainInit.GetVisibleJson(request.downloadHandler.text);
                if(null != visibleJson)
                {
                    AnalysisMarkersData(visibleJson);
                }
            }));
        }
    }

    /// <summary>
    /// Reads the list field of a task-list reply. It is called with datas[1] from Start and with
    /// the whole reply from LoadMoreMarker. On Android it places map markers; elsewhere it stores
    /// only id and aType.
    /// </summary>
    private void AnalysisMarkersData(DecodeJson __listData)
    {
        DecodeJson _list = __listData.get<DecodeJson>("list");
        if(Application.platform == RuntimePlatform.Android)
        {
            // Icons are encoded here on the main thread; the runnable hands each new marker back to it for m_list.
            List<byte[]> _icons = new List<byte[]>();
            for(int i = 0; i < _list.getCount(); ++i)
            {
                _icons.Add(GetHongbaoByte(_list.get<DecodeJson>(i).get<string>("a_type")));
            }
            using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject _unityActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    AndroidJavaObject _mapHelper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                    // The first batch also sets up the location circle and the marker click
                    // callback; later batches skip both.
                    if(m_mapFirstIn)
                    {
                        _mapHelper.Call("SetCircleInLocation", new object[] { 5000d, 0x33FF0000, 0x55FFFFFF, 1f, 1 });
                        _unityActivity.Call("SetMarkerClickCallBack", new object[] { "Main Camera", "OnMarkerClick" });
                    }
                    m_mapFirstIn = false;
                    _mapHelper.Call<bool>("ToLocation", new object[] { 12 });
                    for(int i = 0; i < _list.getCount(); ++i)
                    {
                        DecodeJson data = _list.get<DecodeJson>(i);
                        // temp is declared inside the loop, so each RunOnMainThread closure adds
                        // its own copy of the struct.
                        HongbaoStr temp = new HongbaoStr();
                        string aType = data.get<string>("a_type");
                        temp.id = data.get<string>("id");
                        temp.aType = aType;
                        temp.marker = _mapHelper.Call<string>("AddMarkerInLocationRand", new object[]
                        {
                        _icons[i],
                        60,
                        60,
                        0.5f,
                        0.96f,
                        false,
                        1f,
                        0f,
                        2000,
                        2,
                        4800d
                        });
                        MainInit.RunOnMainThread(() => m_list.Add(temp));
                    }
                }));
            }

        }
        else
        {
            // Without the map, entries are added straight away and their marker stays null.
            for(int i = 0; i < _list.getCount(); ++i)
            {
                DecodeJson data = _list.get<DecodeJson>(i);
                HongbaoStr temp = new HongbaoStr();
                temp.id = data.get<string>("id");
                temp.aType = data.get<string>("a_type");
                m_list.Add(temp);
            }
        }
    }

    /// <summary>
    /// Runs only when the user list has a row. It sends a batch of edits without a callback, then
    /// sets the city, fills the invite text from the first mask row and opens the popup on first
    /// entry.
    /// </summary>
    private void AnalysisBeginJobData(DecodeJson __userData, DecodeJson __maskData)
    {
        DecodeJson userList = __userData.get<DecodeJson>("list");
        if(userList.getCount() > 0)
        {
            DecodeJson user = userList.get<DecodeJson>(0);
            JsonData temp = new JsonData();
            temp["serverDatas"] = new JsonData();
            temp["serverDatas"].Add(GetHeadReBuildJsonData(true));
            temp["serverDatas"].Add(GetAddActiveJsonData(true));
            temp["serverDatas"].Add(GetTaskVerifyEditJsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit1JsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit2JsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit3JsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit4JsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit5JsonData(true));
            temp["serverDatas"].Add(GetLetterNoteEdit6JsonData(true));
            string _parentWillGuidID = user.get<string>("parent_guid_id_will");
            // Adds the parent edit only when a pending parent exists ("0" means none) and no
            // parent is set yet. A pending value of 42 with a current value of "0" writes 42 into
            // parent_guid_id.
            if(_parentWillGuidID != "0" && user.get<string>("parent_guid_id") == "0")
            {
                temp["serverDatas"].Add(GetMineEditJsonData(_parentWillGuidID, true));
            }
            temp["ignore"] = "Y";
            // A null callback together with ignore "Y" makes this a fire-and-forget post: nothing
            // is parsed and no loading lock is taken.
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(temp), null));
            SetCity(("Y" == user.get<string>("is_vip")));
            DecodeJson visibleMask = __maskData.get<DecodeJson>("list").get<DecodeJson>(0);
            m_cargo1.detail.text = "每邀请一名好友进入平台，奖励" + visibleMask.get<string>("arg_1") + "元";
            if(m_cargoFirstIn)
            {
                m_cargo1.target.SetActive(true);
                m_cargo1.preParent = MainInit.ShowPopBar(m_cargo1.target);
                // The popup and its text change this frame, so Resize waits for the frame to end
                // before its AutoHeight calls.
                StartCoroutine(Resize());
                m_cargoFirstIn = false;
            }
        }
    }

    private void AnalysisPublicText(DecodeJson __data)
    {
        string content = "公告:" + __data.get<string>("text");
        m_textBar.text.text = content;
        // Widens the canvas to one font size per character plus one. Twenty characters at font
        // size 24 gives 504.
        m_textBar.canvas.sizeDelta = new Vector2((content.Length + 1) * m_textBar.text.fontSize, m_textBar.canvas.sizeDelta.y);
        // Starting just below min makes RollTextBar wrap the canvas to the bar's right edge.
        RollTextBar(-m_textBar.canvas.rect.width - 1);
    }

    private void AnalysisVersion(DecodeJson __data)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            string inService = __data.get<string>("text");
            // Any returned text that differs from the built-in string triggers the prompt; the
            // confirm delegate opens the download page through the Android plugin.
            if(!inService.Equals("1.0.3"))
            {
                MainInit.MessageShow("检测到新版本V" + inService + "，请尽快更新体验。", delegate ()
                {
                    using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        AndroidJavaObject _unityActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                        _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                        {
                            using(AndroidJavaClass pluginClass = new AndroidJavaClass("com.ixtevia.opensomehot.HotTask"))
                            {
                                pluginClass.CallStatic("OpenWeb", _unityActivity, "http://www.hongbao-app.example/FJHB.php?autoPageInJump=download");
                            }
                        }));
                    }
                });
            }
        }
    }

    /// <summary>
    /// Back callback for the sender canvas. It re-enables marker clicks and map touch. If the page
    /// set its flush mark, it waits until the end of the frame and then reloads the canvas.
    /// </summary>
    IEnumerator TaskSenderBack(GameObject __obj)
    {
        m_mapIgnore = false;
        MainInit.TouchMapEn(true);
        if(__obj.GetComponent<TaskSender>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    public IEnumerator TaskProxySenderBack(GameObject __obj)
    {
        m_mapIgnore = false;
        MainInit.TouchMapEn(true);
        if(__obj.GetComponent<TaskProxySender>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    /// <summary>
    /// GetFlushMark returns "0" when nothing changed; otherwise it returns the id of the task to
    /// drop.
    /// </summary>
    IEnumerator TaskBoxBack(GameObject __obj)
    {
        m_mapIgnore = false;
        MainInit.TouchMapEn(true);
        TaskBox page = __obj.GetComponent<TaskBox>();
        string _id = page.GetFlushMark();
        if(_id != "0")
        {
            yield return new WaitForEndOfFrame();
            if(Application.platform == RuntimePlatform.Android)
            {
                using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    AndroidJavaObject _unityActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    for(int i = 0; i < m_list.Count; ++i)
                    {
                        if(_id == m_list[i].id)
                        {
                            // The marker string is copied before RemoveAt, because the runnable
                            // runs later on the Android UI thread.
                            string _marker = m_list[i].marker;
                            _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                            {
                                AndroidJavaObject _mapHelper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
                                _mapHelper.Call("RemoveMarker", _marker);
                            }));
                            m_list.RemoveAt(i);
                            // After the entry is removed the list holds fewer than ten, so
                            // LoadMoreMarker asks for the shortfall with the remaining ids
                            // excluded.
                            LoadMoreMarker();
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Back callback for the manage canvas, with the same restore-and-reload steps as the sender
    /// callbacks.
    /// </summary>
    IEnumerator TaskManageBack(GameObject __obj)
    {
        m_mapIgnore = false;
        MainInit.TouchMapEn(true);
        if(__obj.GetComponent<TaskManage>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    /// <summary>
    /// Waits for the end of the frame so that text and activation changes made this frame are in
    /// place before the three AutoHeight calls.
    /// </summary>
    IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
        m_cargo1.tools.AutoHeight();
        m_cargo2.tools.AutoHeight();
        m_tools.AutoHeight();
    }

    /// <summary>
    /// Returns the bare path request, or wraps it with its server name when __mix is true, as
    /// Start's batch needs. The other Get helpers follow the same rule.
    /// </summary>
    private JsonData GetPublicTextJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["path"] = "../" + MainInit.GetWebTempFile("public_value.chao");
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_fileGet",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetVersionJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["path"] = "../" + MainInit.GetWebTempFile("version_android_value.chao");
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_fileGet",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// When __count is zero, no count is sent and the where clause is set to id "0" instead. This
    /// happens when m_list already holds ten. Rows are ordered by id descending, page 0.
    /// </summary>
    private JsonData GetTaskListJsonData(int __count, bool __mix = false)
    {
        JsonData root = new JsonData();
        root["force"] = true;
        root["where"] = new JsonData();
        if(0 != __count)
        {
            root["count"] = __count;
            if(m_list.Count > 0)
            {
                JsonData noWhereIdValue = new JsonData();
                for(int i = 0; i < m_list.Count; ++i)
                {
                    noWhereIdValue.Add(m_list[i].id);
                }
                // The held ids are serialized as a JSON array, for example ["12","15"], and passed
                // to BuildWhere.
                root["where"]["id"] = MainInit.BuildWhere(4, noWhereIdValue.ToJson());
            }
        }
        else
        {
            root["where"]["id"] = MainInit.BuildWhere(1, "0");
        }
        root["where"]["is_up"] = MainInit.BuildWhere(1, "Y");
        root["order"] = "id DESC";
        root["dbName"] = "temp_task";
        root["page"] = 0;
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopListGet",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetHeadReBuildJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["_block"] = "";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_headReBuild",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// Edits the current user's row, setting parent_guid_id to the given pending id.
    /// </summary>
    private JsonData GetMineEditJsonData(string __parentWillGuidID, bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "data";
        root["where"] = new JsonData();
        root["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["dat"] = new JsonData();
        root["dat"]["parent_guid_id"] = __parentWillGuidID;
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_userEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetAddActiveJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_active";
        root["id"] = 1;
        root["dat"] = new JsonData();
        root["dat"]["paytype"] = "A";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteAdd",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["page"] = 0;
        root["count"] = 1;
        root["admin"] = true;
        root["where"] = new JsonData();
        root["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_userListGet",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// The six letter-edit helpers differ only in temp_letter_id and lid. Each targets the current
    /// user's temp_letter rows with o_state A, sets them to C and sends its lid. Here both values
    /// are 1.
    /// </summary>
    private JsonData GetLetterNoteEdit1JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "1");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "1";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetLetterNoteEdit2JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "5");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "6";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetLetterNoteEdit3JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "7");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "14";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetLetterNoteEdit4JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "10");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "12";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetLetterNoteEdit5JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "12");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "13";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    private JsonData GetLetterNoteEdit6JsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["dbName"] = "temp_letter";
        root["where"] = new JsonData();
        root["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["temp_letter_id"] = MainInit.BuildWhere(1, "6");
        root["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "C";
        root["dat"]["lid"] = "7";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// Sets the user's temp_task rows with o_state C to D when their create_time is below a cutoff.
    /// </summary>
    private JsonData GetTaskVerifyEditJsonData(bool __mix = false)
    {
        System.DateTime startTime = new System.DateTime(1970, 1, 1, 8, 0, 0);
        // Counts whole seconds from startTime to the local clock, then subtracts 21600. The result
        // goes to BuildWhere as a string, so a cutoff of 1000 becomes "<1000".
        int now = System.Convert.ToInt32((System.DateTime.Now - startTime).TotalSeconds) - 21600;
        JsonData root = new JsonData();
        root["dbName"] = "temp_task";
        root["admin"] = true;
        root["dat"] = new JsonData();
        root["dat"]["o_state"] = "D";
        root["where"] = new JsonData();
        root["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        root["where"]["create_time"] = MainInit.BuildWhere(5, "<" + now);
        root["where"]["o_state"] = MainInit.BuildWhere(1, "C");
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// Requests the temp_mast row with id 1; AnalysisBeginJobData reads arg_1 from its first list
    /// entry.
    /// </summary>
    private JsonData GetMaskJsonData(bool __mix = false)
    {
        JsonData root = new JsonData();
        root["page"] = 0;
        root["where"] = new JsonData();
        root["where"]["id"] = MainInit.BuildWhere(1, "1");
        root["dbName"] = "temp_mast";
        if(__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopListGet",
                ["data"] = root
            };
        }
        return root;
    }

    /// <summary>
    /// Maps a_type A, B or C to m_hongBaoIcon index 0, 1 or 2 and PNG-encodes that texture. Any
    /// other value returns null.
    /// </summary>
    private byte[] GetHongbaoByte(string __aType)
    {
        switch(__aType)
        {
            case "A":
                return (m_hongBaoIcon[0] as Texture2D).EncodeToPNG();
            case "B":
                return (m_hongBaoIcon[1] as Texture2D).EncodeToPNG();
            case "C":
                return (m_hongBaoIcon[2] as Texture2D).EncodeToPNG();
        }
        return null;
    }
}
