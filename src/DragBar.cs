/*
 * Moves a RectTransform with the pointer. Pointer-down records the mouse position and the target's
 * anchored position, and each drag sets the anchored position to that start plus the mouse
 * movement, rescaled from screen pixels into m_scaler units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragBar : MonoBehaviour, IDragHandler, IPointerDownHandler {
    public RectTransform m_rectTransform = null;
    public Vector2 m_scaler;
    private Vector2 m_mousePosBegin;
    private Vector2 m_targetPosBegin;

    private void Awake() {

    }

    private void Start() {

    }

    private void Update() {

    }

    public void SetScaler(Vector2 __scaler) {
        m_scaler = __scaler;
    }

    public void OnDrag(PointerEventData __data) {
        Vector2 _delta = (Vector2)Input.mousePosition - m_mousePosBegin;
        // Example: a 192-pixel move on a 1920-wide screen with m_scaler.x 1080 gives 192*1080/1920
        // = 108.
        _delta.x = _delta.x * m_scaler.x / Screen.width;
        _delta.y = _delta.y * m_scaler.y / Screen.height;
        m_rectTransform.anchoredPosition = new Vector2(m_targetPosBegin.x + _delta.x, m_targetPosBegin.y + _delta.y);
    }

    public void OnPointerDown(PointerEventData __data) {
        m_mousePosBegin = Input.mousePosition;
        m_targetPosBegin = m_rectTransform.anchoredPosition;
    }
}
