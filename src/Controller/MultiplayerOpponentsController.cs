/*
 * Fills a pool of PvP opponents through the WebClient singleton: it first uploads the game stats
 * as strings, and only if that succeeds it downloads user props and parses the opponents listed
 * there. Each retrieval appends to the pool. BattleRandomPlayer takes a random opponent and
 * removes it, so the same entry is not served twice, and ClearOpponentCache empties the pool.
 */
using System;
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Webservice;
using UnityEngine;

namespace MELROREN.Controller
{
    /// <summary>
    /// Sends player stats, then downloads user props and takes the opponents they list; callbacks are dropped once Delete has run.
    /// </summary>
    public class MultiplayerOpponentsController : IController
    {
        /// <summary>
        /// Receives true only when the props download succeeded, even if some listed opponents
        /// could not be parsed.
        /// </summary>
        public delegate void PlayerRetrievalCallback(bool success);

        /// <summary>
        /// With OpponentKeyFormat and the field formats below, opponent 2's name is read from the
        /// key "opponent[2].name".
        /// </summary>
        private const string TotalOpponentsKey = "totalOpponents";
        private const string OpponentKeyFormat = "opponent[{0}]";
        private const string NameKeyFormat = "{0}.name";
        private const string TrophiesKeyFormat = "{0}.trophies";
        private const string TrophiesDeltaWinKeyFormat = "{0}.trophiesDeltaWin";
        private const string TrophiesDeltaLoseKeyFormat = "{0}.trophiesDeltaLost";
        private const string LevelKeyFormat = "{0}.xp_level";
        private const string DeckKeyFormat = "{0}.battle_deck";

        /// <summary>
        /// Set by Delete and checked in both web callbacks, so late replies neither change the pool
        /// nor call the caller back.
        /// </summary>
        private bool _destroyed;
        private readonly List<OnlinePlayer> _availableOpponents = new List<OnlinePlayer>();

        #region Properties

        public bool HasPlayersAvailable
        {
            get { return _availableOpponents.Count != 0; }
        }

        public IList<OnlinePlayer> AvailableOpponents
        {
            // Callers get a read-only wrapper over the live pool, so it reflects later additions
            // and removals.
            get { return _availableOpponents.AsReadOnly(); }
        }

        #endregion

        public void Delete()
        {
            _destroyed = true;
        }

        /// <summary>
        /// Every path calls back once when a callback is given and Delete has not run: false when
        /// WebClient is unavailable or the stats upload fails, otherwise the download result.
        /// </summary>
        public void RetrievePlayersFromServer(PlayerRetrievalCallback callback = null)
        {
            if (MonoBehaviourSingleton<WebClient>.IsAvailable)
            {
                MonoBehaviourSingleton<WebClient>.Instance.SendPlayerData(RootController.Instance.GameStats.ToStringStringDictionary(), res =>
                {
                    if (_destroyed)
                    {
                        return;
                    }

                    if (res.Success)
                    {
                        MonoBehaviourSingleton<WebClient>.Instance.DownloadUserProps((result, props) =>
                        {
                            if (_destroyed)
                            {
                                return;
                            }

                            if (!result.Success)
                            {
                                Debug.LogErrorFormat("Error downloading user props: {0}", result.Response);
                            }
                            else
                            {
                                // Parsed opponents are added to whatever the pool already holds;
                                // nothing is cleared here.
                                AddOpponentsFromProps(props);
                            }

                            if (callback != null)
                            {
                                callback(result.Success);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError("Unable to send statistics. Not retrieving PvP opponents. Response: " + res.Response);

                        if (callback != null)
                        {
                            callback(false);
                        }
                    }
                });
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        public OnlinePlayer BattleRandomPlayer()
        {
            if (!HasPlayersAvailable)
            {
                return null;
            }
            OnlinePlayer opponent = _availableOpponents.PickRandom();
            // Removes the picked entry so later calls choose among the rest; when the pool runs
            // dry they return null.
            _availableOpponents.Remove(opponent);
            return opponent;
        }

        public void ClearOpponentCache()
        {
            _availableOpponents.Clear();
        }

        /// <summary>
        /// Adds the "totalOpponents" opponents the props list as "opponent[i].name" and so on; one
        /// with a missing or non-numeric field is skipped with an error.
        /// </summary>
        private void AddOpponentsFromProps(Dictionary<string, string> props)
        {
            int totalOpponents;
            // A missing or non-numeric total adds nothing and logs nothing.
            if (!TryGetInt(props, TotalOpponentsKey, out totalOpponents))
            {
                return;
            }
            for (int i = 0; i < totalOpponents; i++)
            {
                string opponentKey = string.Format(OpponentKeyFormat, i);
                string name, deckProps;
                int trophies, trophiesDeltaWin, trophiesDeltaLose, level;
                List<PlayerCard> deck;
                // The || chain stops at the first missing or unparsable field, and that opponent
                // alone is skipped.
                if (!props.TryGetValue(string.Format(NameKeyFormat, opponentKey), out name)
                    || !TryGetInt(props, string.Format(TrophiesKeyFormat, opponentKey), out trophies)
                    || !TryGetInt(props, string.Format(TrophiesDeltaWinKeyFormat, opponentKey), out trophiesDeltaWin)
                    || !TryGetInt(props, string.Format(TrophiesDeltaLoseKeyFormat, opponentKey), out trophiesDeltaLose)
                    || !TryGetInt(props, string.Format(LevelKeyFormat, opponentKey), out level)
                    || !props.TryGetValue(string.Format(DeckKeyFormat, opponentKey), out deckProps)
                    || !CreateDeckFromProps(deckProps, out deck))
                {
                    Debug.LogErrorFormat("Can't parse {0} from the user props", opponentKey);
                    continue;
                }
                // The last argument to OnlinePlayer.Create is passed as null for every opponent.
                _availableOpponents.Add(OnlinePlayer.Create(deck, level, name, trophies, trophiesDeltaWin, trophiesDeltaLose, null));
            }
        }

        private static bool TryGetInt(Dictionary<string, string> props, string key, out int value)
        {
            string text;
            // Set to 0 first so the out parameter has a value even when the key is missing.
            value = 0;
            return props.TryGetValue(key, out text) && int.TryParse(text, out value);
        }

        /// <summary>
        /// Always returns true: entries that cannot be parsed are logged and left out, so
        /// "Knight:3,Mage:x" gives a one-card deck and an empty string gives an empty deck.
        /// </summary>
        private bool CreateDeckFromProps(string props, out List<PlayerCard> deck)
        {
            deck = new List<PlayerCard>();

            string[] cards = props.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < cards.Length; i++)
            {
                // Because empty entries are removed, "Knight:" splits into one part and "a:b:c"
                // into three, and both are skipped.
                string[] nameAndLevel = cards[i].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (nameAndLevel.Length != 2)
                {
                    Debug.LogErrorFormat("Can't parse the following props into a card: {0}", props);
                    continue;
                }

                int cardLevel;
                if (!int.TryParse(nameAndLevel[1], out cardLevel))
                {
                    Debug.LogErrorFormat("Can't parse the level of the following card props into an int: {0}", props);
                    continue;
                }

                var card = new PlayerCard(nameAndLevel[0]);
                // The level is set after construction, so each card starts at the constructor's
                // level and then takes the parsed value.
                card.SetLevel(cardLevel);
                deck.Add(card);
            }

            return true;
        }
    }
}
