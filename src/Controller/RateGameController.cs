/*
 * Decides whether the rating popup may be shown: only if the player has not rated yet, at least
 * 300 seconds have passed since the last ask, and the last user-props response lists a token not
 * yet seen. Tokens come from the comma-separated "adjust_tokens" value, and the
 * "adjust_registered_token" value never counts. ConsumeAllTokens marks the current ones as seen.
 * The seen tokens, last-ask time and rated flag are saved and restored through a storage
 * dictionary.
 */
using System;
using System.Collections.Generic;
using MELROREN.Properties;
using MELROREN.StorageHelpers;
using Parser = MELROREN.Properties.Parser;

namespace MELROREN.Controller
{
    public class RateGameController : IController
    {
        private const string SeenTokensKey = "SeenTokens";
        private const string LastTimeRatingAskedKey = "LastTimeRatingAsked";
        private const string HasGivenRatingKey = "HasGivenRating";

        /// <summary>
        /// Five minutes between rating prompts.
        /// </summary>
        private static readonly TimeSpan MinimumTimeBetweenRateAlerts = TimeSpan.FromSeconds(300);

        private List<string> _seenTokens = new List<string>();

        public DateTime LastTimeRatingAsked { get; set; }
        public bool HasGivenRating { get; set; }

        public bool TimeBetweenRatingsDidElapse
        {
            get
            {
                // Example: asked 4 minutes ago gives a 240 s span, so this is false until 300 s
                // have passed.
                TimeSpan timeSinceLastRating = DateTime.UtcNow - LastTimeRatingAsked;
                return timeSinceLastRating >= MinimumTimeBetweenRateAlerts;
            }
        }

        public RateGameController(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public void Delete() { }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, SeenTokensKey, SubList<string>.ToStorage(_seenTokens));
            DictionaryField.Set(storage, LastTimeRatingAskedKey, LastTimeRatingAsked.Ticks);
            DictionaryField.Set(storage, HasGivenRatingKey, HasGivenRating);
            return storage;
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _seenTokens = SubList<string>.DeserializeOrCreateList(storage, SeenTokensKey);
            // A missing key gives 0 ticks, i.e. DateTime.MinValue, so the interval counts as
            // elapsed on first run.
            LastTimeRatingAsked = new DateTime(DictionaryField.Get(storage, 0L, LastTimeRatingAskedKey), DateTimeKind.Utc);
            HasGivenRating = DictionaryField.Get(storage, false, HasGivenRatingKey);
        }

        public bool MayShowRatingPopup()
        {
            // The cheap local checks come first, so the props response is only read when they
            // pass.
            return !HasGivenRating && TimeBetweenRatingsDidElapse && HasTokensToConsume();
        }

        public bool HasTokensToConsume()
        {
            var userPropsResponse = RootController.Instance.WebController.LastUserPropsResponse;
            // With no token list in the response there is nothing to consume.
            if (!userPropsResponse.ContainsKey("adjust_tokens"))
            {
                return false;
            }

            string registeredToken;
            // If the key is absent this stays null, and no token equals null, so every token is
            // then eligible.
            userPropsResponse.TryGetValue("adjust_registered_token", out registeredToken);

            var tokens = new List<string>(Parser.ParseCSV(userPropsResponse["adjust_tokens"], false));
            for (int i = 0; i < tokens.Count; i++)
            {
                var tokenKey = tokens[i];
                // Any single token that is neither seen nor the registered one is enough.
                if (!_seenTokens.Contains(tokenKey) && !tokenKey.Equals(registeredToken))
                {
                    return true;
                }
            }

            return false;
        }

        public void ConsumeAllTokens()
        {
            var userPropsResponse = RootController.Instance.WebController.LastUserPropsResponse;
            if (!userPropsResponse.ContainsKey("adjust_tokens"))
            {
                return;
            }

            string registeredToken;
            userPropsResponse.TryGetValue("adjust_registered_token", out registeredToken);

            var tokens =
                new List<string>(Parser.ParseCSV(userPropsResponse["adjust_tokens"], false));
            for (int i = 0; i < tokens.Count; i++)
            {
                var tokenKey = tokens[i];
                // Uses the same filter as HasTokensToConsume, so after this runs, that check
                // returns false for the same response.
                if (!_seenTokens.Contains(tokenKey) && !tokenKey.Equals(registeredToken))
                {
                    _seenTokens.Add(tokenKey);
                }
            }
        }
    }
}
