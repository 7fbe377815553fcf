/*
 * Sets full screen when both bars are to be hidden. At the end of the frame it reads the screen's
 * safe area, keeps the gap above it as the status bar height, then calls back.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 沉浸式状态栏：切换状态栏模式，按 Screen.safeArea 量出状态栏高度，帧末回调。
/// </summary>
public class Immersive : MonoBehaviour
{
    private float m_stateBarHeight;

    public void BeginImmersive(bool __showStateBar, bool __showNavigationBar, Action __cb)
    {
        Screen.fullScreen = !__showStateBar && !__showNavigationBar;
        StartCoroutine(Measure(__cb));
    }

    public float GetStateBarHeight()
    {
        return m_stateBarHeight;
    }

    private IEnumerator Measure(Action __cb)
    {
        // Reads the safe area only at the end of the frame in which the mode was set.
        // GetStateBarHeight returns 0 until the first measure.
        yield return new WaitForEndOfFrame();
        Rect safe = Screen.safeArea;
        // The safe area's origin is bottom-left, so the top inset is the screen height minus its
        // top edge. For example, 2340 - (0 + 2250) = 90.
        m_stateBarHeight = Screen.height - (safe.y + safe.height);
        if (__cb != null) { __cb(); }
    }
}
