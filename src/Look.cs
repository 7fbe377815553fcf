/*
 * Shows the current user's transaction history as a list that keeps loading. Start posts the first
 * page request, and Update watches for the user pulling past the bottom to trigger further
 * requests, rate-limited by m_scrollBottomEn. Each response instantiates one LookItem per record,
 * labels and signs it by its type id, and advances the page cursor that the next request sends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Globalization;

public class Look : MonoBehaviour
{
    [Serializable]
    public struct ItemListStr
    {
        public RectTransform transform; //挂载点
        public int page;                //页数
        public int kpage;               //页数从哪里开始
        /// <summary>
        /// The page size: it is sent as count and also decides when the page advances.
        /// </summary>
        public int loadCount;
    }

    public ItemListStr  m_itemList;
    public ScrollRect   m_scrollRect;

    /// <summary>
    /// Cleared while a bottom-triggered load is pending and set again 5 seconds later.
    /// </summary>
    private bool        m_scrollBottomEn;

    void Awake()
    {
        m_scrollBottomEn = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        JsonData data = GetLookNoteListJsonData();

        MainInit.LockLoading(true);

        StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(data), delegate(UnityWebRequest __request)
        {
            MainInit.UnlockLoading(false);

            DecodeJson resultData = MainInit.GetVisibleJson(__request.downloadHandler.text);

            if (resultData != null)
            {
                AnalysisLookNoteList(resultData);
            }
        }));
    }

    void Update()
    {
        // xx is the furthest the content can scroll. A load starts only when the content is taller
        // than the viewport and has been dragged more than 50 beyond that limit.
        float xx = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;

        if (xx < m_scrollRect.content.anchoredPosition.y - 50 && xx > 0 && m_scrollBottomEn)
        {
            StartCoroutine(ScrollToBottom());
        }
    }

    IEnumerator ScrollToBottom()
    {
        m_scrollBottomEn = false;

        // If a request is already running, no new one is sent, but the 5-second lockout still
        // applies.
        if (!MainInit.IsLoading())
        {
            JsonData data = GetLookNoteListJsonData();

            MainInit.LockLoading(true);

            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(data), delegate (UnityWebRequest __request)
            {
                MainInit.UnlockLoading(false);

                DecodeJson resultData = MainInit.GetVisibleJson(__request.downloadHandler.text);

                if (resultData != null)
                {
                    AnalysisLookNoteList(resultData);
                }
            }));
        }

        yield return new WaitForSeconds(5);

        m_scrollBottomEn = true;
    }

    private void AnalysisLookNoteList(DecodeJson __data)
    {
        DecodeJson list = __data.get<DecodeJson>("list");

        for (int i = 0; i < list.getCount(); i++)
        {
            DecodeJson look  = list.get<DecodeJson>(i);
            DecodeJson label = look.get<DecodeJson>("_s");

            GameObject obj   = Instantiate<GameObject>(Resources.Load<GameObject>("LookItem"), m_itemList.transform);

            RectTransform itemRectTransform = obj.GetComponent<RectTransform>();

            LookItem itemSc = obj.GetComponent<LookItem>();

            // The type id comes from the record's "_s" object and selects both the title and the
            // sign.
            int flag = int.Parse(label.get<string>("id"));

            itemSc.SetTitle(GetNameTitle(flag));
            // cost is parsed with the invariant culture, so a '.' decimal point parses whatever
            // the device locale.
            itemSc.SetValue(float.Parse(look.get<string>("cost"), CultureInfo.InvariantCulture),
                IsAdd(flag));

            itemSc.SetTimer(look.get<string>("create_time"));
        }

        // kpage counts the records received in the current page. With loadCount 10, a reply of 4
        // gives kpage 4, and the next request asks for the same page from offset 4. Once kpage
        // reaches 10, the page advances and kpage returns to 0.
        m_itemList.kpage += list.getCount();

        if (m_itemList.kpage >= m_itemList.loadCount)
        {
            m_itemList.page++;
            m_itemList.kpage = 0;
        }
    }

    /**
     * @param __mix bool
     *              true  --连同server名称一起包装
     *              false --只返回数据
     * @return JsonData
     * 
     */
    private JsonData GetLookNoteListJsonData(bool __mix = false)
    {
        JsonData data = new JsonData();

        data["count"]  = m_itemList.loadCount;
        data["admin"]  = true;
        data["where"]  = new JsonData();
        // Filters on the logged-in user's guid id, newest first by id.
        data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        data["order"]  = "id DESC";
        data["dbName"] = "temp_look";
        data["page"]   = m_itemList.page;
        data["kpage"]  = m_itemList.kpage;

        if (__mix)
        {
            JsonData mixData = new JsonData();

            mixData["server"] = "game_masterShopNoteListGet";
            mixData["data"]   = data;

            return mixData;
        }
        else
        {
            return data;
        }
    }

    private string GetNameTitle(int __index)
    {
        // Unknown ids produce an empty title, and ids 12 and 13 share a label.
        switch (__index)
        {
            case 1:  return "红包收入[金币]";
            case 2:  return "充值[任务币]";
            case 3:  return "服务发布充值[任务币]";
            case 4:  return "服务发布消费[任务币]";
            case 5:  return "服务退款[任务币]";
            case 6:  return "好友抢红包奖励[邀请币]";
            case 7:  return "好友充值任务币奖励[邀请币]";
            case 8:  return "提现[金币]";
            case 9:  return "提现驳回[金币]";
            case 10: return "申请城主充值[任务币]";
            case 11: return "申请城主消费[任务币]";
            case 12: return "城主奖励[金币]";
            case 13: return "城主奖励[金币]";
            case 14: return "好友进入平台并达成数量奖励[邀请币]";
            case 15: return "任务退款[任务币]";
            case 16: return "任务发布充值[任务币]";
            case 17: return "任务发布消费[任务币]";
            case 18: return "任务代发消费[任务币]";
            case 19: return "任务代发收入[金币]";
            case 20: return "提现[邀请币]";
            case 21: return "提现驳回[邀请币]";
            default: return "";
        }
    }

    private bool IsAdd(int __index)
    {
        // true shows a plus and false a minus. Ids 4, 8, 11, 17, 18 and 20, and any unknown id,
        // count as deductions.
        switch (__index)
        {
            case 1:  return true;
            case 2:  return true;
            case 3:  return true;
            case 4:  return false;
            case 5:  return true;
            case 6:  return true;
            case 7:  return true;
            case 8:  return false;
            case 9:  return true;
            case 10: return true;
            case 11: return false;
            case 12: return true;
            case 13: return true;
            case 14: return true;
            case 15: return true;
            case 16: return true;
            case 17: return false;
            case 18: return false;
            case 19: return true;
            case 20: return false;
            case 21: return true;
            default: return false;
        }
    }
}
