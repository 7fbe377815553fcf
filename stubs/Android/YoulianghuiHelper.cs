// Stands in for com.ixtevia.youlianghui.YoulianghuiHelper, the app's helper that puts the ad SDK's
// splash container over the screen and takes it away. The container is a plain object.
using UnityEngine;

namespace Android
{
    [JavaClass("com.ixtevia.youlianghui.YoulianghuiHelper")]
    public class YoulianghuiHelper
    {
        public class SplashContainer { }

        private static SplashContainer s_container;

        public static SplashContainer YoulianghuiShowSplashAd(object __activity)
        {
            s_container = new SplashContainer();
            return s_container;
        }

        public static SplashContainer YoulianghuiHideSplashAd(object __activity)
        {
            SplashContainer hidden = s_container;
            s_container = null;
            return hidden;
        }
    }
}
