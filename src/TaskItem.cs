/*
 * Fills one task list entry with its title, total, detail, cost, icon and top marker, and passes
 * its stored id to a callback when its button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TaskItem : MonoBehaviour
{
	[System.Serializable]
	public struct DetailStr
	{
		public Text value;
		public RectTransform transform;
	}
	public RawImage m_pic;
	public Text m_title;
	public Text m_count;
	public Text m_cost;
	public GameObject m_top;
	public DetailStr m_detail;
	public Button m_button;

	private string m_id;

	// Start is called before the first frame update
	void Start()
    {
		
    }
    // Update is called once per frame
    void Update()
    {
        
    }
	// 设置标题
	public void SetTitle(string __title)
	{
		m_title.text = MainInit.FixString(__title, 10);
	}
	// 设置剩余
	public void SetCount(int __all)
	{
		m_count.text = "总量:" + __all;
	}
	// 设置详情
	public void SetDetail(string __detail)
	{
		m_detail.value.text = __detail;
		// Width is fontSize times text length plus one, e.g. size 20 and 4 characters give 100.
		m_detail.transform.sizeDelta = new Vector2(m_detail.value.fontSize * (__detail.Length + 1), m_detail.transform.sizeDelta.y);
	}
	// 设置费用
	public void SetCost(float __cost)
	{
		// Splits the two-decimal text, e.g. 3.5 shows as a large 3 followed by .50.
		string[] t_moneys = string.Format("{0:N2}",  __cost).Split('.');
		m_cost.text = "+<size=80>" + t_moneys[0] + "</size>." + t_moneys[1];
	}
	// 设置封面
	public void SetPic(string __atype, string __btype)
	{
		// Type F picks the icon by the second type, e.g. F and x load TaskIcon/F_x; any other type
		// loads TaskIcon plus that type.
		m_pic.texture = Resources.Load<Texture>(__atype != "F" ? "TaskIcon/" + __atype : "TaskIcon/F_" + __btype);
	}
	// 设置编号
	public void SetId(string __id)
	{
		m_id = __id;
	}
	// 设置Top任务
	public void SetTop(bool __show)
	{
		m_top.SetActive(__show);
	}
	// 设置点击事件
	public void SetItemSubmit(System.Action<string> __action = null)
	{
		// A null action adds no listener. The id is read at click time, so a later SetId changes
		// what is passed.
		if (__action != null)
		{
			m_button.onClick.AddListener(() =>
			{
				__action(m_id);
			});
		}
	}
}
