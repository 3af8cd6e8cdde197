// Stand-in for the game server: the tournament events (cloud code of the tournament challenge),
// state in memory, configuration from tournament.json beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>
    /// Runs one tournament at a time, a new one starting when the last has ended. A player enters
    /// by paying the entry coins, is matched against the stored opponents and the other entrants
    /// nearest in trophies, and wins or loses trophies by reporting the match. When a tournament
    /// ends, every entrant's end rewards (by the league reached) wait to be claimed with the
    /// tournament's challenge instance id.
    /// </summary>
    public static class TournamentEvents
    {
        private const string DataFileName = "tournament.json";

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly Dictionary<string, List<UnclaimedRewards>> Unclaimed = new Dictionary<string, List<UnclaimedRewards>>();

        private static GSData _config;

        private static Run _current;

        internal static void Register(Dictionary<string, Action<ServerEvent>> handlers)
        {
            handlers["TournamentFetch"] = Fetch;
            handlers["TournamentEnter"] = Enter;
            handlers["TournamentRetrieveMatch"] = RetrieveMatch;
            handlers["TournamentMatchWon"] = e => ReportMatch(e, true);
            handlers["TournamentMatchLost"] = e => ReportMatch(e, false);
            handlers["LogChallengeEventRequest_TournamentClaimRewards"] = ClaimRewards;
        }

        /// <summary>Stand-in setting for tests only: the tournaments have only this many of the lowest leagues (all when 0).</summary>
        public static int LeagueCount { get; set; }

        internal static void Reset()
        {
            _current = null;
            Unclaimed.Clear();
            LeagueCount = 0;
        }

        /// <summary>
        /// Stand-in call for tests only: ends the running tournament now, handing out its end
        /// rewards, and starts the next.
        /// </summary>
        public static void EndTournament()
        {
            if (_current != null)
            {
                Finish(_current);
                _current = null;
            }
            Current();
        }

        /// <summary>
        /// The entrants of the running tournament as leaderboard rows, scored by their trophies.
        /// </summary>
        internal static List<LeaderboardRow> TrophyStandings()
        {
            List<LeaderboardRow> rows = new List<LeaderboardRow>();
            foreach (KeyValuePair<string, Entrant> pair in Current().Entrants)
            {
                rows.Add(new LeaderboardRow
                {
                    UserId = pair.Key,
                    DisplayName = pair.Value.DisplayName,
                    Score = pair.Value.Trophies,
                    Deck = pair.Value.Deck
                });
            }
            return rows;
        }

        private static GSData Config
        {
            get
            {
                if (_config == null)
                {
                    string folder = Path.GetDirectoryName(typeof(TournamentEvents).Assembly.Location);
                    string path = Path.Combine(Path.Combine(folder, "Server"), DataFileName);
                    _config = GSData.FromJson(File.ReadAllText(path));
                }
                return _config;
            }
        }

        /// <summary>The running tournament; an ended one hands out its rewards and is replaced.</summary>
        private static Run Current()
        {
            if (_current != null && DateTime.UtcNow >= _current.EndTime)
            {
                Finish(_current);
                _current = null;
            }
            if (_current == null)
            {
                _current = new Run
                {
                    Id = GameServer.NewId(),
                    EndTime = DateTime.UtcNow.AddHours(Config.GetLong("DurationHours") ?? 168)
                };
            }
            return _current;
        }

        private static void Finish(Run run)
        {
            List<GSData> leagues = SortedLeagues();
            foreach (KeyValuePair<string, Entrant> pair in run.Entrants)
            {
                GSData endRewards = leagues[LeagueOf(pair.Value.Trophies)].GetGSData("EndRewards") ?? new GSData();
                List<UnclaimedRewards> list;
                if (!Unclaimed.TryGetValue(pair.Key, out list))
                {
                    list = new List<UnclaimedRewards>();
                    Unclaimed[pair.Key] = list;
                }
                list.Add(new UnclaimedRewards { ChallengeInstanceId = run.Id, Rewards = endRewards });
            }
        }

        /// <summary>The tournament as the player sees it, plus the id of the oldest rewards left to claim.</summary>
        private static void Fetch(ServerEvent e)
        {
            WriteTournament(e, Current());
            List<UnclaimedRewards> list;
            if (Unclaimed.TryGetValue(e.Player.UserId, out list) && list.Count > 0)
                e.ScriptData.BaseData["RewardsChallengeInstanceId"] = list[0].ChallengeInstanceId;
        }

        /// <summary>Refused when already entered or when the coins sent do not cover the entry cost.</summary>
        private static void Enter(ServerEvent e)
        {
            long coins = e.RequireNumber("Coins");
            GSData deck = e.Attributes.GetGSData("Deck");
            if (deck == null)
                e.Fail("Deck", "REQUIRED");
            if (e.Error.BaseData.Count > 0)
                return;
            Run run = Current();
            if (run.Entrants.ContainsKey(e.Player.UserId))
            {
                e.Fail("Tournament", "ALREADY_ENTERED");
                return;
            }
            if (coins < (Config.GetLong("EntryCostCoins") ?? 0))
            {
                e.Fail("Coins", "INSUFFICIENT");
                return;
            }
            run.Entrants[e.Player.UserId] = new Entrant
            {
                DisplayName = e.Player.DisplayName,
                Level = e.Attributes.GetLong("Level") ?? 1,
                Deck = deck
            };
            WriteTournament(e, run);
        }

        /// <summary>
        /// Opens a match against the stored opponent or other entrant nearest the player in
        /// trophies, avoiding the last one played when there is another.
        /// </summary>
        private static void RetrieveMatch(ServerEvent e)
        {
            Entrant entrant = FindEntrant(e);
            if (entrant == null)
                return;
            GSData deck = e.Attributes.GetGSData("Deck");
            if (deck != null)
                entrant.Deck = deck;
            entrant.Level = e.Attributes.GetLong("Level") ?? entrant.Level;

            List<GSData> candidates = new List<GSData>(Config.GetGSDataList("Opponents"));
            foreach (KeyValuePair<string, Entrant> pair in _current.Entrants)
            {
                if (pair.Key != e.Player.UserId)
                    candidates.Add(OpponentData(pair.Value.DisplayName, pair.Value.Level, pair.Value.Trophies, pair.Value.Deck));
            }
            GSData chosen = null;
            long bestDistance = long.MaxValue;
            foreach (GSData candidate in candidates)
            {
                long distance = Math.Abs((candidate.GetLong("trophies") ?? 0) - entrant.Trophies);
                if (candidates.Count > 1 && candidate.GetString("name") == entrant.LastOpponent)
                    continue;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    chosen = candidate;
                }
            }

            entrant.OpenMatchId = GameServer.NewId();
            entrant.LastOpponent = chosen.GetString("name");
            GSData opponent = OpponentData(chosen.GetString("name"), chosen.GetLong("level") ?? 1, chosen.GetLong("trophies") ?? 0, chosen.GetGSData("deck"));
            opponent.BaseData["trophiesDeltaWin"] = Config.GetLong("TrophiesDeltaWin") ?? 0;
            opponent.BaseData["trophiesDeltaLose"] = Config.GetLong("TrophiesDeltaLose") ?? 0;
            e.ScriptData.BaseData["MatchId"] = entrant.OpenMatchId;
            e.ScriptData.BaseData["Opponent"] = opponent;
            e.ScriptData.BaseData["RewardProperties"] = Config.GetGSData("BattleRewards");
        }

        /// <summary>Only the player's open match counts, once; trophies never go below zero.</summary>
        private static void ReportMatch(ServerEvent e, bool won)
        {
            string matchId = e.RequireString("MatchId");
            if (e.Error.BaseData.Count > 0)
                return;
            Entrant entrant = FindEntrant(e);
            if (entrant == null)
                return;
            if (entrant.OpenMatchId == null || entrant.OpenMatchId != matchId)
            {
                e.Fail("MatchId", "INVALID");
                return;
            }
            entrant.OpenMatchId = null;
            GSData deck = e.Attributes.GetGSData("Deck");
            if (deck != null)
                entrant.Deck = deck;
            if (won)
                entrant.Trophies += Config.GetLong("TrophiesDeltaWin") ?? 0;
            else
                entrant.Trophies = Math.Max(0, entrant.Trophies - (Config.GetLong("TrophiesDeltaLose") ?? 0));
            WriteTournament(e, _current);
        }

        /// <summary>Hands out the end rewards of the ended tournament named by the challenge instance id, once.</summary>
        private static void ClaimRewards(ServerEvent e)
        {
            string id = e.RequireString("challengeInstanceId");
            if (e.Error.BaseData.Count > 0)
                return;
            List<UnclaimedRewards> list;
            UnclaimedRewards found = null;
            if (Unclaimed.TryGetValue(e.Player.UserId, out list))
                found = list.Find(x => x.ChallengeInstanceId == id);
            if (found == null)
            {
                e.Fail("challengeInstanceId", "INVALID");
                return;
            }
            list.Remove(found);
            GSData rewards = new GSData(new Dictionary<string, object>(found.Rewards.BaseData));
            long victoryPoints = rewards.GetLong("VictoryPoints") ?? 0;
            rewards.BaseData.Remove("VictoryPoints");
            e.ScriptData.BaseData["Rewards"] = rewards;
            e.ScriptData.BaseData["VictoryPoints"] = victoryPoints;
        }

        /// <summary>The sender's entry in the running tournament; fails when the player has not entered it.</summary>
        private static Entrant FindEntrant(ServerEvent e)
        {
            Entrant entrant;
            if (!Current().Entrants.TryGetValue(e.Player.UserId, out entrant))
            {
                e.Fail("Tournament", "NOT_ENTERED");
                return null;
            }
            return entrant;
        }

        private static void WriteTournament(ServerEvent e, Run run)
        {
            Entrant entrant;
            bool entered = run.Entrants.TryGetValue(e.Player.UserId, out entrant);
            List<object> leagues = new List<object>();
            foreach (GSData league in SortedLeagues())
            {
                leagues.Add(new Dictionary<string, object>
                {
                    { "MinTrophies", league.GetLong("MinTrophies") ?? 0 },
                    { "Rewards", league.GetGSData("Rewards") }
                });
            }
            e.ScriptData.BaseData["ChallengeInstanceId"] = run.Id;
            e.ScriptData.BaseData["TournamentAvailable"] = true;
            e.ScriptData.BaseData["Entered"] = entered;
            e.ScriptData.BaseData["EndTimeUtc"] = (long)(run.EndTime - Epoch).TotalMilliseconds;
            e.ScriptData.BaseData["EntryCostCoins"] = Config.GetLong("EntryCostCoins") ?? 0;
            e.ScriptData.BaseData["Trophies"] = entered ? entrant.Trophies : 0L;
            e.ScriptData.BaseData["League"] = entered ? LeagueOf(entrant.Trophies) : 0;
            e.ScriptData.BaseData["Leagues"] = leagues;
        }

        /// <summary>Index of the highest league, in ascending trophy order, whose minimum the trophies reach.</summary>
        private static int LeagueOf(long trophies)
        {
            List<GSData> leagues = SortedLeagues();
            int index = 0;
            for (int i = 0; i < leagues.Count; i++)
            {
                if (trophies >= (leagues[i].GetLong("MinTrophies") ?? 0))
                    index = i;
            }
            return index;
        }

        /// <summary>The leagues of the data file in ascending trophy order, as the client indexes them.</summary>
        private static List<GSData> SortedLeagues()
        {
            List<GSData> leagues = Config.GetGSDataList("Leagues");
            leagues.Sort((a, b) => (a.GetLong("MinTrophies") ?? 0).CompareTo(b.GetLong("MinTrophies") ?? 0));
            if (LeagueCount > 0)
                leagues.RemoveRange(LeagueCount, leagues.Count - LeagueCount);
            return leagues;
        }

        private static GSData OpponentData(string name, long level, long trophies, GSData deck)
        {
            return new GSData(new Dictionary<string, object>
            {
                { "name", name },
                { "level", level },
                { "trophies", trophies },
                { "deck", deck ?? new GSData() }
            });
        }

        private class Run
        {
            public string Id;
            public DateTime EndTime;
            public readonly Dictionary<string, Entrant> Entrants = new Dictionary<string, Entrant>();
        }

        private class Entrant
        {
            public string DisplayName;
            public long Level;
            public long Trophies;
            public GSData Deck;
            public string OpenMatchId;
            public string LastOpponent;
        }

        private class UnclaimedRewards
        {
            public string ChallengeInstanceId;
            public GSData Rewards;
        }
    }
}
