/*
 * Renders one mail row that Mail fills through its setters: title, detail, new marker, stored ids
 * and button callbacks. Buttons call back with the ids stored at click time. Changing the detail
 * text, the buttons or the screen width schedules WillResize, which waits until the end of the
 * frame so layout sees the new content, then calls m_tools.AutoHeight and the optional m_resize
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MailItem : MonoBehaviour
{
    [System.Serializable]
	public struct DetailStr
    {
		public Text value;
		/// <summary>
		/// Holds the last Screen.width seen, not the text width; it starts at 0, so the first
		/// Update always schedules a resize.
		/// </summary>
		[HideInInspector]
		public float width;
    }

	[System.Serializable]
	public struct ButtonStr
    {
		public RectTransform box;
		public Button getter;
		public Button read;
		public Button look;
    }

    public GameObject m_new;
	public Text m_title;
	public DetailStr m_detail;
	public ToolsEx m_tools;
	public ButtonStr m_buttons;
	private System.Action m_resize;
	private string m_lid;
	private string m_oid;
	private string m_tid;
	private string m_tempName;

	void Awake()
	{
		m_detail.width = 0f;
	}

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_detail.width != Screen.width)
		{
			m_detail.width = Screen.width;
			this.StartCoroutine(WillResize());
		}
	}

	public void SetNew(bool __isNew)
    {
		m_new.SetActive(__isNew);
    }

	public void SetTitle(string __title)
    {
		m_title.text = __title;
    }

	public void SetDetail(string __detail)
    {
		m_detail.value.text = __detail;
		this.StartCoroutine(WillResize());
	}

	public void SetLid(string __lid)
    {
		m_lid = __lid;
    }

	public void SetOid(string __oid)
    {
		m_oid = __oid;
    }

	public void SetTid(string __tid)
    {
		m_tid = __tid;
    }

	public void SetTempName(string __tempName)
    {
		m_tempName = __tempName;
    }

	/// <summary>
	/// Each button is shown only when its callback is non-null. The box is 120 high if any button
	/// shows and 0 otherwise. The listeners read m_oid, m_lid, m_tid and m_tempName when clicked,
	/// so setting those after this call still takes effect.
	/// </summary>
	public void SetButtons(System.Action<string, string> __getter, System.Action<string> __read, System.Action<string, string> __look)
    {
		m_buttons.getter.gameObject.SetActive(__getter!=null);
		m_buttons.read.gameObject.SetActive(__read!=null);
		m_buttons.look.gameObject.SetActive(__look!=null);

		if(__getter!=null || __read!=null || __look!=null)
        {
			m_buttons.box.sizeDelta = new Vector2(m_buttons.box.sizeDelta.x,120f);

			if(__getter!=null)
            {
				m_buttons.getter.onClick.AddListener(delegate ()
				{
					__getter(m_oid, m_lid);
				});
            }

			if (__read != null)
			{
				m_buttons.read.onClick.AddListener(delegate ()
				{
					__read(m_oid);
				});
			}

            if (__look != null)
            {
                m_buttons.look.onClick.AddListener(delegate ()
                {
                    __look(m_tempName, m_tid);
                });
            }
        }
		else
        {
            m_buttons.box.sizeDelta = new Vector2(m_buttons.box.sizeDelta.x, 0f);
        }

        this.StartCoroutine(WillResize());
	}

	public void SetResize(System.Action __action)
    {
		m_resize = __action;
    }

	/// <summary>
	/// Waiting for WaitForEndOfFrame lets the new text and sizeDelta apply before the height is
	/// recomputed.
	/// </summary>
	private IEnumerator WillResize()
	{
		yield return new WaitForEndOfFrame();

		m_tools.AutoHeight();

		if(m_resize != null)
        {
			m_resize();
        }

		yield break;
	}
}
