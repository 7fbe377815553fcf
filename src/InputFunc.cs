/*
 * Lets an input field sit inside a ScrollRect: drag events are forwarded to the scroll view, and
 * while the on-screen keyboard is up the content is pushed up so the input stays visible.
 * ShowInput moves the input onto the shared input canvas. Showing records the content's size and
 * position, then shifts content and text by the keyboard overlap. HideInput restores the recorded
 * values and hides the canvas at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFunc : MonoBehaviour
{
    private float        m_height = 0;
    private float        m_pos    = 0;

    private ScrollRect m_scrollRectBase;

    // Start is called before the first frame update
    void Start()
    {
        // A ScrollRect given through SetScrollRectBase before Start is kept; otherwise the one on
        // this object is used.
        if (!m_scrollRectBase)
        {
            m_scrollRectBase = this.GetComponent<ScrollRect>();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetScrollRectBase(ScrollRect __scrollRectBase)
    {
        this.m_scrollRectBase = __scrollRectBase;  
    }

    public void LongTouch()
    {

    }

    public void BeginDrag(PointerEventData __data)
    {
        if (m_scrollRectBase)
        {
            m_scrollRectBase.OnBeginDrag(__data);
        }
    }

    public void Drag(PointerEventData __data)
    {
        if (m_scrollRectBase)
        {
            m_scrollRectBase.OnDrag(__data);
        }
    }

    public void EndDrag(PointerEventData __data)
    {
        if (m_scrollRectBase)
        {
            m_scrollRectBase.OnEndDrag(__data);
        }
    }

    public void BeginShow(float __inputHeight)
    {
        
    }

    /**
     * 显示中....
     * 
     */
    public void Showing(float __inputHeight)
    {
        Transform child = MainInit.InputCanvasGet().GetChild(0);

        if (child && m_scrollRectBase)
        {
            RectTransform textRect   = child.GetComponent<RectTransform>();

            // This is the keyboard height minus the bottom edge of the text rect. For example,
            // keyboard 400, y 250, height 60 and pivot 0.5 give a bottom edge of 220 and a
            // distance of 180.
            float         heightDist = __inputHeight - textRect.localPosition.y + textRect.rect.height * textRect.pivot.y;

            // Saved so that HideInput can put the content back.
            m_height = m_scrollRectBase.content.sizeDelta.y;
            m_pos    = m_scrollRectBase.content.localPosition.y;

            if (heightDist > 0)
            {
                // Grows the content when it would otherwise be too short to scroll up by the
                // overlap.
                if (m_scrollRectBase.content.rect.height - heightDist < m_scrollRectBase.viewport.rect.height)
                {
                    m_scrollRectBase.content.sizeDelta = new Vector2(m_scrollRectBase.content.sizeDelta.x, m_scrollRectBase.viewport.rect.height + heightDist);
                }

                // The text rect is moved by the same distance so it stays aligned with the shifted
                // content.
                m_scrollRectBase.content.localPosition = new Vector3(m_scrollRectBase.content.localPosition.x, m_scrollRectBase.content.localPosition.y + heightDist, m_scrollRectBase.content.localPosition.z);

                textRect.localPosition = new Vector3(textRect.localPosition.x, textRect.localPosition.y + heightDist, textRect.localPosition.z);
            }
        }
    }

    public void ShowInput(InputFieldHelperer __input)
    {
        MainInit.InputCanvasShow();

        __input.SetParentTransform(MainInit.InputCanvasGet());
            
        if (m_scrollRectBase)
        {
            m_scrollRectBase.StopMovement();
        }
    }

    public void HideInput()
    {
        // The canvas is hidden only at the end of the frame, while the content is restored
        // immediately.
        StartCoroutine(HideInputNext());

        if (m_scrollRectBase)
        {
            m_scrollRectBase.content.sizeDelta = new Vector2(m_scrollRectBase.content.sizeDelta.x, m_height);
            m_scrollRectBase.content.localPosition = new Vector3(m_scrollRectBase.content.localPosition.x, m_pos, m_scrollRectBase.content.localPosition.z);
        }
    }

    IEnumerator HideInputNext()
    {
        yield return new WaitForEndOfFrame();

        MainInit.InputCanvasHide();
    }
}
