/*
 * A text entry that sets its text, optionally keeps a rect at its bottom, and at the end of the
 * frame recomputes its height before notifying the owner through the resize callback.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TaskPublic2Item : MonoBehaviour
{
    public Text m_text;
    public ToolsEx m_tools;

    private Action m_resize;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetText(string __text, RectTransform __rect, float __away)
    {
        m_text.text = __text;
        if (__rect)
        {
            m_tools.SetKeeyBottom(true, __rect, __away);
        }
        StartCoroutine(Resize());
    }

    public void SetResize(Action __action)
    {
        m_resize = __action;
    }

    IEnumerator Resize()
    {
        // The wait lets the text's layout settle before AutoHeight reads it.
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
        if (m_resize != null)
            m_resize();
    }

}
