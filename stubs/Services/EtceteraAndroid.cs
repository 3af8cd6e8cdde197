// Stand-in for Prime31's Etcetera Android plugin: there is no Android share sheet here, so a share
// intent is only logged.
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage)
        {
            Debug.LogFormat("[EtceteraAndroid] Share intent: \"{0}\" (image: {1})", text, fullPathToImage);
        }
    }
}
