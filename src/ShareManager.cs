namespace MELROREN
{
    /// <summary>
    /// Sharing through the Android native share intent only.
    /// </summary>
    public static class ShareManager
    {
        /*
         * Creates a chooser that allows the user to share the text.
         */
        public static void ShareText(string text)
        {
            Prime31.EtceteraAndroid.shareWithNativeShareIntent(text, null, null, null);
        }

        public static void ShareTextAndImage(string text, string pathToImage)
        {
            Prime31.EtceteraAndroid.shareWithNativeShareIntent(text, null, null, pathToImage);
        }
    }
}
