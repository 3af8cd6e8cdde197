// Stand-in for the GameSparks SDK: the responses the game reads.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data)
        {
        }
    }

    public class LogChallengeEventResponse : GSTypedResponse
    {
        public LogChallengeEventResponse(GSData data) : base(data)
        {
        }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(GSData data) : base(data)
        {
        }

        public string UserId
        {
            get { return response.GetString("userId"); }
        }

        public string DisplayName
        {
            get { return response.GetString("displayName"); }
        }
    }

    public class RegistrationResponse : GSTypedResponse
    {
        internal RegistrationResponse(GSData data) : base(data)
        {
        }

        public string UserId
        {
            get { return response.GetString("userId"); }
        }

        public string DisplayName
        {
            get { return response.GetString("displayName"); }
        }
    }

    /// <summary>A page of a leaderboard: its rows in rank order.</summary>
    public class LeaderboardDataResponse : GSTypedResponse
    {
        internal LeaderboardDataResponse(GSData data) : base(data)
        {
        }

        /// <summary>
        /// One row: the player, the rank and the board's values, read by name with
        /// GetNumberValue or, for an object, GetGSData.
        /// </summary>
        public class _LeaderboardData : GSData
        {
            internal _LeaderboardData(IDictionary<string, object> data) : base(data)
            {
            }

            public string UserId
            {
                get { return GetString("userId"); }
            }

            public string UserName
            {
                get { return GetString("userName"); }
            }

            public long? Rank
            {
                get { return GetLong("rank"); }
            }

            public long? GetNumberValue(string name)
            {
                return GetLong(name);
            }
        }

        public IEnumerable<_LeaderboardData> Data
        {
            get { return Rows(response); }
        }

        internal static IEnumerable<_LeaderboardData> Rows(GSData response)
        {
            List<_LeaderboardData> rows = new List<_LeaderboardData>();
            List<GSData> data = response.GetGSDataList("data");
            if (data != null)
            {
                foreach (GSData row in data)
                    rows.Add(new _LeaderboardData(row.BaseData));
            }
            return rows;
        }
    }

    /// <summary>The page around the player's row, in rank order.</summary>
    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        internal AroundMeLeaderboardResponse(GSData data) : base(data)
        {
        }

        public IEnumerable<LeaderboardDataResponse._LeaderboardData> Data
        {
            get { return LeaderboardDataResponse.Rows(response); }
        }
    }
}
