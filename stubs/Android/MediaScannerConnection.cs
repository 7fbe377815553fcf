// Stands in for android.media.MediaScannerConnection, which adds saved pictures to the phone's
// gallery: it only prints what it would scan.
using UnityEngine;

namespace Android
{
    [JavaClass("android.media.MediaScannerConnection")]
    public class MediaScannerConnection
    {
        public MediaScannerConnection(object __context, object __client)
        {
        }

        public static void scanFile(object __context, string[] __paths, string[] __mimeTypes, object __callback)
        {
            Debug.Log("MediaScanner: scan " + string.Join(", ", __paths ?? new string[0]));
        }
    }
}
