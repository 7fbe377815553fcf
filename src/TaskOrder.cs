/*
 * Lists the user's task orders (notes) for the selected state tab, loading more pages as the view
 * scrolls, and lets each row change its order's o_state. m_state is both the selected tab and the
 * o_state filter sent with every list request. Picking another tab resets the cursor, clears the
 * rows and fetches again. After an edit, or after a change in the detail screen, the whole canvas
 * reloads and SetState is called on the instance that ReloadCanvas returns, carrying the current
 * tab over. List replies always go through AnalysisTaskOrderNoteList, which appends rows and moves
 * the paging cursor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.Networking;
using System.Globalization;

public class TaskOrder : MonoBehaviour {
    /// <summary>
    /// page and kpage form the paging cursor, and loadCount is the page size. It is advanced the
    /// same way as the task list's cursor.
    /// </summary>
    [System.Serializable]
    public struct ItemListStr
    {
        public RectTransform transform;
        public int page;
        public int kpage;
        public int loadCount;
    }
    /// <summary>
    /// A state tab: the button, the label whose colour marks the selected tab, and name, the
    /// o_state code it filters by.
    /// </summary>
    [System.Serializable]
    public struct ButtonStr
    {
        public Button target;
        public Text value;
        public string name;
    }
    public ItemListStr m_itemList;
    public ScrollRect m_scrollRect;
    public ButtonStr [] m_buttons;
    /// <summary>
    /// Gates scroll loading. ScrollToBottom clears it for five seconds.
    /// </summary>
    private bool m_scrollBottomEn;
    /// <summary>
    /// The selected o_state code. It is only assigned in SetState.
    /// </summary>
    private string m_state;

    private void Awake()
    {
        m_scrollBottomEn = true;
    }

    // Use this for initialization
    void Start () {
        // Each click handler captures its own loop item. Clicking the tab that is already selected
        // does nothing.
        foreach(ButtonStr _item in m_buttons)
        {
            _item.target.onClick.AddListener(delegate() {
                if(m_state == _item.name)
                {
                    return;
                }
                ReloadList(_item.name);
            });
        }
        // 请求编辑点
        JsonData jsonSend = GetTaskOrderNoteListJsonData();
        MainInit.LockLoading(true);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
        {
            // 解锁
            MainInit.UnlockLoading();
            DecodeJson json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (json != null)
            {
                AnalysisTaskOrderNoteList(json);
            }
        }));
    }
	
	// Update is called once per frame
	void Update () {
        float _height = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
        // 达到底部
        if (_height < m_scrollRect.content.anchoredPosition.y - 50 && _height > 0 && m_scrollBottomEn)
        {
            StartCoroutine(ScrollToBottom());
        }

    }

    /// <summary>
    /// Selects a tab: the matching label gets the main colour and all the others turn black.
    /// </summary>
    public void SetState(string __state)
    {
        m_state = __state;
        foreach (ButtonStr bts in m_buttons)
        {
            bts.value.color = bts.name == __state ? MainInit.GetMainColor() : new Color(0, 0, 0);
        }
    }

    /// <summary>
    /// The whole switch is skipped while a request is loading, so the tab and its colours stay
    /// unchanged. Paging resets to the start and existing rows are removed before the new state's
    /// first page is requested.
    /// </summary>
    private void ReloadList(string __state)
    {
        if (!MainInit.IsLoading())
        {
            SetState(__state);
            m_itemList.kpage = 0;
            m_itemList.page = 0;
            for (int i = 0; i < m_itemList.transform.childCount; i++)
            {
                // Destroy takes effect after this frame, so childCount and the indices stay stable
                // while this loop runs.
                Destroy(m_itemList.transform.GetChild(i).gameObject);
            }
            // 请求编辑点
            JsonData jsonSend = GetTaskOrderNoteListJsonData();
            MainInit.LockLoading(true);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
            {
                // 解锁
                MainInit.UnlockLoading();
                DecodeJson json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (json != null)
                {
                    AnalysisTaskOrderNoteList(json);
                }
            }));
        }
    }

    /// <summary>
    /// Asks for confirmation, then sets the order's o_state. On success the canvas reloads and the
    /// new instance is set back to the current tab.
    /// </summary>
    private void ControlTask(string __oid, string __title, string __oState)
    {
        if (!MainInit.IsLoading())
        {
            MainInit.MessageShow("是否确定" + __title + "？", delegate () {
                JsonData jsonSend = GetTaskOrderNoteEditJsonData(__oid, __oState);
                MainInit.LockLoading(true);
                this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteEdit"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
                {
                    // 解锁
                    MainInit.UnlockLoading();
                    var json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                    if (json != null)
                    {
                        // The tab is copied before the reload so the new instance can be set to
                        // it.
                        string _state = m_state;
                        MainInit.ReloadCanvas().GetComponent<TaskOrder>().SetState(_state);
                    }
                }));
                MainInit.MessageHide();
            });
        }
    }

    IEnumerator TaskBoxBack(GameObject __obj)
    {
        if (__obj.GetComponent<TaskBox>().GetFlushMark() != "0")
        {
            // The tab is copied before waiting to the end of the frame, and the reload then gets
            // that value.
            string _state = m_state;
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas().GetComponent<TaskOrder>().SetState(_state);
        }
    }

    /// <summary>
    /// Fetches the next page for the current tab. The five-second cooldown applies even when no
    /// request was sent.
    /// </summary>
    IEnumerator ScrollToBottom()
    {
        // 防止不停的被调用
        m_scrollBottomEn = false;
        if (!MainInit.IsLoading())
        {
            JsonData jsonSend = GetTaskOrderNoteListJsonData();
            MainInit.LockLoading(true);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(jsonSend), delegate (UnityWebRequest __request)
            {
                // 解锁
                MainInit.UnlockLoading();
                DecodeJson json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (json != null)
                {
                    AnalysisTaskOrderNoteList(json);
                }
            }));
        }
        yield return new WaitForSeconds(5);
        // 允许再次加载
        m_scrollBottomEn = true;
    }

    /// <summary>
    /// Builds a row for each order. Task fields such as a_type come from the nested "_s" object,
    /// and order fields come from the record itself. Buttons depend on the order state: "E" gets
    /// delete and appeal, "C" or "F" gets resign, and every row can be opened. Passing null for an
    /// action is how a row is told to leave it out. Delete and resign both set the state to "B".
    /// </summary>
    private void AnalysisTaskOrderNoteList(DecodeJson __data)
    {
        System.Action<string> deleteItem = delegate (string __oid) {
            ControlTask(__oid, "删除记录", "B");
        };
        System.Action<string> resignItem = delegate (string __oid) {
            ControlTask(__oid, "放弃任务", "B");
        };
        System.Action<string> appealItem = delegate (string __oid) {
            ControlTask(__oid, "提出申诉，等待官方评判", "F");
        };
        System.Action<string> openItem = delegate (string __pid)
        {
            var go = MainInit.PushCanvas("TaskBox", "任务详情", TaskBoxBack);
            go.GetComponent<TaskBox>().SetId(__pid);
        };
        DecodeJson _list = __data.get<DecodeJson>("list");
        for (int i = 0; i < _list.getCount(); i++)
        {
            DecodeJson nfo = _list.get<DecodeJson>(i);
            DecodeJson data = nfo.get<DecodeJson>("_s");
            GameObject item = Instantiate(Resources.Load<GameObject>("TaskOrderItem"), m_itemList.transform);
            RectTransform irt = item.GetComponent<RectTransform>();
            TaskOrderItem info = item.GetComponent<TaskOrderItem>();
            string aType = data.get<string>("a_type");
            string oState = nfo.get<string>("o_state");
            info.SetTitle(aType);
            info.SetCost(float.Parse(nfo.get<string>("cost"), CultureInfo.InvariantCulture));
            info.SetState (GetState(oState));
            // temp_task_id is the task this order belongs to, and the open callback passes it to
            // the detail screen.
            info.SetPid(nfo.get<string>("temp_task_id"));
            info.SetOid(nfo.get<string>("oid"));
            info.SetButtons(
                oState == "E" ? deleteItem : null,
                oState == "C" || oState == "F" ? resignItem : null,
                oState == "E" ? appealItem : null,
                openItem
            );
        }
        // Advances the paging cursor by the number of rows received, moving to the next page once
        // loadCount is reached.
        m_itemList.kpage += _list.getCount();
        if (m_itemList.kpage >= m_itemList.loadCount)
        {
            m_itemList.page++;
            m_itemList.kpage = 0;
        }
    }

    /// <summary>
    /// Requests one page of the user's orders in the selected state, newest first, using the
    /// current cursor.
    /// </summary>
    private JsonData GetTaskOrderNoteListJsonData(bool __mix = false)
    {
        JsonData res = new JsonData();
        res["count"] = m_itemList.loadCount;
        res["where"] = new JsonData();
        res["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        res["where"]["o_state"] = MainInit.BuildWhere(1, m_state);
        res["dbName"] = "temp_task";
        res["admin"] = true;
        res["order"] = "id DESC";
        res["page"] = m_itemList.page;
        res["kpage"] = m_itemList.kpage;
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteListGet",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Edit payload that sets o_state for the single order with id __oid.
    /// </summary>
    private JsonData GetTaskOrderNoteEditJsonData(string __oid, string __oState, bool __mix = false)
    {
        JsonData res = new JsonData();
        res["dbName"] = "temp_task";
        res["oid"] = __oid;
        res["admin"] = true;
        res["dat"] = new JsonData();
        res["dat"]["o_state"] = __oState;
        if (__mix)
        {
            return new JsonData
            {
                ["server"] = "game_masterShopNoteEdit",
                ["data"] = res
            };
        }
        return res;
    }

    /// <summary>
    /// Any code other than A, C, D, E or F shows as unknown.
    /// </summary>
    private string GetState(string __state)
    {
        switch(__state)
        {
            case "A":
                return "进行中";
            case "C":
                return "审核中";
            case "D":
                return "已通过";
            case "E":
                return "未通过";
            case "F":
                return "申诉中";
            default:
                return "未知";
        }
    }
}
