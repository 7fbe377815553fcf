/*
 * Handles money, message copy, verification slots and Resize the same way as TaskHonbaoHB, but its
 * public section is a title followed by a generated list of text and picture items.
 * SetTitleAndPicText first downloads every c step image and counts the callbacks. When all of them
 * have arrived, it builds the items in order, each placed relative to the previous one, and swaps
 * each picture for its s version as that loads. The added height goes to the public ToolsEx before
 * Resize runs. The share button is wired only after the c title image arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class TaskHonbaoLJ : MonoBehaviour
{
	[System.Serializable]
	public struct SubmitStr
	{
		public ToolsEx tools;
		public Button open;
		public GameObject look;
	}
	[System.Serializable]
	public struct PicStr
	{
		public RawImage help;
		public RawImage load;
		public Button addImage;
		public RectTransform transform;
		[HideInInspector]
		public bool upload;
	}
	[System.Serializable]
	public struct VerifyStr
	{
		public PicStr[] pics;
		public float imageRat;
		[HideInInspector]
		public float width;
	}
	[System.Serializable]
	public struct MessageStr
	{
		public Text text;
		public Button copy;
		public ToolsEx tools;
	}
	[System.Serializable]
	public struct PublicStr
	{
		public ToolsEx tools;
		public Text title;
		public RectTransform target;
		public Button share;
	}
	public Text m_money;
	public MessageStr m_messgae;
	public VerifyStr m_verify;
	public SubmitStr m_submit;
	public ToolsEx m_tools;
	public PublicStr m_public;

	private System.Action m_resize;
	/// <summary>
	/// Title image passed to the share callback; it stays null until that download finishes.
	/// </summary>
	private Texture m_title;

	private void Awake()
	{
		m_verify.width = 0;
	}
	private void Start()
	{
		// 初始化上传
		for (int i = 0; i < m_verify.pics.Length; i++)
		{
			// Gives each listener closure its own index instead of the shared loop variable.
			int t_inx = i;
			m_verify.pics[t_inx].upload = false;
			m_verify.pics[t_inx].addImage.onClick.AddListener(() =>
			{
				NativeGallery.GetImageFromGallery((t_path) =>
				{
					// If the pick is cancelled or the image fails to load, upload stays false.
					if (t_path != null)
					{
						Texture2D t_texture = NativeGallery.LoadImageAtPath(t_path);
						if (t_texture != null)
						{
							m_verify.pics[t_inx].upload = true;
							m_verify.pics[t_inx].load.texture = t_texture;
						}
					}
				}, "选择图片", "image/*");
			});
		}
		// 初始化复制
		m_messgae.copy.onClick.AddListener(() =>
		{
			GUIUtility.systemCopyBuffer = m_messgae.text.text;
			MainInit.Alert("复制完成");
		});
	}
	private void Update()
	{
		// 屏幕尺寸发生变化
		if (m_verify.width != Screen.width)
		{
			// 更新子节点尺寸
			for (int i = 0; i < m_verify.pics.Length; i++)
			{
				// Height is width times imageRat, e.g. 200 times 0.75 gives 150.
				float t_height = m_verify.pics[i].transform.rect.width * m_verify.imageRat;
				m_verify.pics[i].transform.sizeDelta = new Vector2(m_verify.pics[i].transform.sizeDelta.x, t_height);
			}
			// 更新宽度
			m_verify.width = Screen.width;
			StartCoroutine(Resize());
		}
	}
	// 设置按钮事件
	public void SetOpen(System.Action __open)
	{
		m_submit.open.onClick.AddListener(() =>
		{
			__open();
		});
	}
	// 获取上传队列
	public PicStr[] GetUploadArray()
	{
		return m_verify.pics;
	}
	// 是否传完全部文件
	public bool FinishUpload()
	{
		// True only when every active slot has a picked image; false when no slot is active.
		bool t_return = false;
		for (int i = 0; i < m_verify.pics.Length; i++)
		{
			if (m_verify.pics[i].transform.gameObject.activeSelf)
			{
				t_return = m_verify.pics[i].upload;
				if (!t_return)
				{
					break;
				}
			}
		}
		return t_return;
	}
	// 设置打开
	public void SetEnable(bool __enable)
	{
		m_submit.open.gameObject.SetActive(__enable);
		m_submit.look.SetActive(!__enable);
	}
	// 设置文字
	public void SetMessage(string __message)
	{
		m_messgae.text.text = __message;
	}
	// 设置回调
	public void SetResize(System.Action __action)
	{
		m_resize = __action;
	}
    // 设置金额
    public void SetMoney(float __cost)
	{
		// The amount gets two decimals, e.g. 7 shows as 7.00.
		m_money.text = "红包金额：<color=#FF0000FF><size=65>" + string.Format("{0:N2}", __cost) + "</size></color>金币";
	}
	// 设置固定信息
	public void SetTitleAndPicText(string __title, string __id, DecodeJson __images, DecodeJson __texts, System.Action<Texture, string> __share)
	{
		m_public.title.text = __title;
		// Chain anchor: the first text item follows the title, so the anchor is never null and
		// every created item adds 20 to the height.
		RectTransform t_ptr = m_public.title.GetComponent<RectTransform>();
		float t_height = m_public.tools.GetBaseHeight();
		// Filled by index, so textures keep list order whatever order the downloads finish in.
		Texture[] t_textures = new Texture[__images.getCount()];
		int t_nums = 0;
		// Builds the items. It must run only after every c texture is stored, because AddPic
		// receives those textures directly.
		System.Action t_func = () =>
		{
			int t_pic = 0;
			for (int i = 0; i < __texts.getCount(); i++)
			{
				DecodeJson t_unit = __texts.get<DecodeJson>(i);
				string t_text = t_unit.get<string>("txt");
				bool t_havePic = t_unit.get<bool>("pic");
				// 添加文本
				t_ptr = AddText(t_text, t_ptr, m_public.target, ref t_height);
				// 有图片则添加图片
				if (t_havePic && t_pic < __images.getCount())
				{
					// A flagged entry takes the next unused image; once images run out, flagged
					// entries get text only. E.g. 3 entries, 2 flagged, 1 image gives 4 items and
					// adds 80 to the height.
					RectTransform t_temp = AddPic(t_textures[t_pic], t_ptr, m_public.target, ref t_height);
					t_ptr = t_temp;
					// t_temp is a new local on each pass, so each s download updates its own item.
					StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/step/s/" + __images.get<string>(t_pic)), (__texture) =>
					{
						t_temp.GetComponent<TaskPublic1Item>().UpdatePic(__texture);
					}));
					t_pic++;
				}
			}
			// 加载任务大图
			StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/title/c/01.jpg"), (__texture) =>
			{
				m_title = __texture;
				// The share listener is added only once the c title image has loaded.
				m_public.share.onClick.AddListener(() =>
				{
					__share(m_title, __title);
				});
			}));
			// 刷新布局
			m_public.tools.SetBaseHeight(t_height);
			StartCoroutine(Resize());
		};
		// 加载图片
		if (__images.getCount() > 0)
		{
			// 加载资源
			for (int i = 0; i < __images.getCount(); i++)
			{
				int t_inx = i;
				StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/step/c/" + __images.get<string>(i)), (__texture) =>
				{
					t_textures[t_inx] = __texture;
					// Counts completions; the last callback to arrive triggers t_func, whichever
					// index it has.
					if (++t_nums == __images.getCount())
					{
						t_func();
					}
				}));
			}
		}
		else
		{
			// With no images, the text items are built at once.
			t_func();
		}
	}
	// 设置文件
	public void SetVerfy(string __id, DecodeJson __images)
	{
		if (__images.getCount() <= m_verify.pics.Length)
		{
			for (int i = 0; i < __images.getCount(); i++)
			{
				int t_inx = i;
				StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/verify/c/" + __images.get<string>(i)), (__texture) =>
				{
					m_verify.pics[t_inx].help.texture = __texture;
					if (t_inx == __images.getCount() - 1)
					{
						// Triggered when the last index's hint arrives.
						StartCoroutine(Resize());
					}
				}));
				m_verify.pics[t_inx].transform.gameObject.SetActive(true);
				m_submit.tools.SetKeeyBottom(true, m_verify.pics[t_inx].transform, 50);
			}
		}
	}
	// 刷新布局坐标
	IEnumerator Resize()
	{
		yield return new WaitForEndOfFrame();
		m_public.tools.AutoHeight();
		m_messgae.tools.AutoHeight();
		m_tools.AutoHeight();
		m_resize?.Invoke();
	}
	// AddText
	RectTransform AddText(string __text, RectTransform __ptr, RectTransform __parent, ref float __baseHeight)
	{
		// Adds 20 to the base height only when the item follows another rect. The returned rect
		// becomes the next item's anchor.
		GameObject t_tempText = Instantiate(Resources.Load<GameObject>("TaskPublic2Item"), __parent);
		TaskPublic2Item t_itemText = t_tempText.GetComponent<TaskPublic2Item>();
		t_itemText.SetText(__text, __ptr, 20);
		t_itemText.SetResize(m_public.tools.AutoHeight);
		__baseHeight += __ptr != null ? 20 : 0;
		return t_tempText.GetComponent<RectTransform>();
	}
	// AddPic
	RectTransform AddPic(Texture __texture, RectTransform __ptr, RectTransform __parent, ref float __baseHeight)
	{
		// Same spacing rule as AddText: add 20 when an anchor exists, and return the new rect as
		// the next anchor.
		GameObject t_temp = Instantiate(Resources.Load<GameObject>("TaskPublic1Item"), __parent);
		TaskPublic1Item t_item = t_temp.GetComponent<TaskPublic1Item>();
		t_item.SetPic(__texture, __ptr, 20);
		t_item.SetResize(m_public.tools.AutoHeight);
		__baseHeight += __ptr != null ? 20 : 0;
		return t_temp.GetComponent<RectTransform>();
	}
}
