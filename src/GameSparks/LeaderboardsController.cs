using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MELROREN.Model;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Fetches pages of the global score leaderboard: from the top, or around the player's own
    /// row, of all players or of the player's friends only.
    /// </summary>
    public class LeaderboardsController : GameSparksControllerBase
    {
        private const string ScoreJsonKey = "Score";
        private const string DeckJsonKey = "Deck";

        /// <summary>
        /// A page of the leaderboard, in rank order.
        /// </summary>
        public class Leaderboard
        {
            /// <summary>
            /// One player's row. Primary is the score the board ranks by.
            /// </summary>
            public class Entry
            {
                public string UserId { get; private set; }
                public string DisplayName { get; private set; }
                public long Primary { get; private set; }
                public long Rank { get; private set; }
                public BattleDeck Deck { get; private set; }

                public Entry(string userId, string displayName, long primary, long rank, BattleDeck deck)
                {
                    UserId = userId;
                    DisplayName = displayName;
                    Primary = primary;
                    Rank = rank;
                    Deck = deck;
                }
            }

            public Leaderboard(List<Entry> entries)
            {
                Entries = entries;
            }

            public List<Entry> Entries { get; private set; }

            public int Count
            {
                get { return Entries.Count; }
            }
        }

        /// <summary>
        /// The outcome of a fetch; Leaderboard is null unless it succeeded.
        /// </summary>
        public class LeaderboardResult : Result
        {
            public LeaderboardResult(GSError error, Leaderboard leaderboard) : base(error)
            {
                Leaderboard = leaderboard;
            }

            public Leaderboard Leaderboard { get; private set; }
        }

        private readonly GameSparksAuthenticator _authenticator;

        public LeaderboardsController(GameSparksAuthenticator authenticator)
        {
            _authenticator = authenticator;
        }

        /// <summary>
        /// Fetches count rows of the global score leaderboard. From the top they start at offset
        /// (0 is the first); around the player the page is centred on the player's own row and
        /// offset does not apply, and a player without a row gets NoLeaderboardEntry. A guest can
        /// ask for the top of all players only (NotLoggedIn otherwise), and only while connected
        /// (NoConnection).
        /// </summary>
        public void GetLeaderboardData(int count, int offset, bool aroundMe, bool friendsOnly, Action<LeaderboardResult> callback)
        {
            bool guestBoard = !aroundMe && !friendsOnly;
            if (!_authenticator.IsLoggedIn && !guestBoard)
            {
                EventTools.Fire(callback, new LeaderboardResult(GSError.NotLoggedIn, null));
                return;
            }
            if (!GS.Available)
            {
                EventTools.Fire(callback, new LeaderboardResult(GSError.NoConnection, null));
                return;
            }
            Action send = () =>
            {
                if (aroundMe)
                {
                    new AroundMeLeaderboardRequest()
                        .SetLeaderboardShortCode(Constants.GlobalScoreLeaderboardShortCode)
                        .SetEntryCount(count)
                        .SetSocial(friendsOnly)
                        .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                        .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                        .Send(response => OnResponse(response, response.Data, callback));
                }
                else
                {
                    new LeaderboardDataRequest()
                        .SetLeaderboardShortCode(Constants.GlobalScoreLeaderboardShortCode)
                        .SetEntryCount(count)
                        .SetOffset(offset)
                        .SetSocial(friendsOnly)
                        .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                        .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                        .Send(response => OnResponse(response, response.Data, callback));
                }
            };
            if (_authenticator.IsLoggedIn)
            {
                _authenticator.TryAuthenticated(send);
            }
            else
            {
                send();
            }
        }

        private void OnResponse(GSTypedResponse response, IEnumerable<LeaderboardDataResponse._LeaderboardData> data,
            Action<LeaderboardResult> callback)
        {
            Result result = FormulateResult(response);
            Leaderboard leaderboard = null;
            if (result.Success)
            {
                leaderboard = new Leaderboard(CreateEntries(data));
            }
            else
            {
                LogErrors(response);
            }
            EventTools.Fire(callback, new LeaderboardResult(result.Error, leaderboard));
        }

        /// <summary>
        /// Rows without a user id are left out; a row without a deck has an empty one.
        /// </summary>
        private static List<Leaderboard.Entry> CreateEntries(IEnumerable<LeaderboardDataResponse._LeaderboardData> data)
        {
            var entries = new List<Leaderboard.Entry>();
            foreach (LeaderboardDataResponse._LeaderboardData row in data)
            {
                if (string.IsNullOrEmpty(row.UserId))
                {
                    Debug.LogWarningFormat("[GS] Leaderboard row without a user id: {0}", row.JSON);
                    continue;
                }
                GSData deck = row.GetGSData(DeckJsonKey);
                entries.Add(new Leaderboard.Entry(
                    row.UserId,
                    row.UserName,
                    row.GetNumberValue(ScoreJsonKey) ?? 0,
                    row.Rank ?? 0,
                    deck != null ? GSDataToBattleDeck(deck) : new BattleDeck()));
            }
            return entries;
        }
    }
}
