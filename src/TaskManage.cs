/*
 * Shows the current user's own red-packet tasks as a list that loads more as you scroll. Each row
 * can add more packets, be taken down, open submissions for review, or open the task details.
 * Start sends one batched request for the user's balance and the first page of tasks. Each page of
 * tasks then sends a second batched request for per-task note counts before its rows are built.
 * m_itemList.page and kpage form the paging cursor sent with every list request. Requests are
 * wrapped in MainInit.LockLoading/UnlockLoading, and most actions first check IsLoading so that
 * two requests do not overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;
using UnityEngine.Networking;
using System.Globalization;

public class TaskManage : MonoBehaviour {
    /// <summary>
    /// The popup for adding packets. The row's add callback sets tid and cost. preParent holds what
    /// ShowPopBar returned, and it is handed back to HidePopBar so the popup goes back where it
    /// came from.
    /// </summary>
    [Serializable]
    public struct InputBarStr
    {
        public GameObject target;
        public Button close;
        public Button submit;
        public InputField input;
        [HideInInspector]
        public string tid;
        [HideInInspector]
        public float cost;
        [HideInInspector]
        public Transform preParent;
    }
    /// <summary>
    /// page and kpage are the paging cursor, and loadCount is the page size. kpage counts the rows
    /// already loaded into the current page. With loadCount 10, a 10-row reply moves to page 1 with
    /// kpage 0. A following 4-row reply leaves page 1 with kpage 4, so the next request asks for
    /// page 1 at offset 4.
    /// </summary>
    [Serializable]
    public struct ItemListStr {
        public RectTransform transform;
        public int page;
        public int kpage;
        public int loadCount;
    }
    public Button m_sender;
    public ItemListStr m_itemList;
    public ScrollRect m_scrollRect;
    public InputBarStr m_add;
    /// <summary>
    /// Lets Update start a scroll load. ScrollToBottom clears it for five seconds so the load is
    /// not started again every frame.
    /// </summary>
    private bool m_scrollBottomEn;
    /// <summary>
    /// Task-coin balance from the user record. It stays 0 until that reply is parsed, so any add
    /// attempted earlier fails the balance check.
    /// </summary>
    private float m_money;
    /// <summary>
    /// Returned by GetFlushMark. In this class only Awake assigns it.
    /// </summary>
    private bool m_flushMark;

    private void Awake()
    {
        m_scrollBottomEn = true;
        m_money = 0;
        m_flushMark = false;
    }

    // Use this for initialization
    void Start () {
        // TaskSenderBack runs when the sender screen hands back its object, and it reloads this
        // screen if anything changed.
        m_sender.onClick.AddListener(delegate ()
        {
            MainInit.PushCanvas("TaskSender", "发红包", TaskSenderBack);
        });
        // 请求编辑点
        JsonData jsonSend = new JsonData();
        // game_mixPost runs several requests at once. Each entry is a {server, data} pair built by
        // a builder called with __mix true. The reply's "datas" array is read by position, so the
        // order of these Add calls must match indices 0 and 1 in the callback.
        jsonSend["serverDatas"] = new JsonData(); // 请求多个
        jsonSend["serverDatas"].Add(GetMineJsonData(true));
        jsonSend["serverDatas"].Add(GetTaskListJsonData(true));
        // Unlocking comes first in the callback, before parsing, so the lock is released even when
        // the reply is not usable.
        MainInit.LockLoading(true);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
        {
            // 解锁
            MainInit.UnlockLoading();
            // A null result means nothing is parsed and the screen stays as it is.
            var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (json != null)
            {
                DecodeJson datas = json.get<DecodeJson>("datas");
                AnalysisMineData(datas.get<DecodeJson>(0));
                AnalysisTaskList(datas.get<DecodeJson>(1));
            }
        }));

        // Closing hides the popup and returns it to the parent it had before it was shown.
        m_add.close.onClick.AddListener(delegate() {
            m_add.target.SetActive(false);
            MainInit.HidePopBar(m_add.target, m_add.preParent);
        });
        m_add.submit.onClick.AddListener(AddTaskCount);
	}
	
	// Update is called once per frame
	void Update () {
        // a is the scroll range, meaning how much taller the content is than the viewport. A load
        // starts only when content is taller than the viewport and the anchored y is more than 50
        // past that range. Example: content 1200 and viewport 800 give a = 400, so a load fires
        // once y goes above 450.
        float a = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
        if (a < m_scrollRect.content.anchoredPosition.y - 50 && a > 0 && m_scrollBottomEn)
        {
            StartCoroutine(ScrollToBottom());
        }
    }

    public bool GetFlushMark()
    {
        return m_flushMark;
    }

    /// <summary>
    /// Asks for confirmation, then sends an edit that sets is_up to "N" for the task, which takes
    /// it down rather than deleting the record. On success the whole canvas reloads. The confirm
    /// box closes as soon as the request starts, without waiting for the reply.
    /// </summary>
    private void DeleteTask(string __id)
    {
        if (!MainInit.IsLoading())
        {
            MainInit.MessageShow("是否确定删除红包，该红包将被下架，且无法恢复？", delegate() {
                JsonData jsonSend = GetTaskListEdit(__id);
                MainInit.LockLoading(true);
                this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopEdit"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
                {
                    // 解锁
                    MainInit.UnlockLoading();
                    var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                    if (json != null)
                    {
                        MainInit.ReloadCanvas();
                    }
                }));
                MainInit.MessageHide();
            });
        }
    }

    /// <summary>
    /// Checks the count and the balance, asks for confirmation, then adds packets. Input "abc", "0"
    /// or "-3" gives the empty-count alert. With unit cost 0.5 and count 30 the total is 15. If the
    /// balance is 12, the alert offers the recharge screen instead.
    /// </summary>
    private void AddTaskCount()
    {
        if (!MainInit.IsLoading())
        {
            int _count = 0;
            if (!int.TryParse(m_add.input.text, out _count) || _count <= 0)
            {
                MainInit.Alert("追加数量不能为空");
                return;
            }
            float _cost = m_add.cost * _count;
            if (_cost > m_money)
            {
                MainInit.Alert("您当前的任务币不足", delegate() {
                    MainInit.PushCanvas("Chongzhi", "任务币充值");
                });
                return;
            }
            // N2 shows the total with two decimals, so 15 appears as 15.00.
            MainInit.MessageShow("是否确定追加" + _count + "个红包？这将消耗" + string.Format("{0:N2}", _cost) + "个任务币。", delegate()
            {
                // m_add.tid is read when the user confirms, so it is the task last chosen by a
                // row's add button.
                JsonData jsonSend = GetTaskNoteAddJsonData(m_add.tid, _count);
                MainInit.LockLoading(true);
                this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
                {
                    // 解锁
                    MainInit.UnlockLoading();
                    var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                    if (json != null)
                    {
                        AnalysisTaskNoteAdd(json);
                    }
                }));
                MainInit.MessageHide();
            });
        }
    }

    /// <summary>
    /// Passed to PushCanvas for the review screen. If that screen reports a change, this waits
    /// until the end of the frame and then reloads this canvas.
    /// </summary>
    IEnumerator TaskVerifyBack(GameObject __obj)
    {
        if(__obj.GetComponent<TaskVerify>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    IEnumerator TaskSenderBack(GameObject __obj)
    {
        if (__obj.GetComponent<TaskSender>().GetFlushMark())
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    /// <summary>
    /// The detail screen's mark is a string, and any value other than "0" (including null) causes a
    /// reload.
    /// </summary>
    IEnumerator TaskBoxBack(GameObject __obj)
    {
        if (__obj.GetComponent<TaskBox>().GetFlushMark() != "0")
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }

    /// <summary>
    /// Loads the next page with the current cursor and appends rows through AnalysisTaskList. The
    /// five-second cooldown applies even when nothing was sent because another request was still
    /// loading.
    /// </summary>
    IEnumerator ScrollToBottom()
    {
        // 防止不停的被调用
        m_scrollBottomEn = false;
        if (!MainInit.IsLoading())
        {
            JsonData jsonSend = GetTaskListJsonData();
            MainInit.LockLoading(true);
            this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
            {
                // 解锁
                MainInit.UnlockLoading();
                var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (json != null)
                {
                    AnalysisTaskList(json);
                }
            }));
        }
        yield return new WaitForSeconds(5);
        // 允许再次加载
        m_scrollBottomEn = true;

    }

    /// <summary>
    /// The reply body is not read. Any usable reply closes the popup, shows success and reloads the
    /// screen, which also refreshes the balance.
    /// </summary>
    private void AnalysisTaskNoteAdd(DecodeJson __data)
    {
        m_add.target.SetActive(false);
        MainInit.HidePopBar(m_add.target, m_add.preParent);
        MainInit.Alert("追加成功");
        MainInit.ReloadCanvas();
    }

    /// <summary>
    /// Takes money_task from the first user record and parses it with the invariant culture, so
    /// "12.50" reads the same on any device locale. An empty list leaves m_money unchanged.
    /// </summary>
    private void AnalysisMineData(DecodeJson __data)
    {
        DecodeJson res = __data.get<DecodeJson>("list");
        if (res.getCount() > 0)
        {
            DecodeJson d = res.get<DecodeJson>(0);
            m_money = float.Parse(d.get<string>("money_task"), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Joins the page's task ids and sends a second batched request for note counts, then builds
    /// the rows once that reply arrives. Rows are added under the existing ones, which is how
    /// scroll pages append. The cursor moves only after this second reply, so if it fails the next
    /// scroll asks for the same page again.
    /// </summary>
    private void AnalysisTaskList(DecodeJson __data)
    {
        DecodeJson _list = __data.get<DecodeJson>("list");
        string _ids = MainInit.SingleArraySliceToString(_list, "id");
        JsonData res = new JsonData();
        res["serverDatas"] = new JsonData();
        res["serverDatas"].Add(GetTaskListCaseJsonData(_ids, "A", true));
        res["serverDatas"].Add(GetTaskListCaseJsonData(_ids, "C", true));
        MainInit.LockLoading(true);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(res), delegate (UnityWebRequest __request)
        {
            // 解锁
            MainInit.UnlockLoading();
            var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (json != null)
            {
                DecodeJson onDing = json.get<DecodeJson>("datas");
                DecodeJson data = onDing.get<DecodeJson>(0);
                DecodeJson taskCdList = onDing.get<DecodeJson>(1);
                DecodeJson taskCcList = onDing.get<DecodeJson>(2);

                DecodeJson _cdList = data.get<DecodeJson>("list");
                DecodeJson _ccList = taskCdList.get<DecodeJson>("list");
                    // These callbacks are shared by every row in this batch and receive the row's
                    // task id.
                    System.Action<string> deleteTask = delegate (string __id) {
                    DeleteTask(__id);
                };
                System.Action<string> verifyTask = delegate (string __id) {
                    var go = MainInit.PushCanvas("TaskVerify", "审核任务", TaskVerifyBack);
                    go.GetComponent<TaskVerify>().SetId(__id);
                };
                // Stores the task and its unit cost for AddTaskCount, then shows the add popup.
                System.Action<string, float> addTask = delegate (string __id, float __cost) {
                    m_add.tid = __id;
                    m_add.cost = __cost;
                    m_add.target.SetActive(true);
                    m_add.preParent = MainInit.ShowPopBar(m_add.target);
                };
                System.Action<string> openItem = delegate (string __id)
                {
                    var go = MainInit.PushCanvas("TaskBox", "任务详情", TaskBoxBack);
                    go.GetComponent<TaskBox>().SetId(__id);
                };
                for (int i = 0; i < _list.getCount(); i++)
                {
                    var nfo = _list.get<DecodeJson>(i);
                    // The row prefab is loaded from Resources and parented under the list
                    // container.
                    GameObject item = Instantiate(Resources.Load<GameObject>("TaskManageItem"), m_itemList.transform);
                    RectTransform irt = item.GetComponent<RectTransform>();
                    TaskManageItem tmi = item.GetComponent<TaskManageItem>();
                    string _iid = nfo.get<string>("id");
                    // Only the exact string "Y" counts as true.
                    bool _iup = nfo.get<string>("is_up") == "Y";
                    bool _iverify = nfo.get<string>("is_verify") == "Y";

                    tmi.SetId(_iid);
                    tmi.SetPic(nfo.get<string>("a_type"));
                    tmi.SetItemSubmit(openItem);
                    tmi.SetButtons(addTask, deleteTask, verifyTask);
                    tmi.SetTitle(nfo.get<string>("a_type"), _iup, _iverify);
                    // Total and sold counts come from the task record. In-progress and pending
                    // counts are looked up by the key "task_count_" + id, so id "17" reads
                    // "task_count_17". The first batched result fills the in-progress count and
                    // the second fills the pending count.
                    tmi.Set6Counts(float.Parse(nfo.get<string>("cost"), CultureInfo.InvariantCulture), int.Parse(nfo.get<string>("count")),
                        _cdList.get<int> ("task_count_" + _iid), int.Parse(nfo.get<string>("sell_count")), 
                        _ccList.get<int>("task_count_" + _iid), _iup);
                }
                // Advances the paging cursor as described for ItemListStr.
                m_itemList.kpage += _list.getCount();
                if (m_itemList.kpage >= m_itemList.loadCount)
                {
                    m_itemList.page++;
                    m_itemList.kpage = 0;
                }
            }
        }));
    }

    /// <summary>
    /// Requests a single user record filtered by the user's own guid. When __mix is true the
    /// payload is wrapped with its server name for game_mixPost.
    /// </summary>
    private JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData res = new JsonData();
        res["page"] = 0;
        res["count"] = 1;
        res["admin"] = true;
        res["where"] = new JsonData();
        res["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_userListGet",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Requests counts of temp_task notes in one o_state for the given task ids, grouped by
    /// temp_task_id under the name task_count.
    /// </summary>
    private JsonData GetTaskListCaseJsonData(string __ids, string __oState, bool __mix = false)
    {
        JsonData res = new JsonData();
        res["dbName"] = "temp_task";
        res["wheres"] = new JsonData();
        JsonData w = new JsonData();
        w["note"] = new JsonData();
        w["note"]["n"] = "?";
        w["note"]["w"] = new JsonData();
        w["note"]["w"]["temp_task_id"] = MainInit.BuildWhere(3, __ids);
        w["note"]["w"]["o_state"] = MainInit.BuildWhere(1, __oState);
        if (__oState == "A")
        {
            // Seconds are measured from 1970-01-01 08:00 on the local clock, then an hour is
            // subtracted. On a UTC+8 device this is the Unix time of one hour ago, so state "A"
            // counts only notes created within the last hour.
            System.DateTime _utcStartTime = new System.DateTime(1970, 1, 1, 8, 0, 0);
            int _listValidTime = System.Convert.ToInt32((DateTime.Now - _utcStartTime).TotalSeconds) - 3600;
            w["note"]["w"]["create_time"] = MainInit.BuildWhere(5, ">" + _listValidTime);
        }
        res["wheres"].Add(w);
        res["calsgroup"] = "temp_task_id";
        res["caladdine"] = new JsonData();
        res["caladdine"]["temp_task_id"] = "task_count";
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteFastGet",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Edit payload that sets is_up to "N" for the one temp_task whose id matches.
    /// </summary>
    private JsonData GetTaskListEdit(string __id, bool __mix = false)
    {
        JsonData res = new JsonData();
        res["where"] = new JsonData();
        res["where"]["id"] = MainInit.BuildWhere(1, __id);
        res["dat"] = new JsonData();
        res["dat"]["is_up"] = "N";
        res["dbName"] = "temp_task";
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopEdit",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Adds __count notes to the given task. The id and cost fields are sent with the same fixed
    /// values on every call.
    /// </summary>
    private JsonData GetTaskNoteAddJsonData(string __id, int __count, bool __mix = false)
    {
        JsonData res = new JsonData();
        res["dbName"] = "temp_hotmany";
        res["id"] = 4;
        res["dat"] = new JsonData();
        res["dat"]["count"] = __count;
        res["dat"]["temp_task_id"] = __id;
        res["dat"]["cost"] = 0;
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteAdd",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Requests one page of the user's own tasks, newest first, using the current cursor and
    /// loadCount as the page size.
    /// </summary>
    private JsonData GetTaskListJsonData(bool __mix = false)
    {
        JsonData res = new JsonData();
        res["count"] = m_itemList.loadCount;
        res["where"] = new JsonData();
        res["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        res["order"] = "id DESC";
        res["dbName"] = "temp_task";
        res["page"] = m_itemList.page;
        res["kpage"] = m_itemList.kpage;
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopListGet",
                ["data"] = res
            };
        }
        return res;
    }
}
