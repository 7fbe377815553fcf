/*
 * Lists the current user's proxy tasks in a scrollable list, loading one batch at start and
 * another whenever the list is pulled past its bottom. Each batch starts as a note list request.
 * The temp_task_id values from that answer feed one mixed request with three sub-queries: the task
 * records, and per-task counts for states A and C. Each note spawns an item prefab wired to open
 * details, delete and share. Paging state in m_itemList advances after each batch. Scroll loads
 * and deletes are skipped while MainInit's shared loading lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using System.Globalization;

public class TaskProxyManage : MonoBehaviour
{
    /// <summary>
    /// page and kpage are sent with every note list request, loadCount is the batch size requested,
    /// and transform is the parent that items spawn under.
    /// </summary>
    [Serializable]
    public struct ItemListStr{
        public RectTransform transform;
        public int page;
        public int kpage;
        public int loadCount;
    }


    public ItemListStr m_itemList;
    public ScrollRect m_scrollRect;
    /// <summary>
    /// Gate for scroll-triggered loads; it stays closed during each load's five-second cooldown.
    /// </summary>
    private bool m_scrollBottomEn;


    private void Awake()
    {
        m_scrollBottomEn = true;
    }


    private void Start()
    {
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(
        MainInit.GetPostUrl("game_masterShopNoteListGet"),
        MainInit.BuildPostData(GetProxyTaskNoteListJsonData(false)),
        (UnityWebRequest __request) =>
        {
            MainInit.UnlockLoading(false);
            DecodeJson json = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (json != null)
            {
                AnalysisTaskNoteList(json);
            }
        }));
    }


    private void Update()
    {
        // ex is how far the content can scroll. A load starts only when the content is taller than
        // the viewport, the gate is open and the content has been dragged more than 50 units past
        // ex. Example: content 1000 and viewport 600 give ex 400, so a load fires once
        // anchoredPosition.y passes 450.
        float ex = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
        if (ex < m_scrollRect.content.anchoredPosition.y - 50f && ex > 0f && m_scrollBottomEn)
        {
            StartCoroutine(ScrollToBottom());
        }
    }


    /// <summary>
    /// The gate closes for five seconds even when the request is skipped because the lock is held,
    /// so at most one scroll load starts per five seconds.
    /// </summary>
    private IEnumerator ScrollToBottom()
    {
        m_scrollBottomEn = false;
        if (!MainInit.IsLoading())
        {
            MainInit.LockLoading(true, false);
            StartCoroutine(HttpLoad.DynPost(
            MainInit.GetPostUrl("game_masterShopNoteListGet"),
            MainInit.BuildPostData(GetProxyTaskNoteListJsonData(false)),
            (UnityWebRequest __request) =>
            {
                MainInit.UnlockLoading(false);
                DecodeJson json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (json != null)
                {
                    AnalysisTaskNoteList(json);
                }
            }));
        }
        yield return new WaitForSeconds(5f);
        m_scrollBottomEn = true;
    }


    /// <summary>
    /// Callback handed to PushCanvas for the details box. Any flush mark other than "0" from that
    /// TaskBox reloads the canvas after the current frame ends.
    /// </summary>
    private IEnumerator TaskBoxBack(GameObject __obj)
    {
        if (__obj.GetComponent<TaskBox>().GetFlushMark() != "0")
        {
            yield return new WaitForEndOfFrame();
            MainInit.ReloadCanvas();
        }
    }


    /// <summary>
    /// Reads the static ComdKey once a second, and any value other than Wait counts as a finished
    /// share. Starting from 30 tries the wait lasts about 30 seconds. When the count reaches zero,
    /// the timeout alert shows without looking at the key read on that pass.
    /// </summary>
    private IEnumerator ShareWebWaitForResult(int __tryCount)
    {
        yield return new WaitForSeconds(1f);
        string comdKey = "Wait";
        using(AndroidJavaClass jc = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
        {
            comdKey = jc.GetStatic<string>("ComdKey");
        }
        if (__tryCount > 0)
        {
            if (comdKey.Equals("Wait"))
            {
                StartCoroutine(ShareWebWaitForResult(__tryCount - 1));
            }
            else
            {
                MainInit.Alert("分享完成", null);
            }
        }
        else
        {
            MainInit.Alert("分享超时，请重新再试", null);
        }
    }


    /// <summary>
    /// Android only. SaveImage writes the texture to disk first, and its JPEG bytes then go to the
    /// native share call with the link, title, detail text and 1 or 0 for the circle flag.
    /// </summary>
    private void ShareWeb(Texture2D __texture, string __url, string __title, string __detail, bool __isCircle = true)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            SaveImage(__texture, (string __path, byte[] __data) => {
                using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    // The native share call is made on the Android UI thread; the result is polled
                    // back on Unity's main thread.
                    jc.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread", new AndroidJavaRunnable(delegate() {
                        using(AndroidJavaClass java = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity"))
                        {
                            java.CallStatic("WechatShareWeb", __url, __title, __detail, __data, (__isCircle ? 1 : 0));
                            MainInit.RunOnMainThread(delegate() { StartCoroutine(ShareWebWaitForResult(30)); });
                        }
                    }));
                }
            });
        }
    }


    /// <summary>
    /// Encodes the texture as JPEG into the camera folder, creating the folder if needed, and
    /// passes the path and bytes to the callback. The file name holds whole seconds since a fixed
    /// base time, so two saves in the same second write one file and the later one replaces it. On
    /// other platforms the callback is not called.
    /// </summary>
    private void SaveImage(Texture2D __texture, Action<string, byte[]> __cb)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Texture2D texture = MainInit.ScaleTexture(__texture, __texture.width, __texture.height);
            string path = "/sdcard/DCIM/Camera";
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            byte[] bytes = texture.EncodeToJPG();
            TimeSpan span = System.DateTime.Now - new System.DateTime(1970,1,1,0,0,0,0);
            string file = path+"/IMG_FJHB_"+Convert.ToInt64(span.TotalSeconds).ToString()+".jpg";
            System.IO.File.WriteAllBytes(file, bytes);
            MainInit.UpdatePicture(file);
            __cb.Invoke(file, bytes);
        }
    }


    /// <summary>
    /// Sets the note's o_state to B. The list only asks for o_state A, so after the reload on
    /// success the note no longer appears.
    /// </summary>
    private void DeleteProxyTask(string __oid)
    {
        if (!MainInit.IsLoading())
        {
            JsonData json = GetProxyListNoteEditJsonData(__oid, false);
            MainInit.LockLoading(true, false);
            StartCoroutine(HttpLoad.DynPost(
            MainInit.GetPostUrl("game_masterShopNoteEdit"),
            MainInit.BuildPostData(json),
            (UnityWebRequest __request) =>
            {
                MainInit.UnlockLoading(false);
                DecodeJson ok = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (ok != null)
                {
                    MainInit.ReloadCanvas();
                }
            }));
            // This runs as soon as the request starts, not when its answer arrives.
            MainInit.MessageHide();
        }
    }


    private void AnalysisTaskNoteList(DecodeJson __data)
    {
        // Every note's temp_task_id must appear in the task list answer, because the loop below
        // looks each one up in the id-keyed dictionary without a check.
        DecodeJson list = __data.get<DecodeJson>("list");
        string taskIds = MainInit.SingleArraySliceToString(list, "temp_task_id", false);

        JsonData json = new JsonData();
        json["serverDatas"] = new JsonData();
        // The answer is read back as datas 0, 1 and 2, so the order of these three additions must
        // match the indexes used below.
        json["serverDatas"].Add(GetTaskListJsonData(taskIds, true));
        json["serverDatas"].Add(GetTaskListCaseJsonData(taskIds, "A", true));
        json["serverDatas"].Add(GetTaskListCaseJsonData(taskIds, "C", true));
        MainInit.LockLoading(true, false);
        StartCoroutine(HttpLoad.DynPost(
        MainInit.GetPostUrl("game_mixPost"),
        MainInit.BuildPostData(json),
        (UnityWebRequest __request) =>
        {
            MainInit.UnlockLoading(false);
            DecodeJson json0 = MainInit.GetVisibleJson(__request.downloadHandler.text);
            if (json0 != null)
            {
                DecodeJson datas = json0.get<DecodeJson>("datas");
                DecodeJson res_tasks = datas.get<DecodeJson>(0);
                DecodeJson res_case1 = datas.get<DecodeJson>(1);
                DecodeJson res_case2 = datas.get<DecodeJson>(2);
                DecodeJson listCase1 = res_case1.get<DecodeJson>("list");
                DecodeJson listCase2 = res_case2.get<DecodeJson>("list");
                Dictionary<string, DecodeJson> tasks = MainInit.SingleArrayGroupToFat(res_tasks.get<DecodeJson>("list"), "id");
                Action<string> submit = (string __id) =>
                {
                    MainInit.PushCanvas(
                        "TaskBox", "任务详情",
                        new System.Func<GameObject, IEnumerator>(TaskBoxBack)
                    ).GetComponent<TaskBox>().SetId(__id);
                };
                Action<string> deleteSubmit = (string __oid) =>
                {
                    DeleteProxyTask(__oid);
                };
                // Builds the share link from the task id and shares it with the fixed detail text
                // and the circle flag on.
                Action<Texture2D, string, string> shareWeb = (Texture2D __texture, string __title, string __id) =>
                {
                    string url = MainInit.GetAutoPageInJumpUrl("hongbao&id="+__id);
                    ShareWeb(__texture, url, __title, "发红包，赚零花", true);
                };
                for(int i=0;i<list.getCount();i++)
                {
                    DecodeJson temp = list.get<DecodeJson>(i);
                    GameObject item = MonoBehaviour.Instantiate<GameObject>(Resources.Load<GameObject>("TaskProxyManageItem"),m_itemList.transform);
                    RectTransform itemRect = item.GetComponent<RectTransform>();
                    TaskProxyManageItem script = item.GetComponent<TaskProxyManageItem>();
                    DecodeJson _s = temp.get<DecodeJson>("_s");
                    string id = temp.get<string>("temp_task_id");
                    string taskType = tasks[id].get<string>("a_type");
                    script.SetId(id, temp.get<string>("oid"));
                    script.SetPic(tasks[id].get<string>("a_type"));
                    script.SetItemSubmit(submit);
                    script.SetDeleteSubmit(deleteSubmit);
                    // Type B tasks share their title; all other types share their message.
                    script.SetShareSubmit((taskType=="B" ? tasks[id].get<string>("title") : tasks[id].get<string>("message")), shareWeb);
                    script.BeginPross(
                        int.Parse(_s.get<string>("last_day_will")),
                        int.Parse(_s.get<string>("last_day")),
                        temp.get<string>("create_time")
                    );
                    script.SetTitle(taskType);
                    // The state A count, limited to the last hour, goes in as in progress, and the
                    // state C count goes in as awaiting review.
                    script.Set9Counts(
                        float.Parse(tasks[id].get<string>("cost"), CultureInfo.InvariantCulture),
                        int.Parse(tasks[id].get<string>("count")),
                        listCase1.get<int>("task_count_" + id),
                        int.Parse(tasks[id].get<string>("sell_count")),
                        listCase2.get<int>("task_count_" + id),
                        (tasks[id].get<string>("is_up") == "Y"),
                        float.Parse(_s.get<string>("cost"), CultureInfo.InvariantCulture),
                        float.Parse(_s.get<string>("money_reward"), CultureInfo.InvariantCulture)
                    );
                }
                // kpage counts the notes already read on the current page, and a full batch moves
                // to the next page. Example with loadCount 10: 10 notes move page from 0 to 1 and
                // reset kpage, while 4 notes leave page 0 with kpage 4 for the next request.
                m_itemList.kpage += list.getCount();
                if (m_itemList.kpage >= m_itemList.loadCount)
                {
                    m_itemList.page++;
                    m_itemList.kpage = 0;
                }
            }
        }));
    }


    /// <summary>
    /// With __mix the query is wrapped as server plus data so it can ride in a game_mixPost batch;
    /// without it the bare query is returned. The builders below follow the same pattern.
    /// </summary>
    private JsonData GetProxyTaskNoteListJsonData(bool __mix=false)
    {
        JsonData data = new JsonData();
        data["count"] = m_itemList.loadCount;
        data["admin"] = true;
        data["where"] = new JsonData();
        data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        data["where"]["o_state"] = MainInit.BuildWhere(1, "A");
        data["order"] = "id DESC";
        data["dbName"] = "temp_proxytask";
        data["page"] = m_itemList.page;
        data["kpage"] = m_itemList.kpage;
        if (!__mix)
        {
            return data;
        }
        else
        {
            JsonData json = new JsonData();
            json["server"] = "game_masterShopNoteListGet";
            json["data"] = data;
            return json;
        }
    }


    private JsonData GetTaskListJsonData(string __ids, bool __mix=false)
    {
        JsonData data = new JsonData();
        data["where"] = new JsonData();
        data["where"]["id"] = MainInit.BuildWhere(3, __ids);
        data["dbName"] = "temp_task";
        data["page"] = 0;
        if (!__mix)
        {
            return data;
        }
        else
        {
            JsonData json = new JsonData();
            json["server"] = "game_masterShopListGet";
            json["data"] = data;
            return json;
        }
    }


    private JsonData GetTaskListCaseJsonData(string __ids, string __oState, bool __mix=false)
    {
        JsonData dat = new JsonData();
        dat["dbName"] = "temp_task";
        dat["wheres"] = new JsonData();
        JsonData dat0 = new JsonData();
        dat0["note"] = new JsonData();
        dat0["note"]["n"] = "?";
        dat0["note"]["w"] = new JsonData();
        dat0["note"]["w"]["temp_task_id"] = MainInit.BuildWhere(3, __ids);
        dat0["note"]["w"]["o_state"] = MainInit.BuildWhere(1, __oState);
        // Only for state A, rows are limited to a create_time within the last 3600 seconds,
        // counted from the same shifted base time used in TaskProxyManageItem.
        if (__oState == "A")
        {
            DateTime dt1970 = new DateTime(1970,1,1,8,0,0);
            int t1 = Convert.ToInt32((DateTime.Now - dt1970).TotalSeconds) - 3600;
            dat0["note"]["w"]["create_time"] = MainInit.BuildWhere(5, ">"+t1);
        }
        dat["wheres"].Add(dat0);
        // Rows are grouped by temp_task_id, and each group's count is named task_count joined with
        // the id, which the caller reads as task_count_ plus the id.
        dat["calsgroup"] = "temp_task_id";
        dat["caladdine"] = new JsonData();
        dat["caladdine"]["temp_task_id"] = "task_count";
        if (!__mix)
        {
            return dat;
        }
        else
        {
            JsonData json = new JsonData();
            json["server"] = "game_masterShopNoteFastGet";
            json["data"] = dat;
            return json;
        }
    }


    private JsonData GetProxyListNoteEditJsonData(string __oid, bool __mix=false)
    {
        JsonData data = new JsonData();
        data["dbName"] = "temp_proxytask";
        data["oid"] = __oid;
        data["admin"] = true;
        data["dat"] = new JsonData();
        data["dat"]["o_state"] = "B";
        if (!__mix)
        {
            return data;
        }
        else
        {
            JsonData json = new JsonData();
            json["server"] = "game_masterShopNoteEdit";
            json["data"] = data;
            return json;
        }
    }


}
