using UnityEngine;

namespace MELROREN.Track
{
    /// <summary>
    /// Sends analytics events. No analytics service is connected: each event and transaction is
    /// written to the log, and nothing is kept.
    /// </summary>
    public class Tracking : MonoBehaviourSingleton<Tracking>
    {
        private const string LogTag = "Tracking";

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
            Debug.LogFormat("[{0}] Event category={1} action={2} label={3} value={4}", LogTag,
                builder.Category, builder.Action, builder.Label, builder.Value);
        }

        public void TrackTransaction(string transactionId, string productId, double revenue, double tax, double shipping, string currencyCode)
        {
            Debug.LogFormat("[{0}] Transaction id={1} product={2} revenue={3} tax={4} shipping={5} currency={6}", LogTag,
                transactionId, productId, revenue, tax, shipping, currencyCode);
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
