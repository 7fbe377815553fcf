/*
 * One row of the task management list: it shows a task's id, type, status and counts, and connects
 * its buttons to callbacks supplied by the list. The list calls the setters once after
 * instantiating the row. Each button passes m_id.value, and the add button also passes
 * m_costValue, both read at click time, so the values come from SetId and Set6Counts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TaskManageItem : MonoBehaviour {
    [Serializable]
    public struct IdStr
    {
        public Text target;
        public Button btn;
        [HideInInspector]
        public string value;
    }
    [Serializable]
    public struct ButtonStr
    {
        public Button verify;
        public Button add;
        public Button delete;
    }
    public RawImage m_pic;
    public Text m_title;
    public Text m_cost;
    public Text m_count;
    public Text m_doing;
    public Text m_less;
    public Text m_complete;
    public Text m_verify;
    public IdStr m_id;
    public ButtonStr m_buttons;

    /// <summary>
    /// The unit cost kept from Set6Counts so the add button can report it.
    /// </summary>
    private float m_costValue;

    // Use this for initialization
    void Start () {

    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetId(string __id)
    {
        m_id.value = __id;
        m_id.target.text = "红包编号:" + __id;
    }

    /// <summary>
    /// While the task is listed, remaining = total − in progress − completed − pending, floored at
    /// 0. Once it is taken down, remaining is 0 and completed is worked out as total − in progress
    /// − pending, and __complete is ignored. Example: 100, 5, 60, 10 gives 25 remaining when
    /// listed, and 85 completed when taken down.
    /// </summary>
    public void Set6Counts(float __cost, int __all, int __doing, int __complete, int __verify, bool __isUp)
    {
        m_costValue = __cost;
        m_cost.text = "单价　:" + string.Format("{0:N2}", __cost);
        m_count.text = "总量　:" + __all;
        m_doing.text = "进行中:" + __doing;
        m_verify.text = "待审核:" + __verify;
        int _less = 0;
        int _complete = 0;
        if (__isUp)
        {
            _complete = __complete;
            _less = __all - __doing - __complete - __verify;
        }
        else
        {
            _less = 0;
            _complete = __all - __doing - __verify;
        }
        _less = _less < 0 ? 0 : _less;
        m_complete.text = "已完成:" + _complete;
        m_less.text = "剩余　:" + _less;
    }

    /// <summary>
    /// AddListener adds listeners on top of existing ones, so a second call would make every click
    /// fire twice.
    /// </summary>
    public void SetButtons(Action<string, float> __add, Action<string> __delete, Action<string> __verifye)
    {
        m_buttons.add.onClick.AddListener(delegate() {
            __add(m_id.value, m_costValue);
        });
        m_buttons.delete.onClick.AddListener(delegate () {
            __delete(m_id.value);
        });
        m_buttons.verify.onClick.AddListener(delegate () {
            __verifye(m_id.value);
        });
    }

    public void SetItemSubmit(Action<string> __open)
    {
        m_id.btn.onClick.AddListener(delegate () {
            __open(m_id.value);
        });
    }

    public void SetTitle(string __aType, bool __isUp, bool __isVerify)
    {
        // A listed task shows the listed status whatever its verify flag is. Otherwise the verify
        // flag chooses between under review and taken down.
        m_title.text = GetATypeName(__aType) + "\r\n" + (__isUp ? "[上架中]" : (__isVerify ? "[审核中]" : "[已下架]"));
        // The review button is hidden for type "A". Delete and add appear only while the task is
        // listed.
        m_buttons.verify.gameObject.SetActive(__aType != "A");
        m_buttons.delete.gameObject.SetActive(__isUp);
        m_buttons.add.gameObject.SetActive(__isUp);
    }

    public void SetPic(string __aType)
    {
        // The icon comes from Resources at HongBaoIcons/<type>.
        m_pic.texture = Resources.Load<Texture>("HongBaoIcons/" + __aType);
    }

    private string GetATypeName(string __aType)
    {
        switch(__aType)
        {
            case "A":
                return "普通红包";
            case "B":
                return "链接红包";
            case "C":
                return "海报红包";
            default:
                return "其他红包";
        }
    }
}
