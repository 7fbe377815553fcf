/*
 * Drives a task panel where the user picks gallery images for verification slots, copies the
 * message text, and sees a title picture downloaded at two sizes. A host fills the panel with
 * SetMoney, SetMessage, SetPic, SetVerfy and the callback setters, then reads GetUploadArray and
 * FinishUpload. Every layout change runs the Resize coroutine: a screen width change, the title
 * picture arriving, or the last verification hint arriving. Resize waits for end of frame,
 * refreshes three ToolsEx heights and then calls the host's resize callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class TaskHonbaoHB : MonoBehaviour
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
		/// <summary>
		/// One verification slot: help shows the downloaded hint image, load shows the user's pick,
		/// and upload becomes true once a pick has loaded.
		/// </summary>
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
		/// <summary>
		/// Last screen width seen by Update. Awake zeroes it so the first Update resizes the slots.
		/// </summary>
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
		public RectTransform target;
		public RawImage pic;
		public Button submit;
		public Button save;
		public Button share;
	}
	public Text m_money;
	public MessageStr m_messgae;
	public VerifyStr m_verify;
	public SubmitStr m_submit;
	public ToolsEx m_tools;
	public PublicStr m_public;
	
	/// <summary>
	/// Host callback run at the end of each Resize; it may stay null.
	/// </summary>
	private System.Action m_resize;
	
	private void Awake()
	{
		m_verify.width = 0;
	}
	private void Start()
	{
		// 初始化上传
		for (int i = 0; i < m_verify.pics.Length; i++)
		{
			// Each listener needs its own copy of the index, because a lambda that captures i
			// would see the loop's final value.
			int t_inx = i;
			m_verify.pics[t_inx].upload = false;
			m_verify.pics[t_inx].addImage.onClick.AddListener(() =>
			{
				NativeGallery.GetImageFromGallery((t_path) =>
				{
					// A null path or an image that fails to load leaves the slot's upload flag
					// false.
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
				// Slot height is its current width times imageRat, e.g. width 300 and imageRat 1.5
				// give 450.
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
		// Each call adds one more listener, so two calls run both actions on one click.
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
		// Only active slots are checked, and the loop stops at the first one with no pick. If no
		// slot is active, the result is false.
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
		// The amount gets two decimals, e.g. 12.5 shows as 12.50 inside a red size-65 span.
		m_money.text = "红包金额：<color=#FF0000FF><size=65>" + string.Format("{0:N2}", __cost) + "</size></color>金币";
	}
	// 设置固定信息
	public void SetPic(string __id, System.Action<Texture> __open, System.Action<Texture> __save, System.Action<Texture> __share)
	{
		StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/title/c/01.jpg"), (__texture) =>
		{
			m_public.pic.texture = __texture;
			// Keeps the picture's aspect at the target width, e.g. target width 600 and an 800x400
			// texture give height 300.
			float t_height = (m_public.target.rect.width * __texture.height) / __texture.width;
			RectTransform t_ptr = m_public.pic.GetComponent<RectTransform>();
			t_ptr.sizeDelta = new Vector2(t_ptr.sizeDelta.x, t_height);
			// The listeners read pic.texture at click time, so after the s image replaces the c
			// image they pass the s one.
			m_public.submit.onClick.AddListener(() =>
			{
				__open(m_public.pic.texture);
			});
			m_public.save.onClick.AddListener(() =>
			{
				__save(m_public.pic.texture);
			});
			m_public.share.onClick.AddListener(() =>
			{
				__share(m_public.pic.texture);
			});
			// 刷新布局
			StartCoroutine(Resize());
			// 加载大图
			StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/title/s/01.jpg"), (__textureFinish) =>
			{
				m_public.pic.texture = __textureFinish;
			}));
		}));
	}
	// 设置文件
	public void SetVerfy(string __id, DecodeJson __images)
	{
		// Does nothing when more images are listed than there are slots; otherwise the first count
		// slots are shown.
		if (__images.getCount() <= m_verify.pics.Length)
		{
			for (int i = 0; i < __images.getCount(); i++)
			{
				int t_inx = i;
				StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/verify/c/" + __images.get<string>(i)), (__texture) =>
				{
					m_verify.pics[t_inx].help.texture = __texture;
					// Resize runs when the download for the last index completes, whichever
					// download finishes last.
					if (t_inx == __images.getCount() - 1)
					{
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
		// Waiting for end of frame lets the UI rebuild rect sizes before the heights are
		// recomputed.
		yield return new WaitForEndOfFrame();
		m_public.tools.AutoHeight();
		m_messgae.tools.AutoHeight();
		m_tools.AutoHeight();
		m_resize?.Invoke();
	}
}
