/*
 * Checks ToolsEx's layout helper on instantiated prefabs. AutoHeight sets the rect's height to a
 * base height plus the lowest bottom among its active children. SetKeeyBottom places the rect's
 * top a gap below a target's bottom, and AutoHeight applies that placement again after resizing.
 */
using UnityEngine;
using Xunit;

public class ToolsExTests
{
    /// <summary>
    /// The assertions treat a child's bottom as its distance down plus half its height; for
    /// example, y -50 with height 100 reaches 100.
    /// </summary>
    private static RectTransform Child(Transform __parent, float __y, float __height)
    {
        RectTransform rect = Object.Instantiate(Resources.Load<GameObject>("item"), __parent).GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(0, __y);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, __height);
        return rect;
    }

    [Fact]
    public void AutoHeightIsBaseHeightPlusLowestActiveChildBottom()
    {
        Engine.Reset();
        ToolsEx tools = Object.Instantiate(Resources.Load<GameObject>("ToolsEx")).GetComponent<ToolsEx>();
        RectTransform rect = tools.GetComponent<RectTransform>();
        Assert.Equal(100, tools.GetBaseHeight());
        Child(rect, -50, 100);
        RectTransform low = Child(rect, -300, 200);
        low.gameObject.SetActive(false);
        // Only the active child counts: its bottom of 50 + 50 = 100 plus the base of 100 gives
        // 200.
        tools.AutoHeight();
        Assert.Equal(200, rect.sizeDelta.y);
        low.gameObject.SetActive(true);
        tools.SetBaseHeight(20);
        tools.AutoHeight();
        // With the low child active, its bottom is 300 + 100 = 400, plus a base of 20 gives 420.
        Assert.Equal(420, rect.sizeDelta.y);
    }

    [Fact]
    public void KeepBottomPutsTheTopAwayBelowTheTarget()
    {
        Engine.Reset();
        GameObject parent = Object.Instantiate(Resources.Load<GameObject>("page"));
        RectTransform target = Child(parent.transform, -100, 100);
        ToolsEx tools = Object.Instantiate(Resources.Load<GameObject>("ToolsEx"), parent.transform).GetComponent<ToolsEx>();
        RectTransform rect = tools.GetComponent<RectTransform>();
        tools.SetKeeyBottom(true, target, 30);
        // The target's bottom is 100 + 50 = 150 down, plus the 30 gap puts the top at -180. The
        // centre sits half the height below that.
        Assert.Equal(-180 - rect.rect.height / 2, rect.anchoredPosition.y);
        Child(rect, -100, 100);
        tools.AutoHeight();
        // The child at -100 with height 100 reaches 150, plus base 100 gives 250, so the centre
        // moves to -180 - 125.
        Assert.Equal(250, rect.sizeDelta.y);
        Assert.Equal(-180 - 125, rect.anchoredPosition.y);
        target.anchoredPosition = new Vector2(0, -200);
        tools.AutoHeight();
        // Moving the target to -200 puts its bottom at 250; the 30 gap gives a top at -280, which
        // AutoHeight applies again.
        Assert.Equal(-280 - 125, rect.anchoredPosition.y);
        tools.SetKeeyBottom(false, target);
        target.anchoredPosition = new Vector2(0, 0);
        tools.AutoHeight();
        // With keeping turned off, moving the target no longer moves the rect.
        Assert.Equal(-280 - 125, rect.anchoredPosition.y);
    }
}
