/*
 * A container sizer. Awake records the height the container has beyond its active children.
 * AutoHeight sets the height back to that base plus the children's current extent. When
 * keep-bottom is on, the container is then moved to sit just under a target. Both AutoHeight and
 * SetKeeyBottom end in KeepBottom, so the placement follows every resize.
 */
using UnityEngine;

/// <summary>
/// 容器布局助手。基础高度 = 不含子物体的高度；AutoHeight 先把自己放到保持底部的目标下方，
/// 再把高度设为 基础高度 + 活动子物体中最低的底边。子物体的位置从容器顶部算起 (anchoredPosition)。
/// </summary>
public class ToolsEx : MonoBehaviour
{
    private float m_baseHeight;
    private bool m_keepBottom;
    private RectTransform m_target;
    private float m_away;

    void Awake()
    {
        RectTransform rect = GetComponent<RectTransform>();
        // For example, a height of 500 with children reaching 380 below the top gives a base of
        // 120. Children reaching past the height clamp the base to 0.
        m_baseHeight = Mathf.Max(0.0f, rect.sizeDelta.y - ChildrenBottom(rect));
    }

    public float GetBaseHeight()
    {
        return m_baseHeight;
    }

    public void SetBaseHeight(float __height)
    {
        m_baseHeight = __height;
    }

    public void SetKeeyBottom(bool __en, Transform __target, float __away = 0)
    {
        m_keepBottom = __en;
        m_target = __target as RectTransform;
        m_away = __away;
        KeepBottom();
    }

    public void AutoHeight()
    {
        RectTransform rect = GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_baseHeight + ChildrenBottom(rect));
        KeepBottom();
    }

    // 顶边保持在目标底边下方 m_away 处
    private void KeepBottom()
    {
        // The as-cast gives null for a target that is not a RectTransform, so such a target also
        // turns placement off.
        if (!m_keepBottom || !m_target) { return; }
        RectTransform rect = GetComponent<RectTransform>();
        // This treats the target's and the container's anchored positions as being in the same
        // frame. For example, y -100, height 200 and pivot 0.5 put the target's bottom at -200.
        float targetBottom = m_target.anchoredPosition.y - m_target.rect.height * m_target.pivot.y;
        float top = targetBottom - m_away;
        // Continuing the example, with an away of 10 the top is -210. A height of 300 and pivot
        // 0.5 then give y = -210 - 150 = -360.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, top - rect.rect.height * (1.0f - rect.pivot.y));
    }

    // 活动子物体中最低的底边到容器顶部的距离
    private static float ChildrenBottom(RectTransform __rect)
    {
        float bottom = 0.0f;
        for (int i = 0; i < __rect.childCount; i++)
        {
            RectTransform child = __rect.GetChild(i) as RectTransform;
            if (child && child.gameObject.activeSelf)
            {
                // This is the child's bottom edge measured downward from the container top. For
                // example, pivot 1, height 100 and y -50 give 100 - (-50) = 150. Inactive children
                // and an empty container count as 0.
                bottom = Mathf.Max(bottom, child.rect.height * child.pivot.y - child.anchoredPosition.y);
            }
        }
        return bottom;
    }
}
