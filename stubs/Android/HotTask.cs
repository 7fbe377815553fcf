// Stands in for com.ixtevia.opensomehot.HotTask, the app's helper that opens a link in the phone's
// browser or another app: it only prints what it would open.
using UnityEngine;

namespace Android
{
    [JavaClass("com.ixtevia.opensomehot.HotTask")]
    public class HotTask
    {
        public static void OpenWeb(object __activity, string __url)
        {
            Debug.Log("HotTask: open " + __url);
        }
    }
}
