/*
 * Loads and shows splash and reward video ads from the ad SDK and passes their outcome to app
 * callbacks. For the splash ad, a successful load schedules a coroutine that gets a view container
 * from a Java helper and shows the ad in it. Closing the splash hides that container and reports
 * success, and an error reports failure. The reward video plays as soon as it is cached, and its
 * load, reward and click events are forwarded. Each load replaces the ad held in the matching
 * field.
 */
using UnityEngine;
using System.Collections;
using System;
using Tencent.GDT;

/// <summary>
/// Wraps the GDT splash and reward video ads. SDK listener events arrive on the SDK's thread; they
/// are handed to Unity's main thread (MainInit.RunOnMainThread) and passed on to the app there,
/// the reward video's through coroutines on the given MonoBehaviour, so its app callbacks wait for
/// the end of a frame.
/// </summary>
public class Youlianghui {
    private SplashAd m_splashAd = null;
    private RewardVideoAd m_rewardVideoAd = null;
    private string m_md5;

    public Youlianghui() {
        // The SDK is initialised in the constructor, so it is ready before this wrapper creates
        // any ad.
        GDTSDKManager.Init("YOUR_GDT_APP_ID");
    }

    ///////////////////////////////////////
    /// splash
    //
    public void LoadSplashAd(string __code, Action<bool> __loadCb, MonoBehaviour __mono) {
        m_splashAd = new SplashAd(__code);
        // The first callback carries the final result, false on error and true after close. The
        // second starts the show step once the ad has loaded.
        m_splashAd.SetListener(new YoulianghuiSplashAd((bool __isDone) => {
            MainInit.RunOnMainThread(() => __loadCb(__isDone));
        }, () => { 
            MainInit.RunOnMainThread(() => __mono.StartCoroutine(LoadSplashAd())); 
        }));
        m_splashAd.SetFetchDelay(3000);
        m_splashAd.SetSkipView(null);
        // Loading is asynchronous, and its results arrive through the listener.
        m_splashAd.LoadAd();
    }

    /// 奖励视频
    //
    public void LoadRewardVideoAd(string __code, Action<bool> __loadCB, Action __finishCB, Action __clickCB, MonoBehaviour __mono, bool __reqPost) {
        m_rewardVideoAd = new RewardVideoAd(__code);
        // Listener events map to callbacks: load success or failure goes to __loadCB, the reward
        // to __finishCB and a click to __clickCB. Each is handed to the main thread and deferred to
        // the end of a frame.
        m_rewardVideoAd.SetListener(new YoulianghuiRewardAd((bool __isDone) => {
            MainInit.RunOnMainThread(() => __mono.StartCoroutine(LoadRewardVideoAd(__loadCB, __isDone, __reqPost)));
        }, () => {
            MainInit.RunOnMainThread(() => __mono.StartCoroutine(FinishRewardVideoAd(__finishCB, __reqPost)));
        }, () => {
            MainInit.RunOnMainThread(() => __mono.StartCoroutine(ClickRewardVideoAd(__clickCB, __reqPost)));
        }, m_rewardVideoAd));
        m_rewardVideoAd.SetVideoMuted(false);
        m_rewardVideoAd.LoadAd();
    }

    /// <summary>
    /// Runs on the main thread after the splash loads, and does nothing off Android.
    /// </summary>
    IEnumerator LoadSplashAd() {
        if (Application.platform == RuntimePlatform.Android) {
            using (AndroidJavaClass _unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                AndroidJavaObject _adContainer = null;
                AndroidJavaObject _unityActivity = _unity.GetStatic<AndroidJavaObject>("currentActivity");
                // The Java helper is called on the Android UI thread, so the call is posted there
                // and the result is written to _adContainer from that thread.
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    using (AndroidJavaClass YoulianghuiHelper = new AndroidJavaClass("com.ixtevia.youlianghui.YoulianghuiHelper")) {
                        _adContainer = YoulianghuiHelper.CallStatic<AndroidJavaObject>("YoulianghuiShowSplashAd", new object[1] { _unityActivity });
                    }
                }));
                // Polls once per frame until the UI thread has supplied the container, because the
                // ad can only be shown inside it.
                while (_adContainer == null) {
                    yield return new WaitForEndOfFrame();
                }
                m_splashAd.Show(_adContainer);
            }
        }
    }

    /// <summary>
    /// Each of the three reward coroutines waits for the end of the frame and then calls its
    /// callback when it isn't null.
    /// </summary>
    IEnumerator LoadRewardVideoAd(Action<bool> __loadCB, bool __isDone, bool __reqPost) {
        yield return new WaitForEndOfFrame();
        if (__loadCB != null) {
            __loadCB(__isDone);
        }
    }

    IEnumerator FinishRewardVideoAd(Action __finishCB, bool __reqPost) {
        yield return new WaitForEndOfFrame();
        if (__finishCB != null) {
            __finishCB();
        }
    }

    IEnumerator ClickRewardVideoAd(Action __clickCB, bool __reqPost) {
        yield return new WaitForEndOfFrame();
        if (__clickCB != null) {
            __clickCB();
        }
    }
}

/// <summary>
/// Maps the SDK's reward video listener onto three callbacks: load result, reward and click. Its
/// other events are ignored.
/// </summary>
public class YoulianghuiRewardAd : IRewardVideoAdListener {
    private RewardVideoAd m_rewardVideoAd = null;
    private Action m_finishCB = null;
    private Action m_clickCB = null;
    private Action<bool> m_loadCB = null;

    /// <summary>
    /// The callbacks are invoked without null checks, so they must be non-null, and the lambdas
    /// Youlianghui passes always are.
    /// </summary>
    public YoulianghuiRewardAd(Action<bool> __loadCb, Action __finishCb, Action __clickCb, RewardVideoAd __rewardVideoAd) {
        m_loadCB = __loadCb;
        m_finishCB = __finishCb;
        m_clickCB = __clickCb;
        m_rewardVideoAd = __rewardVideoAd;
    }

    public void OnAdLoaded()
    {
        // Success is reported here, but the video is shown only later, in OnVideoCached.
        m_loadCB(true);
    }

    public void OnVideoCached()
    {
        // Shows the ad as soon as the video is cached, so a load leads straight to playback
        // without a call from the app.
        m_rewardVideoAd.ShowAD();
    }
    
    public void OnAdShown()
    {
    
    }
    public void OnAdExposured()
     {
    
    }

    public void OnRewarded()
    {
        // The finish callback is triggered by the reward, not by video completion or close.
        m_finishCB();
    }

    public void OnAdClicked()
    {
        m_clickCB();
    }

    public void OnVideoCompleted()
    {
        
    }

    public void OnAdClosed()
    {
    
    }

    public void OnError(AdError __error)
    {
        // Any error, whether during load or later, is reported as a failed load.
        m_loadCB(false);
    }
}

/// <summary>
/// Maps the splash listener onto two callbacks: a load starts the show step, an error reports
/// false, and a close hides the container and reports true.
/// </summary>
public class YoulianghuiSplashAd : ISplashAdListener {
    private Action<bool> m_loadCB = null;
    private Action m_begin = null;

    public YoulianghuiSplashAd(Action<bool> __loadCB, Action __begin) {
        m_begin = __begin;
        m_loadCB = __loadCB;
    }

    public void OnAdLoaded() {
        m_begin();
    }

    public void OnError(AdError __error) {
        m_loadCB(false);
    }

    public void OnAdExposured() {

    }

    public void OnAdClicked() {

    }

    public void OnAdShown() {

    }

    /// <summary>
    /// The hide request is only posted to the Android UI thread, so it may still be pending when
    /// the load callback runs.
    /// </summary>
    public void OnAdClosed() {
        DestoryAd();
        m_loadCB(true);
    }

    public void OnAdTick(long __leftTime) {

    }

    /// <summary>
    /// The counterpart of the show step: asks the Java helper, on the Android UI thread, to hide
    /// the splash container, and does nothing off Android.
    /// </summary>
    private void DestoryAd() {
        if (Application.platform == RuntimePlatform.Android) {
            using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                AndroidJavaObject _adContainer = null;
                AndroidJavaObject _unityActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                _unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                    using (var YoulianghuiHelper = new AndroidJavaClass("com.ixtevia.youlianghui.YoulianghuiHelper")) {
                        _adContainer = YoulianghuiHelper.CallStatic<AndroidJavaObject>("YoulianghuiHideSplashAd", new object[1] { _unityActivity });
                    }
                }));
            }
        }
    }
}
