/*
 * Runs a read-only task panel with a forced reading countdown and a list of title pictures.
 * SetTitlePic downloads every c title image into an array kept in index order. After the last
 * callback it builds one chained picture item per image and swaps each for its s version as that
 * arrives. It then sets the added height and starts Resize and the countdown. With no images, the
 * countdown starts at once; FinishTime reports whether it has reached zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class TaskHonbaoPT : MonoBehaviour
{
	[System.Serializable]
	public struct MessgaeStr
	{
		public Text dat;
		public ToolsEx tools;
	}
	[System.Serializable]
	public struct TimeStr
	{
		public Text text;
		public GameObject target;
		/// <summary>
		/// Seconds left. It stays 0 unless SetForceTime is called, in which case FinishTime is true
		/// at once.
		/// </summary>
		[HideInInspector]
		public int timer;
	}
	[System.Serializable]
	public struct PublicStr
	{
		public ToolsEx tools;
		public RectTransform target;
	}
	
	public MessgaeStr m_message;
	public Button m_open;
	public GameObject m_look;
	public TimeStr m_forceTime;
	public ToolsEx m_tools;

	public PublicStr m_public;

	/// <summary>
	/// The amount is only stored here and read back through GetMoney.
	/// </summary>
	private float m_money;
	private System.Action m_resize;
    // Start is called before the first frame update
    void Start()
    {
		
    }
    // Update is called once per frame
    void Update()
    {

    }
	// 时间结束
	public bool FinishTime()
	{
		return m_forceTime.timer <= 0;
	}
	// 设置按钮事件
	public void SetOpen(System.Action __open)
	{
		m_open.onClick.AddListener(() =>
		{
			__open();
		});
	}
	// 设置打开
	public void SetEnable(bool __enable)
	{
		m_open.gameObject.SetActive(__enable);
		m_look.SetActive(!__enable);
	}
	// 设置金额
	public void SetMoney(float __cost)
	{
		m_money = __cost;
	}
	// 获取金额
	public float GetMoney()
	{
		return m_money;
	}
	// 设置文字
	public void SetMessage(string __message)
	{
		m_message.dat.text = __message;
	}
	// 设置强制阅读时间
	public void SetForceTime(int __timer)
	{
		// Shows the countdown with its starting value; counting starts only from SetTitlePic.
		m_forceTime.timer = __timer;
		m_forceTime.text.text = m_forceTime.timer.ToString();
		m_forceTime.target.SetActive(true);
	}
	// 设置回调
	public void SetResize(System.Action __action)
	{
		m_resize = __action;
	}
	// 设置固定信息
	public void SetTitlePic(string __id, DecodeJson __images)
	{
		if (__images.getCount() > 0)
		{
			// Starts null so the first picture adds no spacing, e.g. three images add 40 to the
			// height.
			RectTransform t_ptr = null;
			float t_height = m_public.tools.GetBaseHeight();
			Texture[] t_textures = new Texture[__images.getCount()];
			int t_nums = 0;
			System.Action t_func = () =>
			{
				for (int i = 0; i < t_textures.Length; i++)
				{
					RectTransform t_temp = AddPic(t_textures[i], t_ptr, m_public.target, ref t_height);
					t_ptr = t_temp;
					StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/title/s/" + __images.get<string>(i)), (__texture) =>
					{
						t_temp.GetComponent<TaskPublic1Item>().UpdatePic(__texture);
					}));
				}
				// 刷新布局
				m_public.tools.SetBaseHeight(t_height);
				StartCoroutine(Resize());
				// 打开查阅时间
				StartCoroutine(TimeCall());
			};
			// 加载底图
			for (int i = 0; i < __images.getCount(); i++)
			{
				int t_inx = i;
				StartCoroutine(HttpLoad.DynImage(MainInit.GetWebSite() + MainInit.GetWebOtherFile("temp_task/" + __id + "/title/c/" + __images.get<string>(i)), (__texture) =>
				{
					t_textures[t_inx] = __texture;
					// The last callback to arrive starts building the items.
					if (++t_nums == __images.getCount())
					{
						t_func();
					}
				}));
			}
		}
		else
		{
			StartCoroutine(TimeCall());
		}
	}
	// AddPic
	RectTransform AddPic(Texture __texture, RectTransform __ptr, RectTransform __parent, ref float __baseHeight)
	{
		GameObject t_temp = Instantiate(Resources.Load<GameObject>("TaskPublic1Item"), __parent);
		TaskPublic1Item t_item = t_temp.GetComponent<TaskPublic1Item>();
		t_item.SetPic(__texture, __ptr, 20);
		t_item.SetResize(m_public.tools.AutoHeight);
		__baseHeight += __ptr != null ? 20 : 0;
		return t_temp.GetComponent<RectTransform>();
	}
	// 计时器
	IEnumerator TimeCall()
	{
		// Ticks once per second and updates the label, then hides the countdown. A timer of 0 or
		// less hides it right away.
		while(m_forceTime.timer > 0)
		{
			yield return new WaitForSeconds(1);
			m_forceTime.timer--;
			m_forceTime.text.text = m_forceTime.timer.ToString();
		}
		m_forceTime.target.SetActive(false);
	}
	// 刷新布局坐标
	IEnumerator Resize()
	{
		// End-of-frame wait so rect sizes are rebuilt before the heights are read.
		yield return new WaitForEndOfFrame();
		m_message.tools.AutoHeight();
		m_public.tools.AutoHeight();
		m_tools.AutoHeight();
		m_resize?.Invoke();
	}
}
