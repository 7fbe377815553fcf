/*
 * Opens a popup through MainInit.ShowPopBar, keeping the parent it returns so HidePopBar can put
 * the canvas back on close. The content's height is kept at its width times m_imgRat, set when
 * opened and again in Update whenever Screen.width differs from m_preWidth.
 */
using UnityEngine;
using UnityEngine.UI;

// 用户发送发起者
public class SenderBar : MonoBehaviour
{
    public RectTransform m_canvas;
    public RectTransform m_context;
    public float m_imgRat;
    public Button m_close;
    public Button m_button;
    private Transform m_preParent;
    private float m_preWidth;

    void Awake()
    {
        m_preWidth = 0;
    }

    void Start()
    {
        m_button.onClick.AddListener(()=>
        {
            m_canvas.gameObject.SetActive(true);
            m_preParent = MainInit.ShowPopBar(m_canvas.gameObject);
            m_context.sizeDelta = new Vector2(m_context.sizeDelta.x, m_context.rect.width * m_imgRat);
        });
        m_close.onClick.AddListener(()=>
        {
            m_canvas.gameObject.SetActive(false);
            MainInit.HidePopBar(m_canvas.gameObject, m_preParent);
        });
    }

    void Update()
    {
        if(m_preWidth != Screen.width)
        {
            m_context.sizeDelta = new Vector2(m_context.sizeDelta.x, m_context.rect.width * m_imgRat);
        }
    }
}
