/*
 * These tests drive the ad loaders on MainInit and several UI widgets through App and Engine.
 * Engine advances simulated frames and time so that callbacks can arrive later, and the asserts
 * check the order and values they report. Widgets come from prefabs, and pages come from App.Page
 * before each ad call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tencent.GDT;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The ads MainInit hands to Youlianghui, and the widgets the pages use.
public class WidgetTests
{
    /// <summary>
    /// Finds the MainInit on the object named "Main Camera" so the tests can reach its m_root and
    /// m_popBar.
    /// </summary>
    private static MainInit Scene() { return GameObject.Find("Main Camera").GetComponent<MainInit>(); }

    private static T Make<T>(Transform parent) where T : Component
    {
        // Loads a Resources prefab named after the component's class, instantiates it under parent
        // and returns that component, so each widget needs a prefab with a matching name.
        return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(typeof(T).Name), parent).GetComponent<T>();
    }

    /// <summary>
    /// Runs the action once, on the coroutine's first step, and then ends, so a counter inside it
    /// counts how many times the coroutine is started.
    /// </summary>
    private static IEnumerator Mark(Action a)
    {
        a();
        yield break;
    }

    [Fact]
    public void RewardVideoLoadsShowsAndRewardsAndAnErrorAnswersFalse()
    {
        using (App app = new App())
        {
            app.Page<TaskList>(5);
            List<string> seen = new List<string>();
            MainInit.LoadYoulianghuiRewardAd("reward", ok => seen.Add("load " + ok), () => seen.Add("finish"), () => seen.Add("click"), false);
            // Nothing is reported during the call itself: the load and finish callbacks arrive
            // only after Engine runs.
            Assert.Empty(seen);
            Assert.True(Engine.RunUntil(() => seen.Count == 2, 2));
            Assert.Equal(new[] { "load True", "finish" }, seen);

            bool? loaded = null;
            // With the other callbacks null, an error reaches only the load callback, and it
            // answers false.
            new YoulianghuiRewardAd(ok => loaded = ok, null, null, null).OnError(new AdError());
            Assert.False(loaded);

            bool? splash = null;
            MainInit.LoadYoulianghuiSplashAd("splash", ok => splash = ok);
            Assert.True(splash);
        }
    }

    [Fact]
    public void SplashOnAndroidShowsThroughYoulianghuiAndClosesWithTrue()
    {
        using (App app = new App(android: true))
        {
            app.Page<Loading>(5);
            bool? splash = null;
            MainInit.LoadYoulianghuiSplashAd("splash", ok => splash = ok);
            // On Android the splash answer comes later rather than during the call, as it does in
            // the first test.
            Assert.Null(splash);
            Assert.True(Engine.RunUntil(() => splash != null, 2));
            Assert.True(splash);
        }
    }

    [Fact]
    public void SubmitExRunsTheLongTouchOnlyWhenHeldASecond()
    {
        Engine.Reset();
        SubmitEx button = new GameObject("b").AddComponent<SubmitEx>();
        int longs = 0;
        button.onLongTouch(() => longs++);
        button.OnPointerDown(new PointerEventData());
        // Releasing after 24 steps cancels the press, so no long touch fires even 30 steps later.
        Engine.Step(24);
        button.OnPointerUp(new PointerEventData());
        Engine.Step(30);
        Assert.Equal(0, longs);
        button.OnPointerDown(new PointerEventData());
        // The hold must last between 0.9 and 1.1 seconds before the long touch fires.
        Assert.False(Engine.RunUntil(() => longs == 1, 0.9f));
        Assert.True(Engine.RunUntil(() => longs == 1, 0.2f));
    }

    [Fact]
    public void DragBarAndGridHelperFollowTheirRules()
    {
        Engine.Reset();
        Transform root = new GameObject("root").transform;

        DragBar drag = Make<DragBar>(root);
        drag.SetScaler(new Vector2(540, 960));
        drag.m_rectTransform.anchoredPosition = new Vector2(10, 20);
        Input.mousePosition = new Vector3(100, 100, 0);
        drag.OnPointerDown(new PointerEventData());
        Input.mousePosition = new Vector3(300, 500, 0);
        drag.OnDrag(new PointerEventData());
        // The pointer moved by (200, 400) and the bar by half that: (10, 20) plus (100, 200) gives
        // (110, 220).
        Assert.Equal(new Vector2(110, 220), drag.m_rectTransform.anchoredPosition);

        GridLayoutHelper grid = Make<GridLayoutHelper>(root);
        grid.m_rat = 1.5f;
        int resized = 0;
        grid.OnResize(() => Mark(() => resized++));
        GridLayoutHelper fixedGrid = Make<GridLayoutHelper>(root);
        fixedGrid.m_fixHeight = true;
        fixedGrid.m_target.cellSize = new Vector2(1, 77);
        Engine.Step(3);
        // The height is the width times m_rat: 360 × 1.5 = 540. With m_fixHeight the grid keeps
        // its height of 77 and only the width changes.
        Assert.Equal(new Vector2(360, 540), grid.m_target.cellSize);
        Assert.Equal(new Vector2(360, 77), fixedGrid.m_target.cellSize);
        Assert.Equal(1, resized);
    }

    [Fact]
    public void SenderBarShowsItsPanelInThePopBar()
    {
        using (App app = new App())
        {
            MainInit main = Scene();
            TaskListTestKit.OnMap(app); // the invite popup, which would share the pop bar, closed
            SenderBar bar = Make<SenderBar>(main.m_root);
            Engine.Step();
            app.Do("tap m_button");
            // Tapping the button moves the canvas under the pop bar's target and shows it; closing
            // moves the canvas back under the bar and hides both.
            Assert.Same(main.m_popBar.target.transform, bar.m_canvas.parent);
            Assert.True(main.m_popBar.target.activeSelf);
            app.Do("tap m_close");
            Assert.Same(bar.transform, bar.m_canvas.parent);
            Assert.False(bar.m_canvas.gameObject.activeSelf);
            Assert.False(main.m_popBar.target.activeSelf);
        }
    }
}
