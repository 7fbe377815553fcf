// Stands in for the Tencent GDT ad SDK (namespace Tencent.GDT): a splash ad and a reward video that
// show nothing. Loading answers the listener's OnAdLoaded (the reward video then OnVideoCached);
// showing answers OnAdShown and OnAdExposured, then (reward video) OnVideoCompleted and OnRewarded,
// then OnAdClosed. Every answer comes at a later frame on the SDK's own listener thread, as an
// SDK's would, where the engine refuses Unity's API.
using UnityEngine;

namespace Tencent.GDT
{
    public static class GDTSDKManager
    {
        public static void Init(string appId)
        {
        }
    }

    // An SDK error; this stand-in makes none.
    public class AdError
    {
    }

    public interface ISplashAdListener
    {
        void OnAdLoaded();
        void OnError(AdError error);
        void OnAdExposured();
        void OnAdClicked();
        void OnAdShown();
        void OnAdClosed();
        void OnAdTick(long leftTime);
    }

    public interface IRewardVideoAdListener
    {
        void OnAdLoaded();
        void OnVideoCached();
        void OnAdShown();
        void OnAdExposured();
        void OnRewarded();
        void OnAdClicked();
        void OnVideoCompleted();
        void OnAdClosed();
        void OnError(AdError error);
    }

    public class SplashAd
    {
        private ISplashAdListener m_listener;

        public SplashAd(string posId)
        {
        }

        public void SetListener(ISplashAdListener listener) { m_listener = listener; }
        public void SetFetchDelay(int delay) { }
        public void SetSkipView(AndroidJavaObject skipView) { }

        public void LoadAd()
        {
            ISplashAdListener l = m_listener;
            Engine.RunOffMainThread(() => l?.OnAdLoaded());
        }

        public void Show(AndroidJavaObject container)
        {
            ISplashAdListener l = m_listener;
            if (l == null) { return; }
            Engine.RunOffMainThread(() =>
            {
                l.OnAdShown();
                l.OnAdExposured();
                Engine.RunOffMainThread(() => l.OnAdClosed());
            });
        }
    }

    public class RewardVideoAd
    {
        private IRewardVideoAdListener m_listener;

        public RewardVideoAd(string posId)
        {
        }

        public void SetListener(IRewardVideoAdListener listener) { m_listener = listener; }
        public void SetVideoMuted(bool muted) { }

        public void LoadAd() { Answer(l => { l.OnAdLoaded(); l.OnVideoCached(); }); }

        public void ShowAD()
        {
            Answer(l =>
            {
                l.OnAdShown();
                l.OnAdExposured();
                Engine.RunOffMainThread(() => { l.OnVideoCompleted(); l.OnRewarded(); l.OnAdClosed(); });
            });
        }

        // The listener's answers, later on the listener thread.
        private void Answer(System.Action<IRewardVideoAdListener> answers)
        {
            IRewardVideoAdListener l = m_listener;
            if (l != null) { Engine.RunOffMainThread(() => answers(l)); }
        }
    }
}
