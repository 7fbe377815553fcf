/*
 * Walks a reviewer through pending task submissions one at a time. BeginLoad posts one combined
 * request for a single pending note plus its task. AnalysisTaskList then fetches the submitter's
 * user record, and PushAllMessage appends a SaveBufferStr to bufferList and shows it. Prev and
 * next move m_control.index through bufferList, and next past the end loads another. Approve or
 * reject posts an edit for the current oid, removes that entry and sets m_flushMark, while
 * m_shownCount lets image callbacks tell whether their submission is still the one shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;
using ZXing;
using ZXing.QrCode;
using System.Globalization;

public class TaskVerify : MonoBehaviour {

	/// <summary>
	/// One loaded submission as kept in bufferList; cost stays a string until shown, oid is split
	/// on '_' to build image paths, and image2 lists the submitted file names.
	/// </summary>
	public struct SaveBufferStr {
		public string sendGuidId;
		public string title;
		public string name;
		public string cost;
		public string pic;
		public string oid;
		public DecodeJson image1;
		public DecodeJson image2;
	}

	public GameObject m_canvas;

	public Text m_name;
	public Button m_next;
	public Button m_prev;
	public Button m_ok;
	public Button m_cancle;
	public RawImage m_pic;

	[System.Serializable]
	public struct PicStr {
		public RawImage m_pic1;
		public RawImage m_pic2;
		public RectTransform transform;
	}
	/// <summary>
	/// Image slots for a submission, one slot per submitted image; a list with more images than
	/// slots shows none.
	/// </summary>
	[System.Serializable]
	public struct VerifyStr {
		public PicStr[] pics;
		/// <summary>
		/// Height-to-width ratio applied to every slot in Update, e.g. a slot 300 wide with ratio
		/// 0.75 gets height 225.
		/// </summary>
		public float imageRat;
		[HideInInspector]
		public float width;
	}

	public VerifyStr m_verify;

	public Text m_title;
	public Text m_cost;

	/// <summary>
	/// index is -1 while nothing is shown; otherwise it points into bufferList at the displayed
	/// entry.
	/// </summary>
	public struct ControlStr {
		public List<SaveBufferStr> bufferList;
		public int index;
	}

	public ControlStr m_control;

	public ToolsEx m_tools;
	public ToolsEx m_lookTools;

	public RectTransform m_detail;

	/// <summary>
	/// Sent as the page of the note list request; it rises by one per pushed submission and drops
	/// by one per handled one.
	/// </summary>
	private int page		= 0;
	private string m_id		= "";
	/// <summary>
	/// Counts the submissions shown. Pictures that arrive for an earlier showing are dropped.
	/// </summary>
	private int m_shownCount	= 0;
	/// <summary>
	/// Set true once an approve or reject succeeds and read through GetFlushMark; only Awake sets
	/// it back to false.
	/// </summary>
	private bool m_flushMark= false;

	void Awake () {
		// Starting at -1 makes ControlTask ignore clicks until a submission is shown.
		m_control.index			= -1;
		page					= 0;
		m_flushMark				= false;
	}
	
	void Start () {
		// Created before BeginLoad because the load callbacks append to it.
		m_control.bufferList	= new List<SaveBufferStr>();
		
		// The canvas stays hidden until AnalysisTaskList finds a submission to show.
		m_canvas.SetActive(false);
		
		BeginLoad();
		
		m_prev.onClick.AddListener(delegate {

			if (m_control.index > 0) {
				m_control.index--;
				SetAllMessage(m_control.bufferList[m_control.index]);
			}
		});
		
		m_next.onClick.AddListener(delegate {

			// At the last entry, next asks the server for another submission instead of wrapping.
			if (m_control.index < m_control.bufferList.Count - 1) {
				m_control.index++;
				SetAllMessage(m_control.bufferList[m_control.index]);
			}else {
				BeginLoad();
			}
		});
		
		m_ok.onClick.AddListener(delegate {
			ControlTask(true);
		});
		
		m_cancle.onClick.AddListener(delegate {
			ControlTask(false);
		});
	}
	
	void Update () {
		if (m_verify.width != Screen.width) {
			for(int i = 0;i < m_verify.pics.Length;i++) {
				float height		= m_verify.pics[i].transform.rect.width * m_verify.imageRat;
				m_verify.pics[i].transform.sizeDelta	= new Vector2(m_verify.pics[i].transform.sizeDelta.x,height);
			}

			m_verify.width		= Screen.width;
			// Resize waits for the end of the frame so AutoHeight measures the new slot heights.
			StartCoroutine(Resize());
		}
	}

	public void SetId(string __id) {
		m_id				= __id;
	}

	public bool GetFlushMark() {
		return m_flushMark;
	}

	/// <summary>
	/// Both requests go in one post, each wrapped by __mix; the response's datas hold the note list
	/// at index 0 and the task at index 1, matching the Add order. Loading stays locked until the
	/// response, and a null result leaves everything unchanged.
	/// </summary>
	void BeginLoad() {
		
		JsonData mixData		= new JsonData();
		mixData["serverDatas"]	= new JsonData();
		
		mixData["serverDatas"].Add(GetVerifyNoteListJsonData(true));
		mixData["serverDatas"].Add(GetTaskListJsonData(true));
		
		MainInit.LockLoading();

		StartCoroutine(HttpLoad.DynPost(
			MainInit.GetPostUrl("game_mixPost"),
			MainInit.BuildPostData(mixData),
			delegate (UnityWebRequest __request) {

				MainInit.UnlockLoading();
				DecodeJson ret						= MainInit.GetVisibleJson(__request.downloadHandler.text);
				if (ret != null) {
					DecodeJson datas				= ret.get<DecodeJson>("datas");
			
					AnalysisTaskList(
						datas.get<DecodeJson>(0),
						datas.get<DecodeJson>(1));
				}
			}));
	}

	void ControlTask(bool __isOk) {

		// Ignored while a request is running or while nothing is shown.
		if (MainInit.IsLoading() == false && m_control.index >= 0) {
			string title	= __isOk ? "审核通过" : "拒绝通过";
			MainInit.MessageShow(
				"是否确定" + title + "？",
				delegate () {

					// The oid is read when the dialog is confirmed, from whatever entry is current
					// then.
					JsonData jsonData	= GetTaskNoteEditJsonData(
						__isOk,
						m_control.bufferList[m_control.index].oid
						);
			
					MainInit.LockLoading();
			
					StartCoroutine(HttpLoad.DynPost(
						MainInit.GetPostUrl("game_masterShopNoteEdit"),
						MainInit.BuildPostData(jsonData),
						delegate (UnityWebRequest __request) {
			
							MainInit.UnlockLoading();
							DecodeJson ret		= MainInit.GetVisibleJson(__request.downloadHandler.text);
							if (ret != null) {
								m_flushMark			= true;
								// After removal the index steps back, e.g. three entries at index
								// 2 becomes two at index 1; removing the first entry shows the new
								// first, and an emptied list hides the canvas and loads again.
								page--;
								m_control.bufferList.RemoveAt(m_control.index);
								m_control.index--;
								if (m_control.index < 0) {
									if (m_control.bufferList.Count == 0) {
										m_canvas.SetActive(false);
										BeginLoad();
									}else {
										m_control.index	= 0;
										SetAllMessage(m_control.bufferList[m_control.index]);
									}
								}else {
									SetAllMessage(m_control.bufferList[m_control.index]);
								}
							}
						}));
					
					// The dialog is hidden right after the post starts, not when its response
					// arrives.
					MainInit.MessageHide();
				});

		}
	}

	void SetAllMessage(SaveBufferStr __buffer) {
		// Incremented first so image callbacks started for an earlier showing see a different
		// count and drop their result.
		m_shownCount++;
		m_title.text											= MainInit.FixString(__buffer.title,20);
		m_name.text												= "提交人:" + MainInit.FixString(__buffer.name,10);
		// A cost that is not an invariant-culture number makes float.Parse throw here.
		SetCost(float.Parse(__buffer.cost, CultureInfo.InvariantCulture));
		SetVerfyAndPeople(__buffer.pic,__buffer.oid,__buffer.image1,__buffer.image2);
		SetPic(__buffer.sendGuidId);
	}

	void PushAllMessage(string __title,string __sendGuidId,
		string __name,string __cost,
		string __pic,string __oid,
		DecodeJson __images1,DecodeJson __images2) {

		SaveBufferStr sbs	= new SaveBufferStr();
		sbs.sendGuidId		= __sendGuidId;
		sbs.cost			= __cost;
		sbs.name			= __name;
		sbs.pic				= __pic;
		sbs.oid				= __oid;
		sbs.title			= __title;
		sbs.image1			= __images1;
		sbs.image2			= __images2;

		m_control.bufferList.Add(sbs);

		SetAllMessage(sbs);

		// The index is set after SetAllMessage, pointing at the newly appended entry.
		m_control.index = m_control.bufferList.Count - 1;
	}

	public void SetPic(string __guidID) {
		// Captured so a picture arriving after another submission is shown does not overwrite it.
		int _shown							= m_shownCount;
		StartCoroutine(HttpLoad.DynImage(
			MainInit.GetWebSite() + MainInit.GetWebDataFile(
				__guidID + "/head.jpg"),
			delegate (Texture __texture) {
				if (_shown == m_shownCount) {
					m_pic.texture				= __texture;
				}
			},
			3600
			));
	}

	void SetVerfyAndPeople(string __id,string __oid,DecodeJson __images1,DecodeJson __images2) {

		// Every slot is hidden first; only slots matching the new submission's images are shown
		// again.
		for(int i = 0;i < m_verify.pics.Length;i++) {
			m_verify.pics[i].transform.gameObject.SetActive(false);
			m_lookTools.SetKeeyBottom(true,m_detail);
			StartCoroutine(Resize());
		}

		string[] _oidArr					= __oid.Split('_');
		int _shown							= m_shownCount;
		// Images load only when they fit the slots and the oid has exactly two parts, e.g. "12_7"
		// gives the folder temp_task_dat/12/7/submit/.
		if (	__images2.getCount() <= m_verify.pics.Length
			&&	_oidArr.Length == 2) {

			for(int _i = 0;_i < __images2.getCount();_i++) {

				// A copy of the loop variable, since a for loop's variable is shared by every
				// closure and would read its final value in each callback.
				int _inx			= _i;
		StartCoroutine(HttpLoad.DynImage(
			MainInit.GetWebSite() + MainInit.GetWebOtherFile(
			"temp_task_dat/" +
			_oidArr[0] + "/" +
			_oidArr[1] + "/" +
			"submit/c/" +
			__images2.get<string>(_i))
,
			delegate (Texture __texture) {
								
			// The submit/c/ image fills the slot first. Once it arrives, the submit/s/ image is
			// requested and replaces it. Both are dropped once another submission is shown.
			if (_shown != m_shownCount) {
				return;
			}
			m_verify.pics[_inx].m_pic2.texture		= __texture;
			// When the last slot's first image arrives, the layout height is recomputed.
			if (_inx == (__images2.getCount() - 1)) {
			StartCoroutine(Resize());
			}
				StartCoroutine(HttpLoad.DynImage(
				MainInit.GetWebSite() + MainInit.GetWebOtherFile(
				"temp_task_dat/" +
				_oidArr[0] + "/" +
				_oidArr[1] + "/" +
				"submit/s/" +
				__images2.get<string>(_inx))
	,
				delegate (Texture __textureFinish) {
								
				if (_shown == m_shownCount) {
					m_verify.pics[_inx].m_pic2.texture	= __textureFinish;
				}
				},
				3600
				));
			},
			3600
			));

				// The slot is shown at once, before any of its images arrive.
				m_verify.pics[_inx].transform.gameObject.SetActive(true);
				m_lookTools.SetKeeyBottom(true,m_verify.pics[_inx].transform);
			}
		}
	}

	void SetCost(float __cost) {
		// {0:N2} adds grouping and two decimals, e.g. 1234.5 becomes "1,234.50", shown as
		// "+<size=80>1,234</size>.50". It is formatted with '.' as the decimal separator
		// whatever the device's culture.
		string[] vals		= string.Format(CultureInfo.InvariantCulture, "{0:N2}",__cost).Split('.');
		m_cost.text			= "+<size=80>" + vals[0] + "</size>." + vals[1];
	}

	IEnumerator Resize() {
		yield return new WaitForEndOfFrame();
		m_tools.AutoHeight();
	}

	/// <summary>
	/// Continues only when exactly one note and one task come back; otherwise nothing is shown.
	/// </summary>
	void AnalysisTaskList(DecodeJson __noteListData,DecodeJson __listData) {
		
		DecodeJson noteListGet		= __noteListData.get<DecodeJson>("list");
		DecodeJson listGet			= __listData.get<DecodeJson>("list");

		if (	noteListGet.getCount() == 1 &&
				listGet.getCount() == 1) {
			DecodeJson _noteItem	= noteListGet.get<DecodeJson>(0);
			DecodeJson _item		= listGet.get<DecodeJson>(0);

			string _guidID				= _noteItem.get<string>("guid_id");

			JsonData jsonData			= GetUserJsonData(_guidID);

			MainInit.LockLoading();
			StartCoroutine(HttpLoad.DynPost(
				MainInit.GetPostUrl("game_userListGet"),
				MainInit.BuildPostData(jsonData),
				delegate (UnityWebRequest __request) {

					MainInit.UnlockLoading();
					DecodeJson ret					= MainInit.GetVisibleJson(__request.downloadHandler.text);
					if (ret != null) {
						DecodeJson userList			= ret.get<DecodeJson>("list");
						if (userList.getCount() > 0) {
							DecodeJson _userItem	= userList.get<DecodeJson>(0);

							// The "_f" maps are keyed by the picture folders named in the
							// requests, "verify/" for the task and "submit/" for the note.
							DecodeJson rVerify		= _item.get<DecodeJson>("_f").get<DecodeJson>("verify/");
							DecodeJson rSubmit		= _noteItem.get<DecodeJson>("_f").get<DecodeJson>("submit/");

							m_canvas.SetActive(true);

							PushAllMessage(
								_item.get<string>("title"),
								_guidID,
								_userItem.get<string>("name"),
								_noteItem.get<string>("cost"),
								_noteItem.get<string>("temp_task_id"),
								_noteItem.get<string>("oid"),
								rVerify.get<DecodeJson>("dat"),
								rSubmit.get<DecodeJson>("dat")
								);
							// Counted only once a submission has been pushed.
							page++;
						}
					}
				}));
		}
	}

	/// <summary>
	/// Sets o_state to "D" on approval and "E" on rejection; ControlTask posts it unwrapped.
	/// </summary>
	JsonData GetTaskNoteEditJsonData(bool __isOk,string __oid,bool __mix = false) {
		JsonData userData		= new JsonData();
		userData["dbName"]		= "temp_task";
		userData["oid"]			= __oid;
		userData["dat"]			= new JsonData();
		userData["dat"]["o_state"]		= __isOk ? "D" : "E";
		userData["admin"]		= true;

		if (__mix) {
			return new JsonData{
				["server"]				= "game_masterShopNoteEdit",
				["data"]				= userData
			};
		}
		return userData;
	}

	/// <summary>
	/// Queries the user whose guid_id matches, first page only.
	/// </summary>
	JsonData GetUserJsonData(string __id,bool __mix = false) {
		JsonData userData		= new JsonData();
		userData["where"]		= new JsonData();
		userData["where"]["guid_id"]		= MainInit.BuildWhere(1,__id);
		userData["page"]		= 0;

		if (__mix) {
			return new JsonData{
				["server"]				= "game_userListGet",
				["data"]				= userData
			};
		}
		return userData;
	}

	/// <summary>
	/// Asks for one note per request, filtered to task m_id, the current user as master and state
	/// "C"; page picks which note.
	/// </summary>
	JsonData GetVerifyNoteListJsonData(bool __mix = false) {

		JsonData userData		= new JsonData();
		userData["count"]		= 1;
		userData["admin"]		= true;
		userData["other"]		= new JsonData();
		userData["other"]["path"]	= "temp_task_dat/";
		userData["other"]["dat"]	= new JsonData();
		userData["other"]["dat"]["pic"]	= new JsonData();
		userData["other"]["dat"]["pic"].Add("submit/");
		userData["where"]		= new JsonData();
		userData["where"]["temp_task_id"]	= MainInit.BuildWhere(1,m_id);
		userData["where"]["master_guid_id"]	= MainInit.BuildWhere(1,MainInit.GetMyGuidID());
		userData["where"]["o_state"]	= MainInit.BuildWhere(1,"C"); //审核中
		userData["dbName"]		= "temp_task";
		userData["page"]		= page;

		if (__mix) {
			return new JsonData{
				["server"]				= "game_masterShopNoteListGet",
				["data"]				= userData
			};
		}
		return userData;
	}

	/// <summary>
	/// Fetches the task record whose id is m_id, along with its "verify/" files.
	/// </summary>
	JsonData	GetTaskListJsonData(bool __mix = false) {

		JsonData userData		= new JsonData();
		userData["count"]		= 1;
		userData["other"]		= new JsonData();
		userData["other"]["path"]	= "temp_task/";
		userData["other"]["dat"]	= new JsonData();
		userData["other"]["dat"]["pic"]	= new JsonData();
		userData["other"]["dat"]["pic"].Add("verify/");
		userData["where"]		= new JsonData();
		userData["where"]["id"]	= MainInit.BuildWhere(1,m_id);
		userData["dbName"]		= "temp_task";
		userData["page"]		= 0;

		if (__mix) {
			return new JsonData{
				["server"]				= "game_masterShopListGet",
				["data"]				= userData
			};
		}
		return userData;
	}
}
