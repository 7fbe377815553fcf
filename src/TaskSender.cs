/*
 * Lets the user compose and publish one of three red-packet task kinds, checking price, count,
 * balance and agreement before sending everything in one batched POST. Start loads the user's
 * task-coin balance from game_userListGet and wires every button. On Android it also reads city,
 * province and coordinates from the activity's map helper. Each nav tab owns a box carrying a
 * HongbaoPT, HongbaoLJ or HongbaoHB component, and m_navBar.flag records the visible one. That
 * index sets the minimum limits in SetMinTest and picks the request builder in AddTask, which
 * packs upload-control, upload and note-add sub-requests into serverDatas, attaches the matching
 * image bytes to the same form and posts it to game_mixPost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Globalization;

public class TaskSender : MonoBehaviour {
	[Serializable]
	public struct NavBarStr {
		public GridLayoutGroup navGuid;
		/// <summary>
		/// Buttons 0, 1 and 2 are expected to carry HongbaoPT, HongbaoLJ and HongbaoHB on their
		/// boxes; Start, SetMinTest and AddTask fetch those components by these fixed indexes.
		/// </summary>
		public ButtonsStr[] buttons;
		public ToolsEx tools;
		public MessageStr message;
		[HideInInspector] public float width;
		/// <summary>
		/// width caches the Screen.width seen at the last grid resize so Update only recomputes
		/// when it changes; flag is the index of the visible tab.
		/// </summary>
		[HideInInspector] public int flag;
	}

	[Serializable]
	public struct AgreeSelStr {
		public RawImage image;
		public Button button;
		public Button look;
		/// <summary>
		/// Toggled by the agree button; AddTask refuses to publish while it is false.
		/// </summary>
		[HideInInspector] public bool tick;
	}

	[Serializable]
	public struct ButtonsStr {
		public Button target;
		public Button detail;
		public GameObject box;
		public GameObject flag;
	}

	[Serializable]
	public struct MinTextStr {
		public InputField input;
		public Text placeholder;
		/// <summary>
		/// Written by SetMinTest for the active tab and compared against the parsed input in
		/// AddTask.
		/// </summary>
		[HideInInspector] public float minValue;
	}

	[Serializable]
	public struct MessageStr {
		public GameObject target;
		public Button ok;
		public Text title;
		public Text message;
		/// <summary>
		/// Holds what MainInit.ShowPopBar returned when the popup opened, so the ok button can hand
		/// it back to HidePopBar.
		/// </summary>
		[HideInInspector] public Transform preParent;
	}

	public struct LonLat {
		public double longitude;
		public double latitude;
	}


	public NavBarStr m_navBar;
	public AgreeSelStr m_agreeSel;
	public ToolsEx m_tools;
	public MinTextStr m_everyCost;
	public MinTextStr m_count;
	public Dropdown m_area;
	public Text m_sumCost;
	public Button m_submit;

	/// <summary>
	/// Unit price times count from the last SetSumCost; AddTask compares it with m_money.
	/// </summary>
	private float m_cost;
	/// <summary>
	/// Task-coin balance from money_task of the first user record; it stays 0 if the list is empty,
	/// so any positive total then fails the balance check.
	/// </summary>
	private float m_money;
	/// <summary>
	/// Set only after a successful publish and exposed through GetFlushMark.
	/// </summary>
	private bool m_flushMark;
	private string m_city;
	private string m_province;
	/// <summary>
	/// Stays at 0,0 unless the Android map helper fills it.
	/// </summary>
	private LonLat m_lonlat;

	void Awake () {
		m_flushMark = false;
		m_agreeSel.tick = false;
		m_money = 0.0f;
		m_cost = 0.0f;
		m_lonlat = new LonLat();
	}

	void Start () {
		//请求个人信息
		var _guidJson = GetMineJsonData();
		MainInit.LockLoading(true);
		// The body is the raw query from GetMineJsonData, not wrapped with a server name, because
		// it goes straight to the game_userListGet endpoint. If GetVisibleJson yields null the
		// balance is left at 0.
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_userListGet"),MainInit.BuildPostData(_guidJson),(__request) => {
			MainInit.UnlockLoading();
			var _ret = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if (_ret == null) return;
			AnalysisMineData(_ret);
		}));

		//按钮
		for (int i = 0; i < m_navBar.buttons.Length; i++) {
			// Copy the loop variable so each listener captures its own index rather than the final
			// value of i.
			int _index = i;
			m_navBar.buttons[_index].target.onClick.AddListener(()=>{
				SwitchBoxType(_index);
			});
			m_navBar.buttons[_index].detail.onClick.AddListener(()=>{
				SetMessage(_index);
				m_navBar.message.target.SetActive(true);
				// The popup text is set before it is shown; the returned parent is kept for the ok
				// handler.
				m_navBar.message.preParent = MainInit.ShowPopBar(m_navBar.message.target);
			});
		}
		// Shared by all three boxes so a change in their content height re-fits both the nav tools
		// and the outer tools.
		Action _resize = () => {
			m_navBar.tools.AutoHeight();
			m_tools.AutoHeight();
		};

		//红包设置
		var _PT = m_navBar.buttons[0].box.GetComponent<HongbaoPT>();
		_PT.SetResize(_resize);
		_PT.SetCallMinTest(SetMinTest);

		var _LJ = m_navBar.buttons[1].box.GetComponent<HongbaoLJ>();
		_LJ.SetResize(_resize);
		_LJ.SetScrollRect(GetComponent<ScrollRect>());

		var _HB = m_navBar.buttons[2].box.GetComponent<HongbaoHB>();
		_HB.SetResize(_resize);

		//是否同意发布
		m_agreeSel.button.onClick.AddListener(()=>{
			Texture _icon = null;
			// Flip the tick and load the matching texture from Resources; AddTask checks the flag,
			// not the image.
			if (m_agreeSel.tick) {
				_icon = Resources.Load<Texture>("Tick/untick");
				m_agreeSel.tick = false;
			}
			else {
				_icon = Resources.Load<Texture>("Tick/tick");
				m_agreeSel.tick = true;
			}
			m_agreeSel.image.texture = _icon;
		});

		//告知
		m_agreeSel.look.onClick.AddListener(()=>{
			MainInit.PushCanvas("TaskAddLook","发布规则",null);
		});

		//最低价
		m_everyCost.input.onEndEdit.AddListener((__value)=>{
			// Either field losing focus recomputes the total, so m_cost stays in step with what
			// the user typed.
			SetSumCost();
		});

		//最低数量
		m_count.input.onEndEdit.AddListener((__value)=>{
			SetSumCost();
		});

		//信息窗
		m_navBar.message.ok.onClick.AddListener(()=>{
			m_navBar.message.target.SetActive(false);
			MainInit.HidePopBar(m_navBar.message.target,m_navBar.message.preParent);
		});

		// Runs before any edit so the total shows 0.00 and m_cost starts at 0; SwitchBoxType(0)
		// then shows the first tab and sets its minimums.
		SetSumCost();
		SwitchBoxType(0);

		//发布
		m_submit.onClick.AddListener(AddTask);


		//地图控件
		if (Application.platform == RuntimePlatform.Android) {
			using (AndroidJavaClass _unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				AndroidJavaObject _unityActivity = _unity.GetStatic<AndroidJavaObject>("currentActivity");
				// The map helper is read on the Android UI thread, so m_city, m_province and
				// m_lonlat are filled later, not by the time Start returns. Replace removes every
				// 市 and 省 character from the names.
				_unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
					AndroidJavaObject _mapHelper = _unityActivity.Get<AndroidJavaObject>("mMapHelper");
					m_city = _mapHelper.Call<string>("GetCity").Replace("市","");
					m_province = _mapHelper.Call<string>("GetProvince").Replace("省","");
					m_lonlat.longitude = _mapHelper.Call<double>("GetLongitude");
					m_lonlat.latitude = _mapHelper.Call<double>("GetLatitude");
				}));
			}
		}
		else{
			// With this placeholder the note builders leave out send_state and send_city;
			// coordinates stay 0.
			m_city = "未知";
			m_province = "未知";
		}
	}

	void Update () {
		//导航宽度设置
		if (m_navBar.width != Screen.width) {
			// Cell width is the grid's own width less 240 units, split across constraintCount
			// columns; e.g. a 1080-wide rect with 3 columns gives (1080-240)/3 = 280. The check
			// uses Screen.width, so it reruns only when the screen width changes, starting on the
			// first frame since width begins at 0.
			float _width = (m_navBar.navGuid.GetComponent<RectTransform>().rect.width - 240.0f)/(m_navBar.navGuid.constraintCount);
			m_navBar.width = Screen.width;
			m_navBar.navGuid.cellSize = new Vector2(_width,m_navBar.navGuid.cellSize.y);
		}
	}

	public bool GetFlushMark () {
		return m_flushMark;
	}

	IEnumerator Resize () {
		// Waiting until frame end lets layout absorb the SetActive changes before AutoHeight
		// measures.
		yield return new WaitForEndOfFrame();
		m_navBar.tools.AutoHeight();
		m_tools.AutoHeight();
	}

	void SwitchBoxType (int __index) {
		// Hides the previous tab's marker and box before showing the new one, so reselecting the
		// same index hides and then shows it again; SetMinTest then refreshes limits for the new
		// tab.
		if (m_navBar.flag != -1) {
			m_navBar.buttons[m_navBar.flag].flag.SetActive(false);
			m_navBar.buttons[m_navBar.flag].box.SetActive(false);
		}
		m_navBar.buttons[__index].flag.SetActive(true);
		m_navBar.buttons[__index].box.SetActive(true);
		m_navBar.flag = __index;
		SetMinTest(m_navBar.flag);
		StartCoroutine(Resize());
	}

	void SetMessage (int __index) {
		// Indexes outside 0 to 2 leave the previous title and text unchanged.
		switch (__index) {
			case 0:
				m_navBar.message.title.text = "普通红包说明";
				m_navBar.message.message.text = "　　将您的图文广告展示给附近的用户阅读。";
				break;
			case 1:
				m_navBar.message.title.text = "链接红包说明";
				m_navBar.message.message.text = "　　将您的图文广告编辑成链接的形式，由附近的用户分享到朋友圈或微信群，您审核通过给予其薪酬。";
				break;
			case 2:
				m_navBar.message.title.text = "海报红包说明";
				m_navBar.message.message.text = "　　由附近的用户将您的图文广告分享到朋友圈或微信群，您审核通过给予其薪酬。";
				break;
		}
	}

	void SetSumCost () {
		float _sum = 0.0f;
		float _everyCost = 0.0f;
		int _count = 0;
		// TryParse leaves 0 on bad or empty text, so a blank field gives a total of 0 rather than
		// an error. E.g. price 0.2 and count 1000 display 200.00.
		Int32.TryParse(m_count.input.text,out _count);
		float.TryParse(m_everyCost.input.text,out _everyCost);
		_sum = _everyCost*_count;
		m_sumCost.text = "共计:" + string.Format("{0:N2}",_sum) + "个任务币";
		m_cost = _sum;
	}

	void SetMinTest (int __type) {
		float _everyCost = 0.0f;
		float _count = 0.0f;
		switch (__type) {
			case 0:
				// The plain tab's minimum price depends on its HongbaoPT flag: 0, 1 and 2 give
				// 0.15, 0.20 and 0.25, each with a count of at least 1000. Any other flag leaves
				// both limits at 0.
				switch (m_navBar.buttons[0].box.GetComponent<HongbaoPT>().GetFlag()) {
					case 0:
						_everyCost = 0.15f;
						_count = 1000.0f;
						break;
					case 1:
						_everyCost = 0.20f;
						_count = 1000.0f;
						break;
					case 2:
						_everyCost = 0.25f;
						_count = 1000.0f;
						break;
				}
				break;
			// Link and poster tabs share the same limits.
			case 1:
				_everyCost = 0.35f;
				_count = 300.0f;
				break;
			case 2:
				_everyCost = 0.35f;
				_count = 300.0f;
				break;
		}

		//单价
		m_everyCost.placeholder.text = "每一个红包的单价，不低于" + _everyCost + "元";
		m_everyCost.minValue = _everyCost;

		//数量
		m_count.placeholder.text = "红包数量，不低于" + _count + "个";
		m_count.minValue = _count;
	}

	void AddTask () {
		// Ignored while a request holds the loading lock, so taps during a post do nothing.
		if (MainInit.IsLoading()) return;

		//获取基本信息
		float _everyCost = 0.0f;
		int _count = 0;
		string _areaType = GetAreaType(m_area.value);

		//数据测试
		string _message = "";
		var _PT = m_navBar.buttons[0].box.GetComponent<HongbaoPT>();
		var _LJ = m_navBar.buttons[1].box.GetComponent<HongbaoLJ>();
		var _HB = m_navBar.buttons[2].box.GetComponent<HongbaoHB>();

		// Checks run in this order and the first failure alerts and returns: balance, the active
		// box's own fields, parseable numbers, minimum count, minimum price, then agreement. The
		// balance check uses m_cost from the last SetSumCost, not a fresh parse.
		if (m_cost > m_money) {
			MainInit.Alert("您当前的任务币不足",()=>{
				MainInit.PushCanvas("Chongzhi","任务币充值",null);
			});
			return;
		}

		// && binds tighter than ||, so only the visible tab's TestField decides; it fills _message
		// through ref with the text to alert.
		if (m_navBar.flag == 0 && !_PT.TestField(ref _message) ||
			m_navBar.flag == 1 && !_LJ.TestField(ref _message) ||
			m_navBar.flag == 2 && !_HB.TestField(ref _message)) {
			MainInit.Alert(_message);
			return;
		}

		// Unlike SetSumCost, a failed parse here stops the publish.
		if (!Int32.TryParse(m_count.input.text, out _count) ||
			!float.TryParse(m_everyCost.input.text, out _everyCost)) {
			MainInit.Alert("单价和数量不能为空");
			return;
		}
		
		if (_count < m_count.minValue) {
			MainInit.Alert("数量不能低于要求标准");
			return;
		}

		if (_everyCost < m_everyCost.minValue) {
			MainInit.Alert("单价不能低于要求标准");
			return;
		}

		if (!m_agreeSel.tick) {
			MainInit.Alert("请阅读并同意发布规则");
			return;
		}

		// Nothing is sent until the user confirms; the lock is taken inside the callback, and
		// _everyCost, _count and _areaType are captured from the checks above.
		MainInit.MessageShow("是否确定发布红包？",()=>{
			MainInit.LockLoading(true);

			JsonData _postJson = new JsonData();
			// serverDatas is an ordered list of sub-requests, each {server, data}: first the
			// upload-control entries, then one upload entry per image, and last the note itself.
			_postJson["serverDatas"] = new JsonData();
			WWWForm _postData = null;

			switch (m_navBar.flag) {
				//标准红包任务（上传一个文件夹，上传一个json）
				case 0: {
					string _text = _PT.GetMessage();
					GridLayoutGroup _uploadGrid = _PT.GetBasePicGroup();
					int _forceTime = _PT.GetForceTime();

					_postJson["serverDatas"].Add(GetUploadControlJsonData("001/",true));
					// Children without ImageUploadItem are skipped but i still counts them, so
					// names like uploadFileA2 follow child position; the later byte loop uses the
					// same indexes, so each JSON entry finds its form part.
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						if (_uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>() != null) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("001/","uploadFileA" + i,true));
						}
					}
					_postJson["serverDatas"].Add(GetTaskNoteAddJsonData(_text,_forceTime,_everyCost,_count,_areaType,true));

					// The form is built only once serverDatas is complete; binary parts are then
					// added to that same form.
					_postData = MainInit.BuildPostData(_postJson);
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						ImageUploadItem _iui = _uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>();
						if (_iui != null) {
							_postData.AddBinaryData("uploadFileA" + i,_iui.GetUploadBytes(),"tmp_name");
						}
					}
				} break;

				//链接红包任务(上传三个文件夹，一个json)
				case 1: {
					string _text = _LJ.GetMessage();
					string _title = _LJ.GetTitle();
					GridLayoutGroup _uploadGrid = _LJ.GetBasePicGroup();
					GridLayoutGroup _verifyGrid = _LJ.GetVerifyPicGroup();
					string _shareType = _LJ.GetShareType();
					List<StepItem> _stepList = _LJ.GetStepList();

					// Each step becomes {txt, pic}, where pic tells whether that step has an
					// image; the list reaches the note as a JSON string.
					JsonData _file = new JsonData();
					for (var i = 0; i < _stepList.Count; i++) {
						JsonData _fileData = new JsonData();
						StepItem _si = _stepList[i];

						_fileData["txt"] = _si.GetText();
						_fileData["pic"] = _si.IsUpdate();
						_file.Add(_fileData);
					}

					_postJson["serverDatas"].Add(GetUploadControlJsonData("001/",true));
					_postJson["serverDatas"].Add(GetUploadControlJsonData("002/",true));
					_postJson["serverDatas"].Add(GetUploadControlJsonData("003/",true));
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						if (_uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>() != null) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("001/","uploadFileA" + i,true));
						}
					}
					for (var i = 0; i < _verifyGrid.transform.childCount; i++) {
						if (_verifyGrid.transform.GetChild(i).GetComponent<ImageUploadItem>() != null) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("002/","uploadFileB" + i,true));
						}
					}
					// Step images go to 003/ under uploadFileC plus the step index.
					for (var i = 0; i < _stepList.Count; i++) {
						if (_stepList[i].IsUpdate()) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("003/","uploadFileC" + i,true));
						}
					}
					_postJson["serverDatas"].Add(GetTaskNoteAddJsonData(_text,_title,_shareType,_file.ToJson(),_everyCost,_count,_areaType,true));
					
					_postData = MainInit.BuildPostData(_postJson);
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						ImageUploadItem _iui = _uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>();
						if (_iui != null) {
							_postData.AddBinaryData("uploadFileA" + i,_iui.GetUploadBytes(),"tmp_name");
						}
					}
					for (var i = 0; i < _verifyGrid.transform.childCount; i++) {
						ImageUploadItem _iui = _verifyGrid.transform.GetChild(i).GetComponent<ImageUploadItem>();
						if (_iui != null) {
							_postData.AddBinaryData("uploadFileB" + i,_iui.GetUploadBytes(),"tmp_name");
						}
					}
					for (var i = 0; i < _stepList.Count; i++) {
						// Bytes are attached under the step's own index whenever GetUpdate returns
						// data.
						byte[] _stepPicData = _stepList[i].GetUpdate();
						if (_stepPicData != null) {
							_postData.AddBinaryData("uploadFileC" + i,_stepPicData,"tmp_name");
						}
					}
				} break;
			
				//海报红包任务(上传两个文件夹，一个json)
				case 2: {
					string _text = _HB.GetMessage();
					GridLayoutGroup _uploadGrid = _HB.GetBasePicGroup();
					GridLayoutGroup _verifyGrid = _HB.GetVerifyPicGroup();
					string _shareType = _HB.GetShareType();

					_postJson["serverDatas"].Add(GetUploadControlJsonData("001/",true));
					_postJson["serverDatas"].Add(GetUploadControlJsonData("002/",true));
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						if (_uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>() != null) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("001/","uploadFileA" + i,true));
						}
					}
					for (var i = 0; i < _verifyGrid.transform.childCount; i++) {
						if (_verifyGrid.transform.GetChild(i).GetComponent<ImageUploadItem>() != null) {
							_postJson["serverDatas"].Add(GetUploadAddJsonData("002/","uploadFileB" + i,true));
						}
					}
					_postJson["serverDatas"].Add(GetTaskNoteAddJsonData(_text,_shareType,_everyCost,_count,_areaType,true));
					
					_postData = MainInit.BuildPostData(_postJson);
					for (var i = 0; i < _uploadGrid.transform.childCount; i++) {
						ImageUploadItem _iui = _uploadGrid.transform.GetChild(i).GetComponent<ImageUploadItem>();
						if (_iui != null) {
							_postData.AddBinaryData("uploadFileA" + i,_iui.GetUploadBytes(),"tmp_name");
						}
					}
					for (var i = 0; i < _verifyGrid.transform.childCount; i++) {
						ImageUploadItem _iui = _verifyGrid.transform.GetChild(i).GetComponent<ImageUploadItem>();
						if (_iui != null) {
							_postData.AddBinaryData("uploadFileB" + i,_iui.GetUploadBytes(),"tmp_name");
						}
					}
				} break;
			}
			// UnlockLoading runs for any reply; only a non-null result leads to
			// AnalysisTaskNoteAdd. MessageHide below closes the confirmation right after the post
			// starts, without waiting for the reply.
			StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"),_postData,(__request) => {
				MainInit.UnlockLoading();
				var _ret = MainInit.GetVisibleJson(__request.downloadHandler.text);
				if (_ret == null) return;
				AnalysisTaskNoteAdd();
			}));
			MainInit.MessageHide();
		});
	}

	void AnalysisTaskNoteAdd () {
		MainInit.Alert("红包发布成功，等待审核");
		// Set before GoBack, so GetFlushMark reports true from here on.
		m_flushMark = true;
		MainInit.GoBack();
	}

	void AnalysisMineData (DecodeJson __data) {
		var _base = __data.get<DecodeJson>("list");
		if (_base.getCount() > 0) {
			var _info = _base.get<DecodeJson>(0);
			// InvariantCulture makes a dot decimal parse the same on every device locale; a
			// malformed value throws.
			m_money = float.Parse(_info.get<string>("money_task"), CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// With __mix the query is wrapped as {server: game_userListGet, data}; Start uses the
	/// unwrapped form.
	/// </summary>
	JsonData GetMineJsonData (bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["page"] = 0;
		_temp["count"] = 1;
		_temp["admin"] = true;
		_temp["where"] = new JsonData();
		// Limits the single-row query to the current user's guid_id.
		_temp["where"]["guid_id"] = MainInit.BuildWhere(1,MainInit.GetMyGuidID());

		if (__mix) {
			return new JsonData{
				["server"] = "game_userListGet",
				["data"] = _temp
			};
		}
		return _temp;
	}
	
	/// <summary>
	/// Note for the plain tab, sent with id 1; only 001/ is mapped, under title/.
	/// </summary>
	JsonData GetTaskNoteAddJsonData (string __message,int __forceTime,float __cost,int __count,string __areaType,bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["dbName"] = "temp_hotmany";
		_temp["id"] = 1;
		_temp["dat"] = new JsonData();
		_temp["dat"]["paytype"] = "A";
		_temp["dat"]["_extra"] = new JsonData();
		_temp["dat"]["_extra"]["message"] = __message;
		_temp["dat"]["_extra"]["force_time"] = __forceTime;
		_temp["dat"]["_extra"]["every_cost"] = __cost;
		_temp["dat"]["_extra"]["count"] = __count;
		_temp["dat"]["_extra"]["area_type"] = __areaType;
		// Province and city are sent only when known; coordinates are always sent, 0 when unread.
		if (m_province != "未知") {
			_temp["dat"]["_extra"]["send_state"] = m_province;
		}
		if (m_city != "未知") {
			_temp["dat"]["_extra"]["send_city"] = m_city;
		}
		_temp["dat"]["_extra"]["send_longitude"] = m_lonlat.longitude;
		_temp["dat"]["_extra"]["send_latitude"] = m_lonlat.latitude;
		_temp["other"] = new JsonData();
		_temp["other"]["path"] = "temp_hotmany_dat/";
		_temp["other"]["dat"] = new JsonData();
		_temp["other"]["dat"]["pic"] = new JsonData();
		_temp["other"]["dat"]["pic"]["title/"] = "001/";

		if (__mix) {
			return new JsonData{
				["server"] = "game_masterShopNoteAdd",
				["data"] = _temp
			};
		}
		return _temp;
	}
	
	/// <summary>
	/// Note for the link tab, sent with id 2; maps title/, verify/ and step/ to 001/, 002/ and
	/// 003/, the directories AddTask uploads into, and carries the step list JSON under file.step.
	/// </summary>
	JsonData GetTaskNoteAddJsonData (string __message,string __title,string __shareTo,string __file,float __cost,int __count,string __areaType,bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["dbName"] = "temp_hotmany";
		_temp["id"] = 2;
		_temp["dat"] = new JsonData();
		_temp["dat"]["paytype"] = "A";
		_temp["dat"]["_extra"] = new JsonData();
		_temp["dat"]["_extra"]["message"] = __message;
		_temp["dat"]["_extra"]["title"] = __title;
		_temp["dat"]["_extra"]["share_to"] = __shareTo;
		_temp["dat"]["_extra"]["every_cost"] = __cost;
		_temp["dat"]["_extra"]["count"] = __count;
		_temp["dat"]["_extra"]["area_type"] = __areaType;
		if (m_province != "未知") {
			_temp["dat"]["_extra"]["send_state"] = m_province;
		}
		if (m_city != "未知") {
			_temp["dat"]["_extra"]["send_city"] = m_city;
		}
		_temp["dat"]["_extra"]["send_longitude"] = m_lonlat.longitude;
		_temp["dat"]["_extra"]["send_latitude"] = m_lonlat.latitude;
		_temp["other"] = new JsonData();
		_temp["other"]["path"] = "temp_hotmany_dat/";
		_temp["other"]["dat"] = new JsonData();
		_temp["other"]["dat"]["pic"] = new JsonData();
		_temp["other"]["dat"]["pic"]["title/"] = "001/";
		_temp["other"]["dat"]["pic"]["verify/"] = "002/";
		_temp["other"]["dat"]["pic"]["step/"] = "003/";
		_temp["other"]["dat"]["file"] = new JsonData();
		_temp["other"]["dat"]["file"]["step"] = __file;

		if (__mix) {
			return new JsonData{
				["server"] = "game_masterShopNoteAdd",
				["data"] = _temp
			};
		}
		return _temp;
	}

	/// <summary>
	/// Note for the poster tab, sent with id 3; like the link note but without title or steps, so
	/// only 001/ and 002/ are mapped.
	/// </summary>
	JsonData GetTaskNoteAddJsonData (string __message,string __shareTo,float __cost,int __count,string __areaType,bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["dbName"] = "temp_hotmany";
		_temp["id"] = 3;
		_temp["dat"] = new JsonData();
		_temp["dat"]["paytype"] = "A";
		_temp["dat"]["_extra"] = new JsonData();
		_temp["dat"]["_extra"]["message"] = __message;
		_temp["dat"]["_extra"]["share_to"] = __shareTo;
		_temp["dat"]["_extra"]["every_cost"] = __cost;
		_temp["dat"]["_extra"]["count"] = __count;
		_temp["dat"]["_extra"]["area_type"] = __areaType;
		if (m_province != "未知") {
			_temp["dat"]["_extra"]["send_state"] = m_province;
		}
		if (m_city != "未知") {
			_temp["dat"]["_extra"]["send_city"] = m_city;
		}
		_temp["dat"]["_extra"]["send_longitude"] = m_lonlat.longitude;
		_temp["dat"]["_extra"]["send_latitude"] = m_lonlat.latitude;
		_temp["other"] = new JsonData();
		_temp["other"]["path"] = "temp_hotmany_dat/";
		_temp["other"]["dat"] = new JsonData();
		_temp["other"]["dat"]["pic"] = new JsonData();
		_temp["other"]["dat"]["pic"]["title/"] = "001/";
		_temp["other"]["dat"]["pic"]["verify/"] = "002/";

		if (__mix) {
			return new JsonData{
				["server"] = "game_masterShopNoteAdd",
				["data"] = _temp
			};
		}
		return _temp;
	}

	/// <summary>
	/// Carries __dir with clean set to true; AddTask emits one of these for each directory it
	/// fills, ahead of that directory's uploads.
	/// </summary>
	JsonData GetUploadControlJsonData (string __dir,bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["dir"] = __dir;
		_temp["clean"] = true;

		if (__mix) {
			return new JsonData{
				["server"] = "game_tempUploadControl",
				["data"] = _temp
			};
		}
		return _temp;
	}
	
	/// <summary>
	/// Ties the form part named __uploadName to __dir; the cache, size, autoSize and maxCount
	/// values are the same for every image.
	/// </summary>
	JsonData GetUploadAddJsonData (string __dir,string __uploadName,bool __mix = false) {
		JsonData _temp = new JsonData();
		_temp["cache"] = 150;
		_temp["size"] = 600;
		_temp["autoSize"] = "w";
		_temp["maxCount"] = 5;
		_temp["dir"] = __dir;
		_temp["uploadFileName"] = __uploadName;

		if (__mix) {
			return new JsonData{
				["server"] = "game_tempUploadAdd",
				["data"] = _temp
			};
		}
		return _temp;
	}

	/// <summary>
	/// Dropdown index 0 to 3 maps to A to D; any other index also gives D.
	/// </summary>
	string GetAreaType (int __value) {
		switch (__value) {
			case 0: {
				return "A";
			}
			case 1: {
				return "B";
			}
			case 2: {
				return "C";
			}
			case 3: {
				return "D";
			}
			default: {
				return "D";
			}
		}
	}
}
