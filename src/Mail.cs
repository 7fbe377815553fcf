/*
 * Shows a paged list of mail notes fetched from the server and lets the user claim, mark read, or
 * open the target of each entry. Start posts the first list request, and Update watches the scroll
 * position so that ScrollToBottom can post the next page, with a five-second cooldown. Each reply
 * goes to AnalysisMailNoteList, which creates one MailItem per entry, wires its buttons back to
 * ControlMailGet, ControlMailRead or a canvas push, and then advances the page/kpage cursor. A
 * successful claim or read reloads the canvas and sets m_flushMark on the Mail of the reloaded
 * canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using LitJson;
using System.Globalization;

public class Mail : MonoBehaviour
{
    /// <summary>
    /// transform is the parent for new rows, loadCount is the page size, and page/kpage form the
    /// cursor sent with each list request; kpage counts rows already received within the current
    /// page.
    /// </summary>
    [System.Serializable]
	public struct ItemListStr
	{
		public RectTransform transform;
		public int page;
		public int kpage;
		public int loadCount;
	}

	public ItemListStr m_itemList;
	public ScrollRect m_scrollRect;
	/// <summary>
	/// Gates Update so that only one ScrollToBottom runs at a time; it is cleared when that
	/// coroutine starts and restored after its cooldown.
	/// </summary>
	private bool m_scrollBottomEn;
	/// <summary>
	/// Set only on a Mail reached through MainInit.ReloadCanvas after a successful claim or read,
	/// and exposed through GetFlushMark.
	/// </summary>
	private bool m_flushMark;

	void Awake()
	{
		m_scrollBottomEn = true;
		m_flushMark = false;
	}

	// Use this for initialization
	void Start ()
	{
		JsonData __postJson = GetMailNoteListJsonData();
		MainInit.LockLoading(true, false);
		// The callback unlocks loading before it checks the reply, so a reply that GetVisibleJson
		// rejects (null) still releases the lock and simply adds no rows.
		this.StartCoroutine( HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(__postJson), delegate(UnityWebRequest __request)
		{
			MainInit.UnlockLoading();
			DecodeJson __json = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if(__json != null)
			{
				AnalysisMailNoteList(__json);
			}
		}));
	}

	// Update is called once per frame
	void Update ()
	{
		// Scrollable distance. For example, content 1000 and viewport 800 give 200, so loading
		// fires once anchoredPosition.y passes 250; the offset > 0 test skips lists that fit
		// inside the viewport.
		float __offset = m_scrollRect.content.rect.height - m_scrollRect.viewport.rect.height;

		if(__offset < m_scrollRect.content.anchoredPosition.y - 50f && __offset > 0f && m_scrollBottomEn)
		{
			// Without the m_scrollBottomEn test, a new coroutine would start on every frame while
			// the list stays past the threshold.
			this.StartCoroutine(ScrollToBottom());
		}
	}

	public bool GetFlushMark()
	{
		return m_flushMark;
	}

	/// <summary>
	/// Ignored while another request holds the loading lock. On success the canvas is reloaded
	/// instead of this row being updated, so the new list is fetched from scratch.
	/// </summary>
	private void ControlMailGet(string __oid, string __lid)
	{
		if(MainInit.IsLoading() == false)
		{
			JsonData __postJson = GetMailNoteEditGetJsonData(__oid, __lid);
			MainInit.LockLoading(true, false);
			this.StartCoroutine( HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteEdit"), MainInit.BuildPostData(__postJson), delegate(UnityWebRequest __request)
			{
				MainInit.UnlockLoading();

				if(MainInit.GetVisibleJson(__request.downloadHandler.text) != null)
				{
					// The flag goes on the Mail of the reloaded canvas, not on this instance.
					MainInit.ReloadCanvas().GetComponent<Mail>().m_flushMark = true;
				}
			}));
		} 
	}

	/// <summary>
	/// Same flow as ControlMailGet, but it sends o_state "B" and no lid.
	/// </summary>
	private void ControlMailRead(string __oid)
	{
		if(MainInit.IsLoading() == false)
		{
			JsonData __postJson = GetMailNoteEditReadJsonData(__oid);
			MainInit.LockLoading(true, false);
			this.StartCoroutine( HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteEdit"), MainInit.BuildPostData(__postJson), delegate(UnityWebRequest __request)
			{
				MainInit.UnlockLoading();

				if(MainInit.GetVisibleJson(__request.downloadHandler.text) != null)
				{
					MainInit.ReloadCanvas().GetComponent<Mail>().m_flushMark = true;
				}
			}));
		}
	}

	private IEnumerator ScrollToBottom()
	{
		// Cleared even when the request below is skipped because loading is locked, so a busy lock
		// still costs the full cooldown before the next try.
		m_scrollBottomEn = false;

		if(MainInit.IsLoading() == false)
		{
            JsonData __postJson = GetMailNoteListJsonData();
            MainInit.LockLoading(true, false);
            // The post runs as its own coroutine, so the cooldown below starts at once and does
            // not wait for the response.
            this.StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_masterShopNoteListGet"), MainInit.BuildPostData(__postJson), delegate (UnityWebRequest __request)
            {
                MainInit.UnlockLoading();
                DecodeJson __json = MainInit.GetVisibleJson(__request.downloadHandler.text);
                if (__json != null)
                {
                    AnalysisMailNoteList(__json);
                }
            }));
        }

		yield return new WaitForSeconds(5f);

		m_scrollBottomEn = true;

		yield break;
	}

	/// <summary>
	/// Appends rows under m_itemList.transform without removing earlier ones, so each page extends
	/// the list.
	/// </summary>
	private void AnalysisMailNoteList(DecodeJson __data)
	{
		// These three delegates are shared by every row; each MailItem passes back its own stored
		// ids when a button is clicked.
		System.Action<string, string> __getterAction = delegate (string __oid, string __lid)
		{
			ControlMailGet(__oid, __lid);
		};

		System.Action<string> __readAction = delegate (string __oid)
		{
			ControlMailRead(__oid);
		};

		// Only temp_task and temp_server open a box; any other name does nothing.
		System.Action<string, string> __lookAction = delegate (string __tempName, string __tid)
		{
			if(__tempName == "temp_task")
			{
				MainInit.PushCanvas("TaskBox", "任务详情", null).GetComponent<TaskBox>().SetId(__tid);
			}
            else if (__tempName == "temp_server")
            {
                MainInit.PushCanvas("ServerBox", "服务详情", null).GetComponent<ServerBox>().SetId(__tid);
            }

        };

        DecodeJson __list = __data.get<DecodeJson>("list");

        for (int __i = 0; __i < __list.getCount(); __i++)
        {
            DecodeJson __single = __list.get<DecodeJson>(__i);

            // The "_s" object supplies id and target_name, and the outer record supplies o_state,
            // cost, orid, oid and target_id.
            DecodeJson __single2 = __single.get<DecodeJson>("_s");
            
            GameObject __item = Instantiate(Resources.Load<GameObject>("MailItem"), m_itemList.transform);
			RectTransform __itemTs = __item.GetComponent<RectTransform>();
			MailItem __itemObj = __item.GetComponent<MailItem>();
			// id selects this row's title, detail text and lid.
			int __index = int.Parse(__single2.get<string>("id"));

			string __orState = __single.get<string>("o_state");
            string tempName = __single2.get<string>("target_name");
            // InvariantCulture makes "12.5" parse the same way whatever the device locale is.
            float __cost = float.Parse(__single.get<string>("cost"), CultureInfo.InvariantCulture);

            __itemObj.SetTitle(GetTitle(__index));
			__itemObj.SetDetail(GetDetail(__index, __cost, __single.get<string>("orid")));
			// Example: o_state "A", cost 0, target temp_task shows read and look but not getter,
			// because getter needs a state other than "C" and a cost above zero.
			__itemObj.SetButtons(__orState!="C" && __cost>0? __getterAction:null, __orState=="A"? __readAction:null, (tempName== "temp_task" || tempName== "temp_server") ? __lookAction : null);
			__itemObj.SetNew((__orState=="A"));
			// Ids that GetLid does not list give "0".
			__itemObj.SetLid(GetLid(__index).ToString());
			__itemObj.SetOid(__single.get<string>("oid"));
			__itemObj.SetTid(__single.get<string>("target_id"));
			__itemObj.SetTempName(__single2.get<string>("target_name"));
		}

		// Example with loadCount 10: a reply of 4 rows sets kpage to 4 and keeps page, and a later
		// reply of 6 reaches 10, so page rises by one and kpage returns to 0. An empty reply
		// leaves the cursor unchanged.
		m_itemList.kpage += __list.getCount();

		if(m_itemList.kpage >= m_itemList.loadCount)
		{
			m_itemList.page += 1;
			m_itemList.kpage = 0;
		}
	}

	/// <summary>
	/// The request filters on the current user's guid and sorts by id descending. With __mix true,
	/// the payload is wrapped with the endpoint under "server" and the payload under "data".
	/// </summary>
	private JsonData GetMailNoteListJsonData(bool __mix = false)
	{
		JsonData __json = new JsonData();

		__json["count"] = m_itemList.loadCount;
		__json["where"] = new JsonData();
		__json["where"]["getter_guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		__json["dbName"] = "temp_letter";
		__json["admin"] = true;
		__json["order"] = "id DESC";
		__json["page"] = m_itemList.page;
		__json["kpage"] = m_itemList.kpage;

		if(__mix) return new JsonData(){["server"] = "game_masterShopNoteListGet", ["data"] = __json};

		return __json;
	}

	/// <summary>
	/// Sends o_state "C" together with the lid from GetLid for the given oid.
	/// </summary>
	private JsonData GetMailNoteEditGetJsonData(string __oid, string __lid, bool __mix = false)
	{
		JsonData __json = new JsonData();

		__json["dbName"] = "temp_letter";
		__json["oid"] = __oid;
		__json["admin"] = true;

		__json["dat"] = new JsonData();
		__json["dat"]["o_state"] = "C";
		__json["dat"]["lid"] = __lid;

		if(__mix) return new JsonData(){["server"] = "game_masterShopNoteEdit", ["data"] = __json};

		return __json;
	}

	private JsonData GetMailNoteEditReadJsonData(string __oid, bool __mix = false)
	{
		JsonData __json = new JsonData();

		__json["dbName"] = "temp_letter";
		__json["oid"] = __oid;
		__json["admin"] = true;

		__json["dat"] = new JsonData();
		__json["dat"]["o_state"] = "B";

		if(__mix) return new JsonData(){["server"] = "game_masterShopNoteEdit", ["data"] = __json};

		return __json;
	}

	/// <summary>
	/// Ids outside 1–18 give an empty title.
	/// </summary>
	private string GetTitle(int __index)
	{
		string __result = "";

		switch(__index)
		{
		case 1: __result = "红包任务已完成"; break;
		case 2: __result = "红包任务未通过审核"; break;
		case 3: __result = "服务已审核"; break;
		case 4: __result = "服务未通过审核"; break;
		case 5: __result = "好友发布任务"; break;
		case 6: __result = "邀请好友奖励"; break;
		case 7: __result = "邀请好友达成数量奖励"; break;
		case 8: __result = "提现被驳回"; break;
		case 9: __result = "提现已放款"; break;
		case 10: __result = "城主收益"; break;
		case 11: __result = "城主体系形成"; break;
		case 12: __result = "城主体系收益"; break;
		case 13: __result = "活动礼品拒绝发货"; break;
		case 14: __result = "活动礼品已发货"; break;
		case 15: __result = "红包发布已审核"; break;
		case 16: __result = "红包发布未通过审核"; break;
		case 17: __result = "普通红包"; break;
		case 18: __result = "提现被驳回"; break;
		}

		return __result;
	}

	private string GetDetail(int __index, float __cost, string __orid)
	{
		// N4 gives four decimals with group separators in the current culture, for example 1234.5
		// becomes "1,234.5000" under en-US.
		string __costStr = string.Format("{0:N4}", __cost);

		string __result = "";

		// Some texts embed orid in brackets or the formatted cost; ids outside 1–18 give an empty
		// string.
		switch(__index)
		{
		case 1: __result = "您提交的红包任务[" + __orid + "]已审核通过，获得金币" + __costStr + "，请尽快领取！"; break;
		case 2: __result = "很抱歉，您提交的红包任务[" + __orid + "]未通过审批！"; break;
		case 3: __result = "您提交的服务["+__orid+"]已审核通过！"; break;
		case 4: __result = "很抱歉，您提交的服务["+__orid+"]未通过审批！"; break;
		case 5: __result = "您的好友抢到了红包，您将获得邀请币" + __costStr + "，请尽快领取！"; break;
		case 6: __result = "您的好友充值了任务币，您将获得邀请币" + __costStr + "，请尽快领取！"; break;
		case 7: __result = "您的好友进入了平台并达到指定数量，您将获得邀请币" + __costStr + "，请尽快领取！"; break;
		case 8: __result = "很抱歉，您的提现被驳回，请与管理员联系了解详情！"; break;
		case 9: __result = "您的提现已审核通过，请尽快到微信查看红包！"; break;
		case 10: __result = "您的徒弟成为了城主，您将获得金币" + __costStr + "，请尽快领取！"; break;
		case 11: __result = "您的好友群城主数已达到三名或更多，城主群体系已形成！"; break;
		case 12: __result = "您的徒弟的徒弟成为了城主，您将获得金币" + __costStr + "，请尽快领取！"; break;
		case 13: __result = "很抱歉，您的活动礼品被拒绝发货，请与管理员联系了解详情！"; break;
		case 14: __result = "您的活动礼品已发货，近期请留意收货地址！"; break;
		case 15: __result = "您提交的任务[" + __orid + "]已审核通过！"; break;
		case 16: __result = "很抱歉，您提交的任务[" + __orid + "]未通过审批！"; break;
		case 17: __result = "开启普通红包，获得金币" + __costStr + "，请尽快领取！"; break;
		case 18: __result = "很抱歉，您的提现被驳回，请与管理员联系了解详情！"; break;
		}

		return __result;
	}

	/// <summary>
	/// Maps a row id to the lid that ControlMailGet sends; ids 1 and 17 both map to 1, and unlisted
	/// ids give 0.
	/// </summary>
	private int GetLid(int __index)
	{
		int __result = 0;

		switch(__index)
		{
		case 1: __result = 1; break;
		case 4: __result = 5; break;
		case 5: __result = 6; break;
		case 6: __result = 7; break;
		case 7: __result = 14; break;
		case 8: __result = 9; break;
		case 10: __result = 12; break;
		case 12: __result = 13; break;
		case 16: __result = 15; break;
		case 17: __result = 1; break;
		case 18: __result = 21; break;

		default:
			break;
		}

		return __result;
	}

}
