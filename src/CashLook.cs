/*
 * Shows cash notes stored under temp_cashset, filtered by MainInit.GetMyGuidID(), as a list that
 * grows as it is scrolled. Start fetches the first page. When the list is pulled past its bottom,
 * Update runs ScrollToBottom. That coroutine fetches again unless MainInit.IsLoading() reports
 * true, and then blocks further triggers for five seconds. AnalysisCashSetNoteList turns each
 * record into a CashLookItem row and moves the page/kpage cursor that the next request body
 * carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;
using System.Globalization;

public class CashLook : MonoBehaviour
{
    [Serializable]
    public struct ItemListStr
    {
        public RectTransform transform;
        public int page;
        public int kpage;
        public int loadCount;
    }

	public ItemListStr m_itemList;
	public ScrollRect m_scrollRect;
    private bool m_scrollBottomEn;

    void Awake()
    {
        m_scrollBottomEn = true;
    }

	void Start()
	{
		JsonData js = GetCashSetNoteListJsonData();
		MainInit.LockLoading(true);
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(js), (UnityWebRequest __request)=>{
			MainInit.UnlockLoading();
			DecodeJson DJ = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if(DJ != null)
				AnalysisCashSetNoteList(DJ);
		}));
	}

	void Update()
	{
        float _height = (m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height);
        // Fires only when the content is taller than the viewport and has been dragged more than
        // 50 units beyond its last scroll position.
        if(_height < m_scrollRect.content.anchoredPosition.y-50.0f && _height > 0.0f && m_scrollBottomEn == true)
            StartCoroutine(ScrollToBottom());
	}

    IEnumerator ScrollToBottom()
    {
        m_scrollBottomEn = false;
        // If a load is already running, no request is sent, but the five second block still
        // applies.
        if(MainInit.IsLoading() == false)
        {
            JsonData js = GetCashSetNoteListJsonData();
            MainInit.LockLoading(true);
            StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(js), (UnityWebRequest __request)=>{
                MainInit.UnlockLoading();
                DecodeJson DJ = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if(DJ != null)
                    AnalysisCashSetNoteList(DJ);
            }));
        }
        yield return new WaitForSeconds(5.0f);
        m_scrollBottomEn = true;
    }

	private void AnalysisCashSetNoteList(DecodeJson __data)
	{
		DecodeJson _list = __data.get<DecodeJson>("list");
		for(int i = 0; i < _list.getCount(); i++)
		{
			DecodeJson _data = _list.get<DecodeJson>(i);
            DecodeJson _s = _data.get<DecodeJson>("_s");

			GameObject cell = (GameObject)Instantiate(Resources.Load<GameObject>("CashLookItem"), m_itemList.transform);
			RectTransform _transform = cell.GetComponent<RectTransform>();
			CashLookItem item = cell.GetComponent<CashLookItem>();
            string _aType = _s.get<string>("a_type");
            item.SetTitle(GetNameTitle(_aType));
            // cost is parsed with the invariant culture, so a dot decimal reads the same under any
            // device locale. A non-numeric cost throws and stops the loop before the cursor is
            // moved, leaving rows already created in place.
            item.SetValue(float.Parse(_data.get<string>("cost"), CultureInfo.InvariantCulture), GetState(_data.get<string>("o_state")));
		}
		// kpage counts the rows already shown on the current page. Once it reaches loadCount, the
		// next request asks for the following page from its start.
		m_itemList.kpage += _list.getCount();
		if(m_itemList.kpage >= m_itemList.loadCount)
		{
			m_itemList.page++;
			m_itemList.kpage = 0;
		}
	}

    private JsonData GetCashSetNoteListJsonData(bool __mix=false)
    {
        JsonData _js = new JsonData();
        _js["count"] = m_itemList.loadCount;
        _js["admin"] = true;
        _js["where"] = new JsonData();
        _js["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
        _js["order"] = "id DESC";
        _js["dbName"] = "temp_cashset";
        _js["page"] = m_itemList.page;
        _js["kpage"] = m_itemList.kpage;
        if(__mix)
            return new JsonData { ["server"] = "game_masterShopNoteListGet", ["data"] = _js };
        return _js;
    }

    /// <summary>
    /// Maps the record's a_type code to a label; any code other than A or B gives an empty title.
    /// </summary>
    private string GetNameTitle(string __type)
    {
        switch(__type)
        {
            case "A":   return "提现(新人专享)";
            case "B":   return "提现";
        }
        return "";
    }

    private string GetState(string __type)
    {
        switch(__type)
        {
            case "A":   return "待放款";
            case "B":   return "已放款";
            case "C":   return "已驳回";
        }
        return "";
    }
}
