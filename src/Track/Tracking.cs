namespace MELROREN.Track
{
    /// <summary>
    /// Sends analytics events: each event and transaction is handed to the analytics plugin's
    /// object, which the first scene holds.
    /// </summary>
    public class Tracking : MonoBehaviourSingleton<Tracking>
    {
        /// <summary>
        /// The arguments fill the placeholders of the id's action and label, e.g. "{0}" in a label
        /// becomes the first argument.
        /// </summary>
        public void TrackEvent(EventID id, params object[] args)
        {
            TrackEvent(Build(id, args));
        }

        public void TrackValueEvent(EventID id, long value, params object[] args)
        {
            TrackEvent(Build(id, args).WithValue(value));
        }

        public void TrackEvent(EventBuilder builder)
        {
            GoogleAnalyticsV4.instance.LogEvent(builder.Category, builder.Action, builder.Label, builder.Value);
        }

        public void TrackTransaction(string transactionId, string productId, double revenue, double tax, double shipping, string currencyCode)
        {
            GoogleAnalyticsV4.instance.LogTransaction(transactionId, productId, revenue, tax, shipping, currencyCode);
        }

        private static EventBuilder Build(EventID id, object[] args)
        {
            var builder = new EventBuilder(id);
            // Without arguments the texts are kept as they are, so a stray brace cannot throw.
            if (args != null && args.Length > 0)
            {
                builder.FormatAction(args).FormatLabel(args);
            }
            return builder;
        }
    }
}
