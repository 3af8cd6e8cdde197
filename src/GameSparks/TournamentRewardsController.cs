using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Requests;
using GameSparks.Core;
using MELROREN.CardPacks;
using MELROREN.Model;
using MELROREN.Utilities;
using StorageHelpers;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// The rewards of the tournament: league rewards, made pending as the player's league rises,
    /// and the end-of-tournament rewards, claimed from the server once the tournament has ended.
    /// Pending rewards are saved with the game and each one is applied once.
    /// </summary>
    public class TournamentRewardsController : GameSparksControllerBase
    {
        private const string HighestAwardedLeagueKey = "HighestAwardedLeague";
        private const string PendingLeagueRewardsKey = "PendingLeagueRewards";
        private const string PendingTournamentRewardsKey = "PendingTournamentRewards";
        private const string PendingVictoryPointsKey = "PendingVictoryPoints";
        private const string UnclaimedChallengeInstanceIdKey = "UnclaimedChallengeInstanceId";

        private const string RewardsJsonKey = "Rewards";
        private const string VictoryPointsJsonKey = "VictoryPoints";

        private readonly GameSparksAuthenticator _authenticator;
        private readonly TournamentController _tournamentController;
        private readonly List<Reward> _pendingLeagueRewards;
        private readonly List<Reward> _pendingTournamentRewards;
        private int _pendingVictoryPoints;

        /// <summary>
        /// The ended tournament whose rewards wait on the server, or null.
        /// </summary>
        private string _unclaimedChallengeInstanceId;

        public TournamentRewardsController(Dictionary<string, object> storage, GameSparksAuthenticator authenticator, TournamentController tournamentController)
        {
            _authenticator = authenticator;
            _tournamentController = tournamentController;
            HighestAwardedLeague = DictionaryField.Get(storage, 0, HighestAwardedLeagueKey);
            _pendingLeagueRewards = Reward.DeserializeRewardsList(storage, PendingLeagueRewardsKey);
            _pendingTournamentRewards = Reward.DeserializeRewardsList(storage, PendingTournamentRewardsKey);
            _pendingVictoryPoints = DictionaryField.Get(storage, 0, PendingVictoryPointsKey);
            _unclaimedChallengeInstanceId = DictionaryField.Get<string>(storage, null, UnclaimedChallengeInstanceIdKey);
        }

        /// <summary>
        /// Fired when HasPendingRewards changes.
        /// </summary>
        public event Action PendingRewardsChangedEvent;

        /// <summary>
        /// Index of the league the player is awarded up to: the rewards of every league below it
        /// were handed out.
        /// </summary>
        public int HighestAwardedLeague { get; private set; }

        /// <summary>
        /// An ended tournament has rewards to claim from the server.
        /// </summary>
        public bool HasPendingRewards
        {
            get { return !string.IsNullOrEmpty(_unclaimedChallengeInstanceId); }
        }

        /// <summary>
        /// Claims the rewards of the ended tournament; on success they are pending here until
        /// applied, and HasPendingRewards turns false.
        /// </summary>
        public void ClaimRewards(Action<Result> callback)
        {
            if (!HasPendingRewards)
            {
                EventTools.Fire(callback, new Result(GSError.Other));
                return;
            }
            if (!_authenticator.IsLoggedIn)
            {
                EventTools.Fire(callback, new Result(GSError.NotLoggedIn));
                return;
            }
            if (!GS.Available)
            {
                EventTools.Fire(callback, new Result(GSError.NoConnection));
                return;
            }
            string challengeInstanceId = _unclaimedChallengeInstanceId;
            _authenticator.TryAuthenticated(() =>
            {
                new LogChallengeEventRequest_TournamentClaimRewards()
                    .SetMaxResponseTimeInSeconds(RequestTimeoutSeconds)
                    .SetMaxQueueTimeInSeconds(RequestTimeoutSeconds)
                    .SetChallengeInstanceId(challengeInstanceId)
                    .Send(response =>
                    {
                        Result result = FormulateResult(response);
                        if (result.Success)
                        {
                            GSData scriptData = response.ScriptData ?? new GSData();
                            GSData rewards = scriptData.GetGSData(RewardsJsonKey);
                            if (rewards != null)
                            {
                                _pendingTournamentRewards.AddRange(League.GSDataToRewards(rewards));
                            }
                            _pendingVictoryPoints += scriptData.GetInt(VictoryPointsJsonKey) ?? 0;
                            if (_unclaimedChallengeInstanceId == challengeInstanceId)
                            {
                                SetUnclaimedRewards(null);
                            }
                        }
                        else
                        {
                            LogErrors(response);
                        }
                        EventTools.Fire(callback, result);
                    });
            });
        }

        /// <summary>
        /// The claimed tournament rewards waiting to be applied, and the victory points won with
        /// them, which are only shown.
        /// </summary>
        public KeyValuePair<List<Reward>, int> StartAwardingTournamentRewards()
        {
            var rewards = new KeyValuePair<List<Reward>, int>(new List<Reward>(_pendingTournamentRewards), _pendingVictoryPoints);
            _pendingVictoryPoints = 0;
            return rewards;
        }

        /// <summary>
        /// Makes the rewards of the league at leagueIndex pending and marks the leagues up to it
        /// awarded. A league already awarded is not awarded again.
        /// </summary>
        public void StartAwardingLeagueRewards(int leagueIndex)
        {
            Tournament tournament = _tournamentController.CurrentTournament;
            if (tournament == null || leagueIndex < HighestAwardedLeague || leagueIndex >= tournament.Leagues.Count)
            {
                return;
            }
            _pendingLeagueRewards.AddRange(tournament.Leagues[leagueIndex].Rewards);
            HighestAwardedLeague = leagueIndex + 1;
        }

        /// <returns>The diamonds added.</returns>
        public int ApplyPendingDiamondLeagueRewards()
        {
            return ApplyAll<DiamondReward>(_pendingLeagueRewards, reward => reward.Amount);
        }

        /// <returns>The coins added.</returns>
        public int ApplyPendingCoinTournamentRewards()
        {
            return ApplyAll<CoinReward>(_pendingTournamentRewards, reward => reward.Amount);
        }

        /// <returns>The diamonds added.</returns>
        public int ApplyPendingDiamondTournamentRewards()
        {
            return ApplyAll<DiamondReward>(_pendingTournamentRewards, reward => reward.Amount);
        }

        /// <summary>
        /// Opens one pending pack of that type into the player's cards.
        /// </summary>
        /// <returns>The opened pack, or null when none of that type is pending.</returns>
        public CardPack ApplyPendingCardPackTournamentReward(CardPackType packType)
        {
            return ApplyPendingCardPack(_pendingTournamentRewards, packType);
        }

        /// <summary>
        /// Opens one pending league pack of that type into the player's cards.
        /// </summary>
        /// <returns>The opened pack, or null when none of that type is pending.</returns>
        public CardPack ApplyPendingCardPackLeagueReward(CardPackType packType)
        {
            return ApplyPendingCardPack(_pendingLeagueRewards, packType);
        }

        /// <summary>
        /// Adds every pending reward of that card to the player's cards.
        /// </summary>
        public void ApplyPendingCardTournamentReward(string cardName)
        {
            ApplyAll<CardReward>(_pendingTournamentRewards, reward => reward.Name == cardName ? reward.Amount : 0, reward => reward.Name == cardName);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, HighestAwardedLeagueKey, HighestAwardedLeague);
            storage[PendingLeagueRewardsKey] = Reward.SerializeRewardsList(_pendingLeagueRewards);
            storage[PendingTournamentRewardsKey] = Reward.SerializeRewardsList(_pendingTournamentRewards);
            DictionaryField.Set(storage, PendingVictoryPointsKey, _pendingVictoryPoints);
            if (_unclaimedChallengeInstanceId != null)
            {
                DictionaryField.Set(storage, UnclaimedChallengeInstanceIdKey, _unclaimedChallengeInstanceId);
            }
            return storage;
        }

        /// <summary>
        /// A new tournament starts with no league awarded.
        /// </summary>
        internal void ResetLeagues()
        {
            HighestAwardedLeague = 0;
        }

        internal void SetUnclaimedRewards(string challengeInstanceId)
        {
            bool hadPendingRewards = HasPendingRewards;
            _unclaimedChallengeInstanceId = string.IsNullOrEmpty(challengeInstanceId) ? null : challengeInstanceId;
            if (hadPendingRewards != HasPendingRewards)
            {
                EventTools.Fire(PendingRewardsChangedEvent);
            }
        }

        /// <summary>
        /// Applies and removes the first pending pack of that type. The pack's cards are added
        /// without the pack-opened event: the caller shows the pack view over the tournament tab
        /// itself, where the event would switch Main to the pack view and away from the tab.
        /// </summary>
        private static CardPack ApplyPendingCardPack(List<Reward> pending, CardPackType packType)
        {
            CardPackReward found = (CardPackReward)pending.Find(reward => reward is CardPackReward && ((CardPackReward)reward).PackType == packType);
            if (found == null)
            {
                return null;
            }
            pending.Remove(found);
            found.CreatePack();
            found.CreatedPack.Apply();
            return found.CreatedPack;
        }

        /// <summary>
        /// Applies and removes every pending reward of type T that matches.
        /// </summary>
        /// <returns>The sum of amount over the applied rewards.</returns>
        private static int ApplyAll<T>(List<Reward> pending, Func<T, int> amount, Func<T, bool> filter = null) where T : Reward
        {
            int total = 0;
            List<Reward> applied = pending.FindAll(reward => reward is T && (filter == null || filter((T)reward)));
            foreach (Reward reward in applied)
            {
                pending.Remove(reward);
                reward.Apply();
                total += amount((T)reward);
            }
            return total;
        }
    }
}
