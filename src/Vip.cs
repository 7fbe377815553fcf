/*
 * Drives a VIP upgrade page. On start it sends five queries in one batched post: prompt values,
 * the player's own record, a first page of VIP referrals, a task file and the upgrade price. From
 * the replies it fills the detail text, the money, the VIP flag and the upgrade button, then
 * builds one row per referral. Scrolling past the bottom loads the next page through the same
 * row-building path. Each batch holds the loading lock until its reply arrives, and the layout is
 * resized after every content change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.Events;
using LitJson;
using System.Globalization;

public class Vip : MonoBehaviour
{
	/// <summary>
	/// Top banner whose height follows its width: imageRat is height divided by width, and width
	/// holds the last screen width applied, so the banner is resized only when the screen width
	/// changes.
	/// </summary>
	[Serializable]
	public struct VipTopStr
	{
		public RectTransform transform;
		public float imageRat;
		[HideInInspector] public float width;
	}
	[Serializable]
	public struct DetailStr
	{
		public ToolsEx tools;
		public Text value1;
		public Text value2;
	}
	[Serializable]
	public struct ButtonStr
	{
		public Text name;
		public Button submit;
	}
	/// <summary>
	/// Paging cursor for the referral list: loadCount is the page size, page is the page number
	/// sent and kpage counts rows already loaded within that page.
	/// </summary>
	[Serializable]
	public struct ItemListStr
	{
		public RectTransform transform;
		public ToolsEx tools;
		public int page;
		public int kpage;
		public int loadCount;
	}
	public DetailStr m_detail = new DetailStr();
	public ToolsEx m_tools;
	public VipTopStr m_vipTop;
	public ButtonStr m_submit;
	public ItemListStr m_itemList;
	public ScrollRect m_scrollRect;
	private bool m_isVip;
	/// <summary>
	/// Cleared while a bottom-scroll load is cooling down, so one drag past the end starts at most
	/// one load every five seconds.
	/// </summary>
	private bool m_scrollBottomEn;
	private float m_money;

	// Use this for initialization
	void Awake () {
		m_scrollBottomEn = true;
		// Zero never equals a real screen width, so the first Update always sizes the banner.
		m_vipTop.width = 0;
		m_money = 0;
	}
	void Start ()
	{
		JsonData __data = new JsonData();
		__data["serverDatas"] = new JsonData();
		// The reply's "datas" array follows this order: 0 prompt values, 1 own record, 2
		// referrals, 3 task file, 4 price. The indexes read below depend on it.
		__data["serverDatas"].Add(GetMaskJsonData(true));
		__data["serverDatas"].Add(GetMineJsonData(true));
		__data["serverDatas"].Add(GetUserListJsonData(true));
		__data["serverDatas"].Add(GetTaskMaxJsonData(true));
		__data["serverDatas"].Add(GetChongzhiVipJsonData(true));

		MainInit.LockLoading(true);
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(__data), delegate (UnityWebRequest __request)
		{
			MainInit.UnlockLoading();

			DecodeJson _jsonObj = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if (_jsonObj != null) {
				DecodeJson _datas = _jsonObj.get<DecodeJson>("datas");
				AnalysisMineAndMaskData(
					_datas.get<DecodeJson>(1),
					_datas.get<DecodeJson>(0),
					_datas.get<DecodeJson>(3),
					_datas.get<DecodeJson>(4)
				);
				AnalysisUserListData(_datas.get<DecodeJson>(2));
			}
		}));
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_vipTop.width != Screen.width) {
			// Example: a banner 1080 wide with imageRat 0.5 is set to 540 high; only the height
			// changes.
			float __height = m_vipTop.transform.rect.width * m_vipTop.imageRat;
			m_vipTop.transform.sizeDelta = new Vector2(m_vipTop.transform.sizeDelta.x, __height);
			m_vipTop.width = Screen.width;
			StartCoroutine(Resize());
		}
		// Scrollable distance: content height minus viewport height. A load starts when the
		// content is dragged more than 50 units past it and the content is taller than the
		// viewport.
		float __scrollLengh = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;
		if (__scrollLengh < m_scrollRect.content.anchoredPosition.y - 50 &&
			__scrollLengh > 0 &&
			m_scrollBottomEn) {
			StartCoroutine(ScrollToBottom());
		}
	}
	IEnumerator Resize()
	{
		// Waits for the frame's layout pass so AutoHeight measures the children at their new
		// sizes.
		yield return new WaitForEndOfFrame();
		m_detail.tools.AutoHeight();
		m_itemList.tools.AutoHeight();
		m_tools.AutoHeight();
	}
	IEnumerator ScrollToBottom()
	{
		// The five-second cooldown runs even when no request is sent because a load is in progress
		// or the list is hidden.
		m_scrollBottomEn = false;
		if (!MainInit.IsLoading() && m_itemList.tools.gameObject.activeSelf) {
			// Unbatched form, so the reply is a single user-list result that AnalysisUserListData
			// reads directly.
			JsonData __data = GetUserListJsonData();
			MainInit.LockLoading(true);
			StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_userListGet"), MainInit.BuildPostData(__data), delegate (UnityWebRequest __request)
			{
				MainInit.UnlockLoading();

				DecodeJson _jsonObj = MainInit.GetVisibleJson(__request.downloadHandler.text);
				if (_jsonObj != null) {
					AnalysisUserListData(_jsonObj);
				}
			}));
		}
		yield return new WaitForSeconds(5);
		m_scrollBottomEn = true;
	}
	/// <summary>
	/// Checks run in order: an active request blocks the call, then an existing VIP gets an alert,
	/// then a cost above m_money offers a recharge page. Only after the user confirms is the
	/// purchase posted. On success the canvas reloads, which refetches every value.
	/// </summary>
	void VipChongzhi(string __id, float __cost)
	{
		if (!MainInit.IsLoading()) {
			if (m_isVip) {
				MainInit.Alert("您已经是城主，请勿重复开通");
			} else if(__cost > m_money) {
				MainInit.Alert("您当前的任务币不足", delegate
				{
					MainInit.PushCanvas("Chongzhi", "任务币充值");
				});
			} else {
				MainInit.MessageShow("是否确定开通该等级的城主？", delegate
				{
					JsonData __data = GetVipNoteAddJsonData(__id);
					MainInit.LockLoading(true);
					StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteAdd"), MainInit.BuildPostData(__data), delegate (UnityWebRequest __request)
					{
						MainInit.UnlockLoading();

						DecodeJson _jsonObj = MainInit.GetVisibleJson(__request.downloadHandler.text);
						if (_jsonObj != null) {
							MainInit.Alert("开通成功");
							MainInit.ReloadCanvas();
						}
					}));
					// Hides the confirm dialog as soon as the request starts, without waiting for
					// the reply.
					MainInit.MessageHide();
				});
			}
		}
	}

	//=================================================================================================================
	private void AnalysisMineAndMaskData(DecodeJson __dataUser, DecodeJson __dataMask, DecodeJson __taskMaxList, DecodeJson __chongzhiList)
	{
		DecodeJson _list1 = __dataUser.get<DecodeJson>("list");
		DecodeJson _list2 = __dataMask.get<DecodeJson>("list");
		// Runs only when the player's own record came back. The prompt list is then expected to
		// hold two rows, as GetMaskJsonData requests.
		if (_list1.getCount() > 0) {
			DecodeJson _val1 = _list1.get<DecodeJson>(0);
			m_isVip = _val1.get<string>("is_vip") == "Y";
			int _templevel = int.Parse(_val1.get<string>("vip_level"));
			// Invariant culture, so a server value such as "12.5" parses the same on devices that
			// use a comma decimal separator.
			m_money = float.Parse(_val1.get<string>("money_task"), CultureInfo.InvariantCulture);

			DecodeJson _val2 = _list2.get<DecodeJson>(0);
			DecodeJson _val3 = _list2.get<DecodeJson>(1);
			SetDetailText(_val2.get<string>("arg_1"), _val3.get<string>("arg_1"));

			DecodeJson _taskList = DecodeJson.begin(__taskMaxList.get<string>("text"));
			DecodeJson _val4 = __chongzhiList.get<DecodeJson>("list").get<DecodeJson>(0);
			float _cost = float.Parse(_val4.get<string>("cost"), CultureInfo.InvariantCulture);
			m_submit.name.text = _cost + "个任务币开通城主";
			// The listener keeps the parsed cost, which VipChongzhi compares with m_money when
			// clicked.
			m_submit.submit.onClick.AddListener(delegate ()
			{
				VipChongzhi("1", _cost);
			});

			StartCoroutine(Resize());
		}
	}
	private void AnalysisUserListData(DecodeJson __data)
	{
		DecodeJson _list1 = __data.get<DecodeJson>("list");
		JsonData _data = new JsonData();
		List<string> _guidIDs = new List<string>();
		Dictionary<string, int> _dic1 = new Dictionary<string, int>();
		_data["serverDatas"] = new JsonData();
		// Batch slot 0 holds per-referral cost sums. Slot i+1 holds the VIP-child count for
		// _guidIDs[i], and _dic1 maps each guid to that slot. _guidIDs is filled by the call on
		// this line.
		_data["serverDatas"].Add(GetCensus1CaseJsonData(MainInit.SingleArraySliceToString(_list1, "guid_id", false, _guidIDs), true));
		for (int i = 0; i < _guidIDs.Count; i++) {
			_data["serverDatas"].Add(GetUserCountJsonData(_guidIDs[i], true));
			_dic1[_guidIDs[i]] = i + 1;
		}
		MainInit.LockLoading(true);
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(_data), delegate (UnityWebRequest __request)
		{
			MainInit.UnlockLoading();

			DecodeJson _jsonObj = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if (_jsonObj != null) {
				DecodeJson _datas = _jsonObj.get<DecodeJson>("datas");
				DecodeJson _tdate1 = _datas.get<DecodeJson>(0).get<DecodeJson>("list");
				for (int i = 0; i < _list1.getCount(); i++) {
					DecodeJson _val = _list1.get<DecodeJson>(i);
					GameObject _obj = Instantiate(Resources.Load<GameObject>("VipItem"), m_itemList.transform);
					RectTransform _objRect = _obj.GetComponent<RectTransform>();
					VipItem _vipItem = _obj.GetComponent<VipItem>();
					string _guidID = _val.get<string>("guid_id");
					string _count = "0";
					// The cost sum is read from the key "cost_sum_" followed by the referral's
					// guid in the grouped census result.
					float _money = _tdate1.get<float>("cost_sum_" + _guidID);
					_vipItem.SetName(_val.get<string>("name"));
					_vipItem.SetPic(_guidID);
					// The count stays "0" when the guid has no slot or its count query returned no
					// rows.
					if (_dic1.ContainsKey(_guidID)) {
						DecodeJson _ldata1 = _datas.get<DecodeJson>(_dic1[_guidID]).get<DecodeJson>("list");
						if (_ldata1.getCount() > 0) {
							_count = _ldata1.get<DecodeJson>(0).get<string>("_sum_id");
						}
					}
					_vipItem.SetCount(_count);
					_vipItem.SetMoney(_money);
					StartCoroutine(Resize());
				}
				// Example with loadCount 10: a load of 10 rows makes kpage 10, so page advances
				// and kpage resets to 0. A load of 4 rows leaves kpage at 4, and the next request
				// asks for the same page again, offset by kpage.
				m_itemList.kpage += _list1.getCount();
				if (m_itemList.kpage >= m_itemList.loadCount) {
					m_itemList.page ++;
					m_itemList.kpage = 0;
				}
			}
		}));
	}
	private void SetDetailText(string __x1, string __x2)
	{
		m_detail.value1.text = "每发展1名您的好友成为代理，您将获得" + __x1 + "金币奖励。";
		m_detail.value2.text = "当你有3名或3名以上好友成为代理时，您将形成自己的收入体系，" +
			"无论是下级代理发展的代理，还是下级的下级发展的代理...（无限级）," +
			"您都能获得" + __x2 + "金币奖励（真正实现躺赚）";
	}
	//=================================================================================================================
	private JsonData GetChongzhiVipJsonData(bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["page"] = 0;
		__data["count"] = 1;
		__data["where"] = new JsonData();
		__data["where"]["id"] = MainInit.BuildWhere(1, "1");
		__data["dbName"] = "temp_chongzhi";
		if (__mix) {
			return new JsonData { ["server"] = "game_masterShopListGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	private JsonData GetMaskJsonData(bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["page"] = 0;
		// Two rows are requested; AnalysisMineAndMaskData reads rows 0 and 1.
		__data["count"] = 2;
		__data["where"] = new JsonData();
		__data["where"]["id"] = MainInit.BuildWhere(3, "[4,5]");
		__data["dbName"] = "temp_mast";
		if (__mix) {
			return new JsonData { ["server"] = "game_masterShopListGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	/// <summary>
	/// Builds one grouped query over the player's census notes: rows are grouped by done_guid_id
	/// and cost is summed into cost_sum.
	/// </summary>
	private JsonData GetCensus1CaseJsonData(string __ids, bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["dbName"] = "temp_census";
		__data["wheres"] = new JsonData();
		JsonData _note = new JsonData();
		_note["note"] = new JsonData();
		_note["note"]["n"] = "?";
		_note["note"]["w"] = new JsonData();
		_note["note"]["w"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		_note["note"]["w"]["temp_census_id"] = MainInit.BuildWhere(1, "1");
		__data["wheres"].Add(_note);
		__data["calsgroup"] = "done_guid_id";
		__data["calculate"] = new JsonData();
		__data["calculate"]["cost"] = "cost_sum";
		if (__mix) {
			return new JsonData { ["server"] = "game_masterShopNoteFastGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	private JsonData GetTaskMaxJsonData(bool __mix = false) {
		JsonData __data = new JsonData();
		__data["path"] = "../" + MainInit.GetWebTempFile("task_max_value.chao");
		if (__mix) {
			return new JsonData { ["server"] = "game_fileGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	private JsonData GetUserCountJsonData(string __guidID, bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["page"] = 0;
		__data["where"] = new JsonData();
		__data["where"]["is_vip"] = MainInit.BuildWhere(1, "Y");
		__data["where"]["parent_guid_id"] = MainInit.BuildWhere(1, __guidID);
		__data["select"] = new JsonData();
		// Sums the guid column into the "_sum_id" field that AnalysisUserListData reads as the
		// count.
		__data["select"]["guid_id"] = MainInit.BuildSelect(2, "_sum_id");
		if (__mix) {
			return new JsonData { ["server"] = "game_userListGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	private JsonData GetMineJsonData(bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["page"] = 0;
		__data["count"] = 1;
		__data["admin"] = true;
		__data["where"] = new JsonData();
		__data["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		if (__mix) {
			return new JsonData { ["server"] = "game_userListGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	/// <summary>
	/// Page size and cursor come from m_itemList, so each call asks for the rows that follow the
	/// ones already shown.
	/// </summary>
	private JsonData GetUserListJsonData(bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["count"] = m_itemList.loadCount;
		__data["where"] = new JsonData();
		__data["where"]["parent_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		__data["where"]["is_vip"] = MainInit.BuildWhere(1, "Y");
		__data["page"] = m_itemList.page;
		__data["kpage"] = m_itemList.kpage;
		if (__mix) {
			return new JsonData { ["server"] = "game_userListGet", ["data"] = __data };
		} else {
			return __data;
		}
	}
	private JsonData GetVipNoteAddJsonData(string __id, bool __mix = false)
	{
		JsonData __data = new JsonData();
		__data["dbName"] = "temp_chongzhi";
		__data["id"] = __id;
		__data["dat"] = new JsonData();
		__data["dat"]["paytype"] = "A";
		if (__mix) {
			return new JsonData { ["server"] = "game_masterShopNoteAdd", ["data"] = __data };
		} else {
			return __data;
		}
	}
}
