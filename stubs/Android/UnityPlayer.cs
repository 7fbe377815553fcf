// Stands in for the Java side of the Android app that the scripts reach through the bridge:
// com.unity3d.player.UnityPlayer (its static currentActivity), the app's activity (UI thread,
// background colour, map start, navigation bar, marker click callback) and the activity's map
// helper (mMapHelper: show/hide, touch on/off, the device's place, markers).
// runOnUiThread runs the runnable at the next frame on a thread of its own, as the activity's UI
// thread, where the engine refuses Unity's API as a device does.
// There is no real map: the place is a fixed one and markers are kept in a list. The console's
// `marker N` taps the Nth marker now on the map, counting from 1 in the order they were added
// (removed ones drop out); it is sent like UnitySendMessage, GameObject.Find(name).SendMessage
// (method, id), and only while the map is shown and takes touches. `marker` alone lists them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Android
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayer
    {
        // One activity for the process; MapBegin (each app start) clears what a run left behind.
        public static UnityActivity currentActivity { get; } = new UnityActivity();

        [ModuleInitializer]
        internal static void RegisterConsole()
        {
            EngineConsole.Register("marker", currentActivity.TapMarker);
        }
    }

    public class UnityActivity
    {
        public MapHelper mMapHelper = new MapHelper();
        private string m_callbackObject;
        private string m_callbackMethod;

        public void runOnUiThread(AndroidJavaRunnable __runnable)
        {
            Engine.RunOffMainThread(() => __runnable());
        }

        public void SetBackgroundColor(int __r, int __g, int __b, int __a)
        {
        }

        public int MapBegin(int __mode)
        {
            mMapHelper = new MapHelper();
            m_callbackObject = m_callbackMethod = null;
            return 0;
        }

        public bool HasNavigationBar()
        {
            return false;
        }

        public void SetMarkerClickCallBack(string __objectName, string __method)
        {
            m_callbackObject = __objectName;
            m_callbackMethod = __method;
        }

        internal string TapMarker(string __arg)
        {
            List<string> markers = mMapHelper.markers;
            if (__arg.Trim() == "")
            {
                return markers.Count + " marker(s) on the map: " + string.Join(" ", markers);
            }
            int n;
            if (!int.TryParse(__arg.Trim(), out n) || n < 1 || n > markers.Count)
            {
                return "no marker " + __arg.Trim() + " (" + markers.Count + " on the map, counted from 1)";
            }
            if (!mMapHelper.shown || !mMapHelper.active)
            {
                return "the map is " + (mMapHelper.shown ? "not taking touches" : "hidden");
            }
            GameObject target = m_callbackObject == null ? null : GameObject.Find(m_callbackObject);
            if (target == null)
            {
                return "no marker click callback object";
            }
            target.SendMessage(m_callbackMethod, markers[n - 1]);
            return "";
        }
    }

    public class MapHelper
    {
        internal readonly List<string> markers = new List<string>();
        internal bool shown;
        internal bool active = true;
        private static int s_nextMarker;

        public void Show() { shown = true; }
        public void Hide() { shown = false; }
        public void Active() { active = true; }
        public void InActive() { active = false; }

        // The stand-in device stands still at one place.
        public string GetCity() { return "杭州市"; }
        public string GetProvince() { return "浙江省"; }
        public double GetLongitude() { return 120.1551; }
        public double GetLatitude() { return 30.2741; }

        public void SetCircleInLocation(double __radius, int __fillColor, int __strokeColor, float __strokeWidth, int __zIndex)
        {
        }

        public bool ToLocation(int __zoom)
        {
            return true;
        }

        // Places a marker with the given icon at a random spot within __radius metres; only its id is kept.
        public string AddMarkerInLocationRand(byte[] __icon, int __width, int __height, float __anchorX, float __anchorY,
            bool __draggable, float __alpha, float __rotate, int __duration, int __zIndex, double __radius)
        {
            string id = "Marker" + (++s_nextMarker);
            markers.Add(id);
            return id;
        }

        public void RemoveMarker(string __id)
        {
            markers.Remove(__id);
        }
    }
}
