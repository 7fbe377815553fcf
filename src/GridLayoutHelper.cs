/*
 * Sizes a GridLayoutGroup's cells so its columns fill the rect width whenever the screen width
 * changes, then starts the coroutine registered through OnResize, if there is one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class GridLayoutHelper : MonoBehaviour {
    public GridLayoutGroup m_target;
    public float m_rat;
    public bool m_fixHeight;
    private int m_width;
    private Func<IEnumerator> m_resize;

    private void Awake() {
        // Zero differs from any real screen width, so the first Update sizes the cells.
        m_width = 0;
        m_resize = null;
    }

    private void Start() {
    }

    private void Update() {
        if (m_width != Screen.width) {
            // The width left after padding and column gaps, split evenly: rect 1000, padding 20
            // and 20, spacing 10 and 3 columns give (1000-40-20)/3 ≈ 313.3.
            float _width = (m_target.GetComponent<RectTransform>().rect.width - m_target.padding.left - m_target.padding.right - m_target.spacing.x * (m_target.constraintCount - 1)) / m_target.constraintCount;
            if (m_fixHeight == true) {
                m_target.cellSize = new Vector2(_width, m_target.cellSize.y);
            } else {
                // m_rat is the cell's height-to-width ratio.
                float _height = _width * m_rat;
                m_target.cellSize = new Vector2(_width, _height);
            }
            m_width = Screen.width;
            if (m_resize != null) {
                StartCoroutine(m_resize());
            }
        }
    }

    public void OnResize(Func<IEnumerator> __resize) {
        m_resize = __resize;
    }
}
