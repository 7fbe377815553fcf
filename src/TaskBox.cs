/*
 * Drives a single task detail screen. Start sends one batched request for the task, the player's
 * latest submission record for it, the player's own user row and the task's submission count. It
 * then fetches the task owner's profile and configures one of three task panels chosen by the task
 * type. The panel calls back into SubmitTask, which posts either a reading claim or uploaded proof
 * images. Saving and sharing go through SaveImage, which writes the image shown in the popup to
 * the Android camera folder. Sharing then polls a Java static field until the share reports a
 * result.
 */
using LitJson;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Globalization;

public class TaskBox : MonoBehaviour {

	/// <summary>
	/// Groups the three task panels. The entry of target at position index is the one panel shown,
	/// and index is set only by SetTitle.
	/// </summary>
	[Serializable]
	public struct BoxStr
	{
		public ToolsEx tools;
		public GameObject[] target;
		[HideInInspector]
		public int index;
	}

	[Serializable]
	public struct ProgressStr
	{
		public Text text;
		public RectTransform box;
		public RectTransform cell;
	}

	[Serializable]
	public struct SenderStr
	{
		public GameObject canvas;
		public Button close;
		public Button menuShare;
		public Button menuVip;
		[HideInInspector]
		public Transform preParent;
	}

	[Serializable]
	public struct ShownStr
	{
		public Transform canvas;
		public RawImage target;
		public Button close;
		public RectTransform transform;
		public Button save;
		public Button share;
		[HideInInspector]
		public Transform preParent;
	}

	public Text m_title;
	public RawImage m_head;
	public Text m_name;
	public SenderStr m_addFake;
	public ShownStr m_shown;
	public ProgressStr m_progress;
	public ToolsEx m_tools;
	public BoxStr m_box;
	public Texture m_icon;
	/// <summary>
	/// Task id given through SetId. Every request builder and the flush mark read it.
	/// </summary>
	private string m_id;
	/// <summary>
	/// Set by AnalysisMaxEn. While it is false, SubmitTask opens the m_addFake popup instead of
	/// submitting.
	/// </summary>
	private bool m_addEn;
	private bool m_isVip;
	/// <summary>
	/// Remains "0" until a submission succeeds, then holds m_id so that GetFlushMark can report
	/// which task changed.
	/// </summary>
	private string m_flushMark;
	/// <summary>
	/// Taken from the task's share_to field. "A" turns into 1 for the share call's last argument,
	/// and any other value turns into 0.
	/// </summary>
	private string m_shareTo;
	/// <summary>
	/// Static, so every TaskBox instance shares it. It is incremented after each successful
	/// submission.
	/// </summary>
	private static int m_count;

	// Use this for initialization
	void Awake () {
		m_addEn = false;
		m_isVip = false;
		m_flushMark = "0";
		m_shareTo = "A";
	}

	// Use this for initialization
	void Start () {
		// m_id is read while building these requests, so SetId has to run before Start for them to
		// target the task.
		JsonData l_json = new JsonData();
		// Each Add appends one sub-request. The server's "datas" array is read back by position: 0
		// is the task, 1 is the note, 2 is the player and 3 is the count. Reordering these lines
		// would break the indexes on the following lines.
		l_json["serverDatas"] = new JsonData();
		l_json["serverDatas"].Add(GetTaskListJsonData(true));
		l_json["serverDatas"].Add(GetTaskNoteListJsonData(true));
		l_json["serverDatas"].Add(GetMineJsonData(true));
		l_json["serverDatas"].Add(GetTaskListCountCaseJsonData(true));
		MainInit.LockLoading(true);
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), MainInit.BuildPostData(l_json), delegate(UnityWebRequest __request) {
			MainInit.UnlockLoading();
			DecodeJson l_result = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if(l_result != null) {
				DecodeJson l_mixData = l_result.get<DecodeJson>("datas");
				AnalysisTaskList(l_mixData.get<DecodeJson>(0), l_mixData.get<DecodeJson>(1), l_mixData.get<DecodeJson>(3));
				AnalysisMaxEn(l_mixData.get<DecodeJson>(2));
			}
		}));
		// Shared by all three popup buttons so that each one hides the canvas and returns it to
		// its previous parent before any page switch.
		Action l_closeAction = delegate {
			m_addFake.canvas.SetActive(false);
			MainInit.HidePopBar(m_addFake.canvas, m_addFake.preParent);
		};
		m_addFake.close.onClick.AddListener(delegate {
			l_closeAction();
		});
		m_addFake.menuShare.onClick.AddListener(delegate {
			l_closeAction();
			MainInit.SwitchTo(1);
		});
		m_addFake.menuVip.onClick.AddListener(delegate {
			l_closeAction();
			MainInit.SwitchTo(3);
		});
		m_shown.close.onClick.AddListener(delegate {
			m_shown.canvas.gameObject.SetActive(false);
			MainInit.HidePopBar(m_shown.canvas.gameObject, m_shown.preParent);
		});
		m_shown.save.onClick.AddListener(delegate {
			SaveImage(delegate(String __path, byte[] __data) {
				MainInit.Alert("图片已保存至" + __path);
			});
		});
		m_shown.share.onClick.AddListener(delegate {
			ShareImage();
		});
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void SetId(string __id) {
		m_id = __id;
	}

	public string GetFlushMark() {
		return m_flushMark;
	}

	/// <summary>
	/// Waits one second, then reads ComdKey. If it is still "Wait", the method restarts itself with
	/// one fewer try, and any other value counts as finished. Starting at 30 gives calls with 30
	/// down to 0, so the timeout alert appears after about 31 seconds. At zero tries the code that
	/// was read is ignored.
	/// </summary>
	private IEnumerator ShareWebWaitForResult(int __tryCount) {
		yield return new WaitForSeconds(1.0f);
		String l_code = "Wait";
		using(AndroidJavaClass l_jc = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity")){
			l_code = l_jc.GetStatic<String>("ComdKey");
		}
		if(__tryCount > 0) {
			if(l_code.Equals("Wait")) {
				StartCoroutine(ShareWebWaitForResult(__tryCount - 1));
			}
			else {
				MainInit.Alert("分享完成");
			}
		}
		else {
			MainInit.Alert("分享超时，请重新再试");
		}
	}

	/// <summary>
	/// Waiting for the end of the frame lets the panel contents that were set this frame be laid
	/// out before both containers size themselves to fit.
	/// </summary>
	private IEnumerator Resize() {
		yield return new WaitForEndOfFrame();
		m_box.tools.AutoHeight();
		m_tools.AutoHeight();
	}

	/// <summary>
	/// Does nothing outside Android, because SaveImage calls its callback only there. m_icon must
	/// be a Texture2D or the cast yields null.
	/// </summary>
	private void ShareImage() {
		if(Application.platform == RuntimePlatform.Android) {
			SaveImage(delegate(string __path, byte[] __data) {
				using (AndroidJavaClass l_jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
					// The icon is encoded on Unity's main thread; the Java share call is made
					// inside runOnUiThread on the current activity, and the result is polled back
					// on the main thread. A share_to value of "A" passes 1 as the last argument,
					// and any other value passes 0.
					Texture2D l_to = m_icon as Texture2D;
					byte[] l_thumb = l_to.EncodeToPNG();
					l_jc.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread", new AndroidJavaRunnable(delegate(){
						using (AndroidJavaClass l_jc2 = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity")){
							int l_isTimeLine = (m_shareTo == "A" ? 1 : 0);
							l_jc2.CallStatic("WechatShareImage", new object[]{__path, __data, l_thumb, l_isTimeLine});
							MainInit.RunOnMainThread(delegate(){ StartCoroutine(ShareWebWaitForResult(30)); });
						}
					}));
				}
			});
		}
	}

	/// <summary>
	/// Saves the popup image first and passes its JPEG bytes as the share's image data. The link
	/// points at a page carrying m_id.
	/// </summary>
	private void ShareWeb(Texture __texture, String __title) {
		if(Application.platform == RuntimePlatform.Android) {
			SaveImage(delegate(String __path, byte[] __data) {
				using (AndroidJavaClass l_jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
					l_jc.GetStatic<AndroidJavaObject>("currentActivity").Call("runOnUiThread", new AndroidJavaRunnable(delegate(){
						using (AndroidJavaClass l_jc2 = new AndroidJavaClass("com.ixtevia.duozan.wxapi.WXEntryActivity")){
							int l_isTimeLine = (m_shareTo == "A" ? 1 : 0);
							l_jc2.CallStatic("WechatShareWeb", new object[]{MainInit.GetAutoPageInJumpUrl("hongbao&id=" + m_id), __title, "发红包，赚零花", __data, l_isTimeLine});
							MainInit.RunOnMainThread(delegate(){ StartCoroutine(ShareWebWaitForResult(30)); });
						}
					}));
				}
			});
		}
	}

	/// <summary>
	/// Re-renders the shown texture at its own size so that it can be encoded to JPG. It writes the
	/// file to the camera folder, destroys the temporary texture and then gives the path and bytes
	/// to the callback.
	/// </summary>
	private void SaveImage(Action<String, byte[]> __cb) {
		if(Application.platform == RuntimePlatform.Android) {
			Texture2D l_bg = MainInit.ScaleTexture((Texture2D)m_shown.target.texture, m_shown.target.texture.width, m_shown.target.texture.height);
			string l_dir = "/sdcard/DCIM/Camera";
			if(!Directory.Exists(l_dir)) {
				Directory.CreateDirectory(l_dir);
			}
			byte[] l_bytes = l_bg.EncodeToJPG();
			Destroy(l_bg);
			// The file name uses whole seconds since 1970 counted from local time. For example,
			// 1.7e9 seconds gives IMG_FJHB_1700000000.jpg.
			TimeSpan l_ts = (DateTime.Now - new DateTime(1970,1,1,0,0,0,0));
			string l_path = l_dir + "/IMG_FJHB_" + System.Convert.ToInt64(l_ts.TotalSeconds).ToString() + ".jpg";
			File.WriteAllBytes(l_path, l_bytes);
			// Called after the write, so the file already exists when MainInit.UpdatePicture
			// receives the path.
			MainInit.UpdatePicture(l_path);
			__cb(l_path, l_bytes);
		}
	}

	/// <summary>
	/// "A", "B" and "C" select panels 0, 1 and 2. Any other type leaves index unchanged and shows
	/// whichever panel it already points at.
	/// </summary>
	private void SetTitle(string __aType) {
		switch(__aType) {
		case "A":
			m_title.text = "普通浏览红包";
			m_box.index = 0;
			break;
		case "B":
			m_title.text = "分享链接红包";
			m_box.index = 1;
			break;
		case "C":
			m_title.text = "分享海报红包";
			m_box.index = 2;
			break;
		}
		m_box.target[m_box.index].SetActive(true);
	}

	private void SetPic(string __guidID) {
		// The last argument, 3600, is passed to HttpLoad.DynImage together with the URL and
		// callback. The owner's head image lives under the owner's guid folder.
		StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebDataFile(__guidID + "/head.jpg"), delegate(Texture __texture) {
			m_head.texture = __texture;
		}, 3600));
	}

	/// <summary>
	/// The cast to float comes before the division so that integer division does not truncate it.
	/// For example, 37 of 200 gives 0.185 and shows "19%". A total of exactly 999999 floors the bar
	/// at 20%, and anything over the total is clamped to 100%.
	/// </summary>
	private void SetProgress(int __sellCount, int __allCount) {
		float l_percentage = (float) __sellCount / __allCount;
		if(__allCount == 999999) {
			l_percentage = l_percentage < 0.2f ? 0.2f : l_percentage;
		}
		l_percentage = l_percentage > 1.0f ? 1.0f : l_percentage;
		// The bar's fill width is the track width scaled by the fraction. The fill keeps its own
		// height.
		float l_width = m_progress.box.rect.width * l_percentage;
		m_progress.cell.sizeDelta = new Vector2(l_width, m_progress.cell.sizeDelta.y);
		m_progress.text.text = "<color=#FF0000FF>" + Mathf.Round(l_percentage * 100.0f) + "%</color> 已领取";
	}

	/// <summary>
	/// Ignored while a request is loading. When m_addEn is true, DoTask runs whatever the value of
	/// m_count is.
	/// </summary>
	private void SubmitTask() {
		if(!MainInit.IsLoading()) {
			if(!m_addEn) {
				m_addFake.canvas.SetActive(true);
				m_addFake.preParent = MainInit.ShowPopBar(m_addFake.canvas);
			}
			else if(m_count >= 4) {
				DoTask();
			}
			else {
				DoTask();
			}
		}
	}

	/// <summary>
	/// Builds a batched request that depends on the panel type. Type 0 needs only the reading timer
	/// to have finished. Types 1 and 2 also clear the upload folder and register one upload per
	/// visible picture. Every type ends with a note-add sub-request.
	/// </summary>
	private void DoTask() {
		JsonData l_json = new JsonData();
		l_json["serverDatas"] = new JsonData();
		WWWForm l_form = null;
		switch(m_box.index) {
		case 0:
			TaskHonbaoPT l_element = m_box.target[0].GetComponent<TaskHonbaoPT>();
			if(!l_element.FinishTime()) {
				MainInit.Alert("阅读时间未到，请稍后再试");
				return;
			}
			l_json["serverDatas"].Add(GetTaskNoteAddJsonData(true));
			l_form = MainInit.BuildPostData(l_json);
			break;
		case 1:
			TaskHonbaoLJ l_element1 = m_box.target[1].GetComponent<TaskHonbaoLJ>();
			if(!l_element1.FinishUpload()) {
				MainInit.Alert("请上传所有待审核图片");
				return;
			}
			TaskHonbaoLJ.PicStr[] l_uploadData1 = l_element1.GetUploadArray();
			// Comes before the uploads and note so that the server handles the clean "001/" upload
			// folder first, which is the same folder GetTaskNoteAddJsonData later points at.
			l_json["serverDatas"].Add(GetUploadControlJsonData("001/", true));
			// The field names use the original array position i, so hidden pictures leave gaps.
			// For example, with pictures 0 and 2 active, the fields are uploadFile0 and
			// uploadFile2, and the binary parts added below use the same names.
			for(int i = 0, l_max = l_uploadData1.Length; i < l_max; i++) {
				if(l_uploadData1[i].transform.gameObject.activeSelf == true) {
					l_json["serverDatas"].Add(GetUploadAddJsonData("uploadFile" + i, true));
				}
			}
			l_json["serverDatas"].Add(GetTaskNoteAddJsonData(true));
			// The form is built from the JSON before the binary parts are added. AddBinaryData
			// then attaches the files to that same form.
			l_form = MainInit.BuildPostData(l_json);
			for(int i = 0, l_max = l_uploadData1.Length; i < l_max; i++) {
				if(l_uploadData1[i].transform.gameObject.activeSelf == true) {
					Texture2D l_tex = (Texture2D)l_uploadData1[i].load.texture;
					// Scales each picture to a width of 800 and keeps its aspect ratio with
					// integer math. For example, 1080×1920 becomes 800×1422.
					l_tex = MainInit.ScaleTexture(l_tex, 800, 800 * l_tex.height / l_tex.width);
					l_form.AddBinaryData("uploadFile" + i, l_tex.EncodeToJPG(), "tmp_name");
					// Destroys the texture that ScaleTexture returned once its JPG bytes have been
					// added.
					Destroy(l_tex);
				}
			}
			break;
		case 2:
			TaskHonbaoHB l_element2 = m_box.target[2].GetComponent<TaskHonbaoHB>();
			if(!l_element2.FinishUpload()) {
				MainInit.Alert("请上传所有待审核图片");
				return;
			}
			TaskHonbaoHB.PicStr[] l_uploadData2 = l_element2.GetUploadArray();
			// Type 2 uses the same upload sequence and field naming as type 1, but reads pictures
			// from the TaskHonbaoHB panel.
			l_json["serverDatas"].Add(GetUploadControlJsonData("001/", true));
			for(int i = 0, l_max = l_uploadData2.Length; i < l_max; i++) {
				if(l_uploadData2[i].transform.gameObject.activeSelf == true) {
					l_json["serverDatas"].Add(GetUploadAddJsonData("uploadFile" + i, true));
				}
			}
			l_json["serverDatas"].Add(GetTaskNoteAddJsonData(true));
			l_form = MainInit.BuildPostData(l_json);
			for(int i = 0, l_max = l_uploadData2.Length; i < l_max; i++) {
				if(l_uploadData2[i].transform.gameObject.activeSelf == true) {
					Texture2D l_tex = (Texture2D)l_uploadData2[i].load.texture;
					l_tex = MainInit.ScaleTexture(l_tex, 800, 800 * l_tex.height / l_tex.width);
					l_form.AddBinaryData("uploadFile" + i, l_tex.EncodeToJPG(), "tmp_name");
					Destroy(l_tex);
				}
			}
			break;
		default:
			return;
		}
		MainInit.LockLoading(true);
		// Only a non-null visible result reaches AnalysisTaskNoteAddList. Otherwise the screen
		// stays as it is and nothing is counted.
		StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_mixPost"), l_form, delegate(UnityWebRequest __request) {
			MainInit.UnlockLoading();
			DecodeJson l_result = MainInit.GetVisibleJson(__request.downloadHandler.text);
			if(l_result != null) {
				AnalysisTaskNoteAddList();
			}
		}));
	}

	/// <summary>
	/// For type 0, the flush mark is set and the page goes back only once the reward alert's
	/// callback runs. Types 1 and 2 do both right after showing the alert. m_count is incremented
	/// only for these three types.
	/// </summary>
	private void AnalysisTaskNoteAddList() {
		switch(m_box.index) {
		case 0:
			TaskHonbaoPT l_element = m_box.target[0].GetComponent<TaskHonbaoPT>();
			MainInit.Alert("领取成功，获得" + string.Format("{0:N2}", l_element.GetMoney()) + "金币", delegate {
				m_flushMark = m_id;
				MainInit.GoBack();
			});
			break;
		case 1:
		case 2:
			MainInit.Alert("提交完成，请等待审核");
			m_flushMark = m_id;
			MainInit.GoBack();
			break;
		default:
			return;
		}
		m_count++;
	}

	/// <summary>
	/// Uses only the first task in the list. A second request fetches that task's owner, and the
	/// whole panel is configured inside its callback, so nothing is filled in when either list is
	/// empty.
	/// </summary>
	private void AnalysisTaskList(DecodeJson __targetData, DecodeJson __noteData, DecodeJson __countData) {
		DecodeJson l_targetList = __targetData.get<DecodeJson>("list");
		if(l_targetList.getCount() > 0) {
			DecodeJson l_item = l_targetList.get<DecodeJson>(0);
			string l_guidID = l_item.get<String>("guid_id");
			JsonData l_json = GetUserJsonData(l_guidID);
			MainInit.LockLoading(true);
			StartCoroutine(HttpLoad.DynPost(MainInit.GetPostUrl("game_userListGet"), MainInit.BuildPostData(l_json), delegate(UnityWebRequest __request) {
				MainInit.UnlockLoading();
				DecodeJson l_result = MainInit.GetVisibleJson(__request.downloadHandler.text);
				if(l_result != null) {
					DecodeJson l_userList = l_result.get<DecodeJson>("list");
					if(l_userList.getCount() > 0) {
						DecodeJson l_user = l_userList.get<DecodeJson>(0);
						// When the latest submission record is in state C, D or F, the panel is
						// disabled. With no record, it stays enabled.
						bool l_top = true;
						DecodeJson l_noteList = __noteData.get<DecodeJson>("list");
						if(l_noteList.getCount() > 0) {
							String l_oState = l_noteList.get<DecodeJson>(0).get<String>("o_state");
							if(l_oState == "C" || l_oState == "D" || l_oState == "F") {
								l_top = false;
							}
						}
						Action l_resize = delegate {
							m_box.tools.AutoHeight();
							m_tools.AutoHeight();
						};
						DecodeJson l_form = l_item.get<DecodeJson>("_f");
						DecodeJson l_title = l_form.get<DecodeJson>("title/");
						DecodeJson l_verify = l_form.get<DecodeJson>("verify/");
						DecodeJson l_step = l_form.get<DecodeJson>("step/");
						// The "step" file content is a JSON string that is parsed separately,
						// while "title/", "verify/" and "step/" are picture entries. They match
						// the pic and file lists requested in GetTaskListJsonData.
						DecodeJson l_stepFile = DecodeJson.begin(l_form.get<String>("step"));
						DecodeJson l_countList = __countData.get<DecodeJson>("list");
						String l_aType = l_item.get<String>("a_type");
						// The claimed total adds the counted submissions (task_count, named by the
						// caladdine mapping) to sell_count. For example, 5 + 12 shows 17 out of
						// count. int.Parse throws if sell_count or count is not numeric.
						int l_sellCount = l_countList.get<int>("task_count") + int.Parse(l_item.get<String>("sell_count"));
						SetPic(l_guidID);
						// Must run before the switch below, because it sets the m_box.index that
						// the switch reads.
						SetTitle(l_aType);
						SetProgress(l_sellCount, int.Parse(l_item.get<String>("count")));
						m_name.text = MainInit.FixString(l_user.get<String>("name"), 10);
						m_shareTo = l_item.get<String>("share_to");
						switch(m_box.index) {
						case 0:
							TaskHonbaoPT l_element = m_box.target[0].GetComponent<TaskHonbaoPT>();
							l_element.SetEnable(l_top);
							// Parsing with the invariant culture reads "1.50" as 1.5 even on
							// devices whose locale uses a comma decimal separator.
							l_element.SetMoney(float.Parse(l_item.get<String>("cost"), CultureInfo.InvariantCulture));
							l_element.SetMessage(l_item.get<String>("message"));
							l_element.SetForceTime(int.Parse(l_item.get<String>("force_time")));
							l_element.SetResize(l_resize);
							l_element.SetTitlePic(m_id, l_title.get<DecodeJson>("dat"));
							l_element.SetOpen(delegate {
								SubmitTask();
							});
							break;
						case 1:
							// Puts the panel's texture into the popup target first, because
							// ShareWeb saves whatever m_shown.target holds.
							Action<Texture, String> l_shareLink = delegate(Texture __texture, String __title){
								m_shown.target.texture = __texture;
								ShareWeb(__texture, __title);
							};
							TaskHonbaoLJ l_element1 = m_box.target[1].GetComponent<TaskHonbaoLJ>();
							l_element1.SetEnable(l_top);
							l_element1.SetMoney(float.Parse(l_item.get<String>("cost"), CultureInfo.InvariantCulture));
							l_element1.SetMessage(l_item.get<String>("message"));
							l_element1.SetTitleAndPicText(l_item.get<String>("title"), m_id, l_step.get<DecodeJson>("dat"), l_stepFile, l_shareLink);
							l_element1.SetResize(l_resize);
							l_element1.SetVerfy(m_id, l_verify.get<DecodeJson>("dat"));
							l_element1.SetOpen(delegate {
								SubmitTask();
							});
							break;
						case 2:
							Action<Texture> l_viewHB = delegate(Texture __texture){
								m_shown.preParent = MainInit.ShowPopBar(m_shown.canvas.gameObject);
								m_shown.target.texture = __texture;
								// Keeps 40 units of padding and scales the image to the inner
								// width. For example, a 680-wide box and a 1080×1920 image give
								// 640×1920/1080+40 ≈ 1177.8.
								float l_newSize = (m_shown.transform.rect.width - 40) * __texture.height / __texture.width + 40;
								m_shown.transform.sizeDelta = new Vector2(m_shown.transform.sizeDelta.x, l_newSize);
								m_shown.canvas.gameObject.SetActive(true);
							};
							// The save and share callbacks both write the texture into
							// m_shown.target first, because SaveImage reads that image.
							Action<Texture> l_saveHB = delegate(Texture __texture){
								m_shown.target.texture = __texture;
								SaveImage(delegate(string __path, byte[] __data) {
									MainInit.Alert("图片已保存至" + __path);
								});
							};
							Action<Texture> l_shareHB = delegate(Texture __texture){
								m_shown.target.texture = __texture;
								ShareImage();
							};
							TaskHonbaoHB l_element2 = m_box.target[2].GetComponent<TaskHonbaoHB>();
							l_element2.SetEnable(l_top);
							l_element2.SetMoney(float.Parse(l_item.get<String>("cost"), CultureInfo.InvariantCulture));
							l_element2.SetMessage(l_item.get<String>("message"));
							l_element2.SetResize(l_resize);
							l_element2.SetPic(m_id, l_viewHB, l_saveHB, l_shareHB);
							l_element2.SetVerfy(m_id, l_verify.get<DecodeJson>("dat"));
							l_element2.SetOpen(delegate {
								SubmitTask();
							});
							break;
						}
						StartCoroutine(Resize());
					}
				}
			}));
		}
	}

	/// <summary>
	/// Leaves m_addEn false, as set in Awake, when the player row is missing. It is true when the
	/// stored date is not today's local yyyyMMdd or when done_task_count is above 0. So only a
	/// count of 0 or less on today's date blocks submitting.
	/// </summary>
	private void AnalysisMaxEn(DecodeJson __userData) {
		DecodeJson l_userList = __userData.get<DecodeJson>("list");
		if(l_userList.getCount() > 0) {
			DecodeJson l_user = l_userList.get<DecodeJson>(0);
			int l_maxCount = int.Parse(l_user.get<String>("done_task_count"));
			String l_date = l_user.get<String>("done_task_date");
			if(DateTime.Now.ToString("yyyyMMdd") != l_date || l_maxCount > 0) {
				m_addEn = true;
			}
			else {
				m_addEn = false;
			}
		}
	}

	/// <summary>
	/// Requests one task matching m_id, along with its title, verify and step pictures and its step
	/// file.
	/// </summary>
	private JsonData GetTaskListJsonData(bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["count"] = 1;
		l_json["other"] = new JsonData();
		l_json["other"]["path"] = "temp_task/";
		l_json["other"]["dat"] = new JsonData();
		l_json["other"]["dat"]["pic"] = new JsonData();
		l_json["other"]["dat"]["pic"].Add("title/");
		l_json["other"]["dat"]["pic"].Add("verify/");
		l_json["other"]["dat"]["pic"].Add("step/");
		l_json["other"]["dat"]["file"] = new JsonData();
		l_json["other"]["dat"]["file"].Add("step");
		l_json["where"] = new JsonData();
		l_json["where"]["id"] = MainInit.BuildWhere(1, m_id);
		l_json["dbName"] = "temp_task";
		l_json["page"] = 0;
		// With __mix set, wraps the query in a server-and-data pair so that game_mixPost can route
		// it. The other builders follow the same pattern.
		if(__mix) {
			return new JsonData() {
				["server"] = "game_masterShopListGet",
				["data"] = l_json
			};
		}
		return l_json;
	}

	private JsonData GetMineJsonData(bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["page"] = 0;
		l_json["count"] = 1;
		l_json["admin"] = true;
		l_json["where"] = new JsonData();
		l_json["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		if(__mix) {
			return new JsonData() {
				["server"] = "game_userListGet",
				["data"] = l_json
			};
		}
		return l_json;
	}

	/// <summary>
	/// Requests the player's newest record (ordered by id DESC, count 1) for this task. Its o_state
	/// drives l_top in AnalysisTaskList.
	/// </summary>
	private JsonData GetTaskNoteListJsonData(bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["dbName"] = "temp_task";
		l_json["order"] = "id DESC";
		l_json["admin"] = true;
		l_json["page"] = 0;
		l_json["count"] = 1;
		l_json["where"] = new JsonData();
		l_json["where"]["guid_id"] = MainInit.BuildWhere(1, MainInit.GetMyGuidID());
		l_json["where"]["temp_task_id"] = MainInit.BuildWhere(1, m_id);
		l_json["where"]["o_state"] = MainInit.BuildWhere(4, "[\"B\", \"E\"]");
		if(__mix) {
			return new JsonData() {
				["server"] = "game_masterShopNoteListGet",
				["data"] = l_json
			};
		}
		return l_json;
	}

	/// <summary>
	/// Counts this task's records filtered on o_state B, D and E. The caladdine entry maps
	/// temp_task_id to task_count, which is the key AnalysisTaskList reads back.
	/// </summary>
	private JsonData GetTaskListCountCaseJsonData(bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["dbName"] = "temp_task";
		l_json["wheres"] = new JsonData();
		JsonData l_where = new JsonData();
		l_where["note"] = new JsonData();
		l_where["note"]["n"] = "?";
		l_where["note"]["w"] = new JsonData();
		l_where["note"]["w"]["temp_task_id"] = MainInit.BuildWhere(1, m_id);
		l_where["note"]["w"]["o_state"] = MainInit.BuildWhere(4, "[\"B\",\"D\",\"E\"]");
		l_json["wheres"].Add(l_where);
		l_json["caladdine"] = new JsonData();
		l_json["caladdine"]["temp_task_id"] = "task_count";
		if(__mix) {
			return new JsonData() {
				["server"] = "game_masterShopNoteFastGet",
				["data"] = l_json
			};
		}
		return l_json;
	}
	
	/// <summary>
	/// Called without __mix, because it is posted directly to game_userListGet instead of being
	/// batched.
	/// </summary>
	private JsonData GetUserJsonData(string __id, bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["where"] = new JsonData();
		l_json["where"]["guid_id"] = MainInit.BuildWhere(1, __id);
		l_json["page"] = 0;
		if(__mix) {
			return new JsonData() {
				["server"] = "game_userListGet",
				["data"] = l_json
			};
		}
		return l_json;
	}

	/// <summary>
	/// Adds a record for m_id. Its submit/ picture folder is "001/", the same folder the upload
	/// sub-requests write to.
	/// </summary>
	private JsonData GetTaskNoteAddJsonData(bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["dbName"] = "temp_task";
		l_json["id"] = m_id;
		l_json["dat"] = new JsonData();
		l_json["dat"]["paytype"] = "A";
		l_json["other"] = new JsonData();
		l_json["other"]["path"] = "temp_task_dat/";
		l_json["other"]["dat"] = new JsonData();
		l_json["other"]["dat"]["pic"] = new JsonData();
		l_json["other"]["dat"]["pic"]["submit/"] = "001/";
		if(__mix) {
			return new JsonData() {
				["server"] = "game_masterShopNoteAdd",
				["data"] = l_json
			};
		}
		return l_json;
	}

	/// <summary>
	/// With clean set to true, the folder is cleared before the uploads that follow it in the same
	/// batch.
	/// </summary>
	private JsonData GetUploadControlJsonData(string __dir, bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["dir"] = __dir;
		l_json["clean"] = true;
		if(__mix) {
			return new JsonData() {
				["server"] = "game_tempUploadControl",
				["data"] = l_json
			};
		}
		return l_json;
	}

	/// <summary>
	/// uploadFileName must equal the form field name that DoTask gives to the binary part with the
	/// same index.
	/// </summary>
	private JsonData GetUploadAddJsonData(string __uploadName, bool __mix = false) {
		JsonData l_json = new JsonData();
		l_json["cache"] = 150;
		l_json["size"] = 600;
		l_json["autoSize"] = "w";
		l_json["maxCount"] = 3;
		l_json["dir"] = "001/";
		l_json["uploadFileName"] = __uploadName;
		if(__mix) {
			return new JsonData() {
				["server"] = "game_tempUploadAdd",
				["data"] = l_json
			};
		}
		return l_json;
	}
}
