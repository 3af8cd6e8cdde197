// Stand-in for the game server: the leaderboards (GameSparks' leaderboard requests), read from the
// state the other handlers keep.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Answers the pages of a leaderboard by its short code. GlobalScoreLB ranks the entrants of
    /// the running tournament by their trophies. A row is {userId, userName (the display name),
    /// rank, Score, Deck}; equal scores share a rank and keep the order of registration. The
    /// stand-in keeps no friends, so a social board holds the player's own row only.
    /// </summary>
    internal static class LeaderboardRequests
    {
        private const int DefaultEntryCount = 50;

        private static readonly Dictionary<string, Func<List<LeaderboardRow>>> Boards =
            new Dictionary<string, Func<List<LeaderboardRow>>>
            {
                { "GlobalScoreLB", TournamentEvents.TrophyStandings }
            };

        public static void Register(Dictionary<string, Func<GSData, ServerPlayer, GSData>> handlers)
        {
            handlers[".LeaderboardDataRequest"] = Top;
            handlers[".AroundMeLeaderboardRequest"] = AroundMe;
        }

        /// <summary>entryCount rows from offset; an offset past the end gives no rows.</summary>
        private static GSData Top(GSData request, ServerPlayer player)
        {
            List<LeaderboardRow> rows;
            int entryCount;
            GSData error = Read(request, player, out rows, out entryCount);
            if (error != null)
                return error;
            long offset = request.GetLong("offset") ?? 0;
            if (offset < 0)
                return GameServer.Error("offset", "INVALID");
            return Page(request, rows, (int)Math.Min(offset, rows.Count), entryCount);
        }

        /// <summary>
        /// entryCount rows with the player's own in the middle, moved inwards at either end of
        /// the board; NO_ENTRY when the player has no row.
        /// </summary>
        private static GSData AroundMe(GSData request, ServerPlayer player)
        {
            List<LeaderboardRow> rows;
            int entryCount;
            GSData error = Read(request, player, out rows, out entryCount);
            if (error != null)
                return error;
            int index = rows.FindIndex(x => x.UserId == player.UserId);
            if (index < 0)
                return GameServer.Error("leaderboardShortCode", "NO_ENTRY");
            int start = Math.Max(0, Math.Min(index - entryCount / 2, rows.Count - entryCount));
            return Page(request, rows, start, entryCount);
        }

        /// <summary>The board's rows ranked, or the error answer when the request is not valid.</summary>
        private static GSData Read(GSData request, ServerPlayer player, out List<LeaderboardRow> rows, out int entryCount)
        {
            rows = null;
            entryCount = (int)Math.Min(request.GetLong("entryCount") ?? DefaultEntryCount, int.MaxValue);
            Func<List<LeaderboardRow>> board;
            if (!Boards.TryGetValue(request.GetString("leaderboardShortCode") ?? "", out board))
                return GameServer.Error("leaderboardShortCode", "INVALID");
            if (entryCount <= 0)
                return GameServer.Error("entryCount", "INVALID");
            rows = board();
            if (request.GetBoolean("social") == true)
                rows = rows.FindAll(x => x.UserId == player.UserId);
            rows.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : string.CompareOrdinal(a.UserId, b.UserId));
            for (int i = 0; i < rows.Count; i++)
                rows[i].Rank = i > 0 && rows[i].Score == rows[i - 1].Score ? rows[i - 1].Rank : i + 1;
            return null;
        }

        private static GSData Page(GSData request, List<LeaderboardRow> rows, int start, int entryCount)
        {
            List<object> data = new List<object>();
            for (int i = start; i < rows.Count && i - start < entryCount; i++)
                data.Add(rows[i].ToData());
            GSData response = new GSData();
            response.BaseData["data"] = data;
            return response;
        }
    }

    /// <summary>One player's row on a leaderboard, as the handler that keeps the score gives it.</summary>
    internal class LeaderboardRow
    {
        public string UserId;
        public string DisplayName;
        public long Score;
        public GSData Deck;
        public long Rank;

        public GSData ToData()
        {
            return new GSData(new Dictionary<string, object>
            {
                { "userId", UserId },
                { "userName", DisplayName },
                { "rank", Rank },
                { "Score", Score },
                { "Deck", Deck ?? new GSData() }
            });
        }
    }
}
