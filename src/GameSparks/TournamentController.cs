using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MELROREN.Model;
using MELROREN.Utilities;
using StorageHelpers;
using UnityEngine;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// Client side of the tournament: fetches it, enters it, retrieves and reports matches, and
    /// keeps the tournament the player knows of, saved with the game.
    /// </summary>
    public class TournamentController : GameSparksControllerBase
    {
        private const string CurrentTournamentKey = "Tournament";
        private const string ChallengeInstanceIdKey = "ChallengeInstanceId";
        private const string RewardsKey = "Rewards";

        private const string ChallengeInstanceIdJsonKey = "ChallengeInstanceId";
        private const string RewardsChallengeInstanceIdJsonKey = "RewardsChallengeInstanceId";
        private const string MatchIdJsonKey = "MatchId";
        private const string OpponentJsonKey = "Opponent";
        private const string RewardPropertiesJsonKey = "RewardProperties";

        private readonly GameSparksAuthenticator _authenticator;

        /// <summary>
        /// The retrieved match, until it is reported. Not saved: a match left by quitting the
        /// game is never reported.
        /// </summary>
        private Match _match;

        /// <summary>
        /// Server id of the tournament in CurrentTournament; a different id means a new tournament.
        /// </summary>
        private string _challengeInstanceId;

        public TournamentController(Dictionary<string, object> storage, GameSparksAuthenticator authenticator)
        {
            _authenticator = authenticator;
            // No tournament is known until one is saved.
            if (storage.ContainsKey(CurrentTournamentKey))
            {
                CurrentTournament = DictionaryField.GetIDictionaryStored(storage, new Tournament(), CurrentTournamentKey);
            }
            _challengeInstanceId = DictionaryField.Get<string>(storage, null, ChallengeInstanceIdKey);
            RewardsController = new TournamentRewardsController(SubDictionary.GetOrCreate(storage, RewardsKey), authenticator, this);
        }

        /// <summary>
        /// Fired when CurrentTournament is replaced by the server's answer.
        /// </summary>
        public event Action TournamentChangedEvent;

        public Tournament CurrentTournament { get; private set; }

        public TournamentRewardsController RewardsController { get; private set; }

        /// <summary>
        /// A tournament is known and offered, whether or not it has ended since.
        /// </summary>
        public bool HasTournament
        {
            get { return CurrentTournament != null && CurrentTournament.IsAvailable; }
        }

        /// <summary>
        /// A tournament is known, offered and still running.
        /// </summary>
        public bool StateAvailable
        {
            get { return HasTournament && !CurrentTournament.Expired; }
        }

        /// <summary>
        /// A match was retrieved and is not started yet.
        /// </summary>
        public bool HasMatchAvailable
        {
            get { return _match != null && !_match.Started; }
        }

        public void FetchTournament(Action<Result> callback)
        {
            Send(callback, () => new LogEventRequest_TournamentFetch()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                .Send(response => OnTournamentResponse(response, callback, true)));
        }

        /// <summary>
        /// Refused without asking the server when there is no running tournament, it is already
        /// entered or the player's coins do not cover the entry cost. The coins are not spent
        /// here: the caller spends them once the entry succeeded.
        /// </summary>
        public void EnterTournament(Player player, Action<Result> callback)
        {
            if (!StateAvailable || CurrentTournament.Entered || player.Coins < CurrentTournament.EntryCostCoins)
            {
                EventTools.Fire(callback, new Result(GSError.Other));
                return;
            }
            Send(callback, () => new LogEventRequest_TournamentEnter()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                .Set_Coins(player.Coins)
                .Set_Level(player.Level)
                .Set_Deck(BattleDeckToGSData(player.ActiveBattleDeck))
                .Send(response => OnTournamentResponse(response, callback, false)));
        }

        /// <summary>
        /// Asks the server for an opponent; on success HasMatchAvailable is true until StartMatch.
        /// </summary>
        public void RetrieveMatch(Player player, Action<Result> callback)
        {
            _match = null;
            if (!StateAvailable || !CurrentTournament.Entered)
            {
                EventTools.Fire(callback, new Result(GSError.Other));
                return;
            }
            Send(callback, () => new LogEventRequest_TournamentRetrieveMatch()
                .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                .Set_Level(player.Level)
                .Set_Deck(BattleDeckToGSData(player.ActiveBattleDeck))
                .Send(response =>
                {
                    Result result = FormulateResult(response);
                    if (result.Success)
                    {
                        try
                        {
                            _match = ParseMatch(response.ScriptData);
                        }
                        catch (Exception e) when (e is InvalidJsonException || e is ArgumentException)
                        {
                            Debug.LogException(e);
                            result = new Result(GSError.Other);
                        }
                    }
                    else
                    {
                        LogErrors(response);
                    }
                    EventTools.Fire(callback, result);
                }));
        }

        /// <summary>
        /// Starts the retrieved match and returns its opponent, or null when none was retrieved.
        /// </summary>
        public OnlinePlayer StartMatch()
        {
            if (_match == null)
            {
                Debug.LogError("[Tournament] StartMatch without a retrieved match.");
                return null;
            }
            _match.Start();
            return _match.Opponent;
        }

        public void WinMatch(Player player, OnlinePlayer opponent, Action<Result> callback)
        {
            ReportMatch(true, player, opponent, callback);
        }

        public void LoseMatch(Player player, OnlinePlayer opponent, Action<Result> callback)
        {
            ReportMatch(false, player, opponent, callback);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            if (CurrentTournament != null)
            {
                DictionaryField.SetIDictionaryStored(storage, CurrentTournamentKey, CurrentTournament);
            }
            if (_challengeInstanceId != null)
            {
                DictionaryField.Set(storage, ChallengeInstanceIdKey, _challengeInstanceId);
            }
            storage[RewardsKey] = RewardsController.Serialize();
            return storage;
        }

        /// <summary>
        /// A result counts only for the started match against that opponent, and only once, so
        /// a result without a match is refused here.
        /// </summary>
        private void ReportMatch(bool won, Player player, OnlinePlayer opponent, Action<Result> callback)
        {
            Match match = _match;
            if (match == null || !match.Started || match.Opponent != opponent)
            {
                EventTools.Fire(callback, new Result(GSError.Other));
                return;
            }
            _match = null;
            GSData deck = BattleDeckToGSData(player.ActiveBattleDeck);
            // Durable: without a connection the result is sent once it is back.
            Send(callback, () =>
            {
                Action<LogEventResponse> onResponse = response => OnTournamentResponse(response, callback, false);
                if (won)
                {
                    new LogEventRequest_TournamentMatchWon()
                        .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                        .Set_MatchId(match.Id)
                        .Set_Deck(deck)
                        .SetDurable(true)
                        .Send(onResponse);
                }
                else
                {
                    new LogEventRequest_TournamentMatchLost()
                        .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                        .Set_MatchId(match.Id)
                        .Set_Deck(deck)
                        .SetDurable(true)
                        .Send(onResponse);
                }
            }, true);
        }

        /// <summary>
        /// Sends only for a logged-in player, NotLoggedIn otherwise. Without a connection the
        /// result is NoConnection, unless the request is to wait for the connection.
        /// </summary>
        private void Send(Action<Result> callback, Action send, bool waitForConnection = false)
        {
            if (!_authenticator.IsLoggedIn)
            {
                EventTools.Fire(callback, new Result(GSError.NotLoggedIn));
                return;
            }
            if (!GS.Available && !waitForConnection)
            {
                EventTools.Fire(callback, new Result(GSError.NoConnection));
                return;
            }
            _authenticator.TryAuthenticated(send);
        }

        /// <summary>
        /// Only the fetch tells which ended tournament has rewards left to claim.
        /// </summary>
        private void OnTournamentResponse(LogEventResponse response, Action<Result> callback, bool isFetch)
        {
            Result result = FormulateResult(response);
            if (result.Success)
            {
                if (isFetch)
                {
                    RewardsController.SetUnclaimedRewards(response.ScriptData.GetString(RewardsChallengeInstanceIdJsonKey));
                }
                SetTournament(response.ScriptData);
            }
            else
            {
                LogErrors(response);
            }
            EventTools.Fire(callback, result);
        }

        /// <summary>
        /// A tournament with another id is a new one: its leagues start unawarded and an
        /// unreported match of the old one is dropped.
        /// </summary>
        private void SetTournament(GSData scriptData)
        {
            string challengeInstanceId = scriptData.GetString(ChallengeInstanceIdJsonKey);
            if (challengeInstanceId != _challengeInstanceId)
            {
                _challengeInstanceId = challengeInstanceId;
                _match = null;
                RewardsController.ResetLeagues();
            }
            CurrentTournament = new Tournament(scriptData);
            EventTools.Fire(TournamentChangedEvent);
        }

        private static Match ParseMatch(GSData scriptData)
        {
            string matchId = scriptData.GetString(MatchIdJsonKey);
            GSData opponent = scriptData.GetGSData(OpponentJsonKey);
            GSData deck = opponent != null ? opponent.GetGSData("deck") : null;
            if (string.IsNullOrEmpty(matchId) || opponent == null || deck == null)
            {
                throw new InvalidJsonException(scriptData.JSON, string.Format("Missing fields {0}, {1} and/or {1}.deck", MatchIdJsonKey, OpponentJsonKey));
            }
            var rewardProperties = new BattleRewardProperties(scriptData.GetGSData(RewardPropertiesJsonKey));
            OnlinePlayer onlinePlayer = OnlinePlayer.Create(
                GSDataToBattleDeck(deck),
                opponent.GetInt("level") ?? 1,
                opponent.GetString("name"),
                opponent.GetInt("trophies") ?? 0,
                opponent.GetInt("trophiesDeltaWin") ?? 0,
                opponent.GetInt("trophiesDeltaLose") ?? 0,
                rewardProperties);
            return new Match(matchId, onlinePlayer);
        }
    }
}
