// Stand-in for Prime31's Etcetera Android plugin: there is no Android share sheet here, so the
// share intent is only recorded, the last one kept for whoever wants to see what was shared.
namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static string LastShareText { get; private set; }

        public static string LastShareSubject { get; private set; }

        public static string LastShareChooserText { get; private set; }

        public static string LastShareImagePath { get; private set; }

        /// <summary>How many share intents were started since the program began.</summary>
        public static int ShareCount { get; private set; }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage)
        {
            LastShareText = text;
            LastShareSubject = subject;
            LastShareChooserText = chooserText;
            LastShareImagePath = fullPathToImage;
            ShareCount++;
        }
    }
}
