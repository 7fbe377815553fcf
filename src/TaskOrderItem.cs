/*
 * Fills one order row in a list with an icon and type name chosen by a type code, a state text, a
 * commission value and up to four action buttons. SetButtons shows only the buttons whose callback
 * is non-null and wires them so that detail passes the stored pid and the others pass the stored
 * oid. It also sets the button box height. It then waits for the end of the frame, runs the height
 * tool and calls the resize callback, so SetResize has to run before that frame ends for its
 * callback to be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

public class TaskOrderItem : MonoBehaviour
{
    [Serializable]
    public struct ButtonStr{
        public RectTransform box;
        public Button cancle;
        public Button detele;
        public Button detail;
        public Button force;
    }


    public ToolsEx m_tools;
    public RawImage m_pic;
    public Text m_title;
    public Text m_state;
    public Text m_cost;
    public ButtonStr m_buttons;


    private int m_time;
    private Action m_resize;
    private string m_pid;
    private string m_oid;


    private void Start()
    {
    }

    
    private void Update()
    {
    }


    /// <summary>
    /// The type code picks the icon under the icons resource folder and, through GetATypeName, the
    /// displayed name.
    /// </summary>
    public void SetTitle(string __aType)
    {
        m_pic.texture = Resources.Load<Texture>("HongBaoIcons/" + __aType);
        m_title.text = GetATypeName(__aType);
    }


    public void SetState(string __state)
    {
        m_state.text = __state;
    }


    public void SetCost(float __cost)
    {
        // N2 gives two decimals, so a cost of 3.5 shows as 3.50.
        m_cost.text = ("任务佣金　: " + string.Format("{0:N2}",__cost));
    }


    public void SetPid(string __pid)
    {
        m_pid = __pid;
    }


    public void SetOid(string __oid)
    {
        m_oid = __oid;
    }


    /// <summary>
    /// The click handlers read m_pid and m_oid when clicked, not when wired, so SetPid and SetOid
    /// may run before or after this call.
    /// </summary>
    public void SetButtons(Action<string> __delete, Action<string> __cancle, Action<string> __force, Action<string> __detail)
    {
        m_buttons.detele.gameObject.SetActive(!(__delete==null));
        m_buttons.cancle.gameObject.SetActive(!(__cancle==null));
        m_buttons.force.gameObject.SetActive(!(__force==null));
        m_buttons.detail.gameObject.SetActive(!(__detail==null));
        if (__delete != null || __cancle != null || __force != null || __detail != null)
        {
            // If any callback is present, the box gets a fixed height of 120. With all four null
            // it collapses to 0.
            m_buttons.box.sizeDelta = new Vector2(m_buttons.box.sizeDelta.x, 120f);
            if (__detail != null)
            {
                m_buttons.detail.onClick.AddListener(() => {
                    __detail.Invoke(m_pid);
                });
            }
            if (__delete != null)
            {
                m_buttons.detele.onClick.AddListener(() => {
                    __delete.Invoke(m_oid);
                });
            }
            if (__cancle != null)
            {
                m_buttons.cancle.onClick.AddListener(() => {
                    __cancle.Invoke(m_oid);
                });
            }
            if (__force != null)
            {
                m_buttons.force.onClick.AddListener(() => {
                    __force.Invoke(m_oid);
                });
            }
        }
        else
        {
            m_buttons.box.sizeDelta = new Vector2(m_buttons.box.sizeDelta.x, 0f);
        }
        StartCoroutine(WillResize());
    }


    public void SetResize(Action __action)
    {
        m_resize = __action;
    }


    private IEnumerator WillResize()
    {
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
        m_resize?.Invoke();
    }


    /// <summary>
    /// Only A, B and C have their own names; any other code, null included, gets the default name.
    /// </summary>
    private string GetATypeName(string __aType)
    {
        switch(__aType)
        {
            case "A": return "普通红包";
            case "B": return "链接红包";
            case "C": return "海报红包";
            default: return "其他红包";
        }
    }


}
