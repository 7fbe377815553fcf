/*
 * Shows a scrolling list of proxy tasks that the player can pay to send from task coins. On Start,
 * one batched request fetches both the player's coin balance and the first page of tasks. After
 * that, Update watches for the list being dragged past its bottom and fetches further pages. The
 * page and kpage counters in m_itemList carry the paging position between requests. Each row's
 * button calls back into SendProxy, which checks the balance, asks for confirmation, posts the
 * payment and reloads the canvas.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;
using System.Globalization;

public class TaskProxySenderMain : MonoBehaviour
{
    /// <summary>
    /// Its content and viewport heights drive the load-more check in Update.
    /// </summary>
    public ScrollRect m_scrollRect;
    /// <summary>
    /// Holds the row parent and the paging cursor; it is a struct field, so the increments in
    /// AnalysisProxyTaskList change this component's copy directly.
    /// </summary>
    public ItemListStr m_itemList;
    public GridLayoutHelper m_gridLayoutHelper;
    public ToolsEx m_tools;

    /// <summary>
    /// Gate that lets only one load-more request start per five-second window.
    /// </summary>
    private bool m_scrollBottomEn;
    private bool m_flushMark;
    /// <summary>
    /// Task type used as the a_type filter; it stays null unless SetType runs before Start builds
    /// the first request.
    /// </summary>
    private string m_type;
    /// <summary>
    /// Task-coin balance from AnalysisMineData; it stays 0 if the user list comes back empty.
    /// </summary>
    private float m_money;

    void Awake()
    {
        m_scrollBottomEn = true;
        m_money = 0f;
        m_flushMark = false;
    }

    // Use this for initialization
    void Start()
    {
        // Rows are added at runtime, so the grid reports size changes back here to recompute the
        // container height.
        m_gridLayoutHelper.OnResize(new System.Func<IEnumerator>(Resize));
        JsonData post = new JsonData();
        post["serverDatas"] = new JsonData();
        // The order of these Add calls fixes the response order: datas[0] is the user record and
        // datas[1] is the task page.
        post["serverDatas"].Add(GetMineJsonData(true));
        post["serverDatas"].Add(GetProxyTaskListJsonData(true));
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(post), www =>
        {
            MainInit.UnlockLoading(false);
            DecodeJson json = MainInit.GetVisibleJson(www.downloadHandler.text);
            if (json != null)
            {
                DecodeJson datas = json.get<DecodeJson>("datas");
                AnalysisMineData(datas.get<DecodeJson>(0));
                AnalysisProxyTaskList(datas.get<DecodeJson>(1));
            }
        }));
    }

    // Update is called once per frame
    void Update()
    {
        // Example: content 1000 and viewport 600 give diff 400; an anchored y of 460 passes 400 <
        // 410, so the list was pulled more than 50 units past its bottom. diff > 0 skips lists
        // shorter than the view.
        float diff = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
        if (diff < m_scrollRect.content.anchoredPosition.y - 50f && diff > 0 && m_scrollBottomEn)
        {
            StartCoroutine(ScrollToBottom());
        }
    }

    public bool GetFlushMark()
    {
        return m_flushMark;
    }

    public void SetType(string __type)
    {
        m_type = __type;
    }

    IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
    }

    IEnumerator ScrollToBottom()
    {
        // The gate is cleared even when loading is busy and no request is sent, so the five-second
        // wait below always applies.
        m_scrollBottomEn = false;
        if (!MainInit.IsLoading())
        {
            MainInit.LockLoading(true, false);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopListGet"), MainInit.BuildPostData(GetProxyTaskListJsonData(false)), www =>
            {
                MainInit.UnlockLoading(false);
                DecodeJson json = MainInit.GetVisibleJson(www.downloadHandler.text);
                if (json != null)
                {
                    AnalysisProxyTaskList(json);
                }
            }));
        }
        yield return new WaitForSeconds(5.0f);
        m_scrollBottomEn = true;
    }

    void SendProxy(string __id, float __cost)
    {
        if (!MainInit.IsLoading())
        {
            // Example: a balance of 5 and a cost of 8 shows the alert, and closing it opens the
            // recharge canvas instead of sending.
            if (__cost > m_money)
            {
                MainInit.Alert("您当前的任务币不足", () =>
                {
                    MainInit.PushCanvas("Chongzhi", "任务币充值", null);
                });
                return;
            }
            MainInit.MessageShow("是否确定代发该红包？", () =>
            {
                JsonData post = GetProxyTaskNoteAddJsonData(__id, false);
                MainInit.LockLoading(true, false);
                StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(post), www =>
                {
                    MainInit.UnlockLoading(false);
                    if (MainInit.GetVisibleJson(www.downloadHandler.text) != null)
                    {
                        // The type is read into a local before the reload and then written onto
                        // the component that ReloadCanvas returns. That component is also flagged
                        // through m_flushMark.
                        string type = m_type;
                        MainInit.Alert("代发红包完成", null);
                        TaskProxySenderMain script = MainInit.ReloadCanvas().GetComponent<TaskProxySenderMain>();
                        script.m_type = type;
                        script.m_flushMark = true;
                    }
                }));
                // The dialog is hidden as soon as the post starts, not when the response arrives.
                MainInit.MessageHide();
            });
        }
    }

    void AnalysisMineData(DecodeJson __data)
    {
        // Only the first entry is read, because GetMineJsonData asks for a count of 1.
        DecodeJson temp = __data.get<DecodeJson>("list");
        if (temp.getCount() > 0)
        {
            DecodeJson tempJson = temp.get<DecodeJson>(0);
            m_money = float.Parse(tempJson.get<string>("money_task"), CultureInfo.InvariantCulture);
        }
    }

    void AnalysisProxyTaskList(DecodeJson __data)
    {
        DecodeJson temp = __data.get<DecodeJson>("list");
        for (int i = 0; i < temp.getCount(); ++i)
        {
            DecodeJson tempJson = temp.get<DecodeJson>(i);
            GameObject itemTemp = Instantiate(Resources.Load<GameObject>("TaskProxySenderMainItem"), m_itemList.transform);
            TaskProxySenderMainItem itemScript = itemTemp.GetComponent<TaskProxySenderMainItem>();

            float cost = float.Parse(tempJson.get<string>("cost"), CultureInfo.InvariantCulture);
            itemScript.SetId(tempJson.get<string>("id"));
            itemScript.SetCount(int.Parse(tempJson.get<string>("count")));
            itemScript.SetCost(float.Parse(tempJson.get<string>("money"), CultureInfo.InvariantCulture));
            // The per-row amount that is checked against m_money comes from the "cost" field. The
            // shown reward adds it to money_reward, so a cost of 2.5 and a reward of 1.0 display
            // 3.50.
            itemScript.SetMoney(cost);
            itemScript.SetReward(float.Parse(tempJson.get<string>("money_reward"), CultureInfo.InvariantCulture) + cost);
            itemScript.SetDay(int.Parse(tempJson.get<string>("last_day_will")));
            itemScript.SetSubmit(SendProxy);
        }
        // Example with loadCount 10: a full page of 10 moves page on by one and resets kpage to 0.
        // A short page of 4 leaves page unchanged, and the next request sends kpage 4.
        m_itemList.kpage += temp.getCount();
        if (m_itemList.kpage >= m_itemList.loadCount)
        {
            m_itemList.page++;
            m_itemList.kpage = 0;
        }
        StartCoroutine(Resize());
    }

    JsonData GetProxyTaskListJsonData(bool __mix = false)
    {
        JsonData data = new JsonData();
        data["count"] = m_itemList.loadCount;
        data["force"] = true;
        data["other"] = new JsonData();
        data["other"]["path"] = "temp_proxytask/";
        data["other"]["dat"] = new JsonData();
        data["other"]["dat"]["pic"] = new JsonData();
        data["other"]["dat"]["pic"].Add("title/");
        data["where"] = new JsonData();
        data["where"]["is_up"] = MainInit.BuildWhere(1, "Y");
        data["where"]["a_type"] = MainInit.BuildWhere(1, m_type);
        data["order"] = "id DESC";
        data["dbName"] = "temp_proxytask";
        data["page"] = m_itemList.page;
        data["kpage"] = m_itemList.kpage;
        // The mixed form wraps the query with its service name for the game_mixPost batch. The
        // plain form goes straight to game_masterShopListGet.
        if (__mix)
        {
            return new JsonData()
            {
                ["server"] = "game_masterShopListGet",
                ["data"] = data
            };
        }
        return data;
    }

    JsonData GetProxyTaskNoteAddJsonData(string __id, bool __mix = false)
    {
        JsonData data = new JsonData();
        data["dbName"] = "temp_proxytask";
        data["id"] = __id;
        data["dat"] = new JsonData();
        data["dat"]["paytype"] = "A";
        if (__mix)
        {
            return new JsonData()
            {
                ["server"] = "game_masterShopNoteAdd",
                ["data"] = data
            };
        }
        return data;
    }

    JsonData GetMineJsonData(bool __mix = false)
    {
        JsonData data = new JsonData();
        data["page"] = 0;
        data["count"] = 1;
        data["admin"] = true;
        data["where"] = new JsonData();
        data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        if (__mix)
        {
            return new JsonData()
            {
                ["server"] = "game_userListGet",
                ["data"] = data
            };
        }
        return data;
    }

    [System.Serializable]
    public struct ItemListStr
    {
        public RectTransform transform;
        public int page;
        public int kpage;
        public int loadCount;
    }
}
