/*
 * An image entry whose height follows the texture's aspect ratio. After a texture is set, the item
 * lays itself out at the end of the frame and then tells its owner through the resize callback. It
 * can optionally keep a given rect at its bottom.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TaskPublic1Item : MonoBehaviour
{
    public RawImage m_image;
    public ToolsEx m_tools;
    public Button m_submit;

    private Action m_resize;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetPic(Texture __texture, RectTransform __rect, float __away)
    {
        m_image.texture = __texture;
        if (__rect)
        {
            m_tools.SetKeeyBottom(true, __rect, __away);
        }
        RectTransform recttransform = m_image.GetComponent<RectTransform>();
        // Keeps the aspect ratio at the current width: a width of 300 with a 600x400 texture gives
        // a height of 200.
        float height = recttransform.rect.width * __texture.height / __texture.width;
        recttransform.sizeDelta = new Vector2(recttransform.sizeDelta.x, height);
        StartCoroutine(Resize());
    }

    public void UpdatePic(Texture __texture)
    {
        // Only the texture changes here; the height set by SetPic is kept.
        m_image.texture = __texture;
    }

    public void SetSubmit(Action<RawImage> __action)
    {
        // Each call adds another listener, so every action passed in runs on a click.
        m_submit.onClick.AddListener(() =>
        {
            __action(m_image);
        });
    }

    public void SetResize(Action __action)
    {
        m_resize = __action;
    }

    IEnumerator Resize()
    {
        // Waiting until the end of the frame lets the layout apply the new size before AutoHeight
        // measures it.
        yield return new WaitForEndOfFrame();
        m_tools.AutoHeight();
        if (m_resize != null)
            m_resize();
    }

}
