using System;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Server;
using MELROREN;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.RewardsScreen;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class TournamentTests : IDisposable
    {
        private readonly TestGame _game = new TestGame();

        public TournamentTests()
        {
            GameServer.Reset();
        }

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        private static TournamentController Tournaments
        {
            get { return RootController.Instance.GameSparksControllerGame.TournamentController; }
        }

        public void Dispose()
        {
            _game.Dispose();
            GameServer.Reset();
        }

        [Fact]
        public void AfterAPvpWinTheChestsOpenForTheirCostsAndDoneLeavesForThePvpScene()
        {
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            RegularLoader.LoadScene(Constants.SCENE_REWARDS, null);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_REWARDS).isLoaded && SceneManager.sceneCount == 1, 20.0f));
            var rewards = UnityEngine.Object.FindObjectOfType<RewardsSceneController>();
            ChestPresenter[] chests = UnityEngine.Object.FindObjectsOfType<ChestPresenter>();
            // The first chest is free, the second costs 20 diamonds: two taps, the opening tap, then one to take the reward.
            foreach (var chest in new[] { chests[0], chests[1] })
            {
                long spent = RootController.Instance.GameStats.DiamondsSpent;
                chest.OnPointerClick(null);
                for (int tap = 0; tap < 20 && !chest.WasOpened; tap++)
                {
                    EngineLoop.RunSeconds(0.5f);
                    TestGame.Press(rewards, "OnScreenClicked");
                    CardPackView packView = UnityEngine.Object.FindObjectOfType<CardPackView>();
                    if (packView != null)
                    {
                        TestGame.Press(packView, "OnPackClicked");
                        TestGame.Press(packView, "OnContinueClicked");
                    }
                }
                Assert.True(chest.WasOpened);
                // A chest's reward may hold diamonds of its own.
                Assert.Equal(chest == chests[0] ? spent : spent + 20, RootController.Instance.GameStats.DiamondsSpent);
                EngineLoop.RunSeconds(2.0f);
            }

            TestGame.Press(rewards, "doneButton");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_PVP).isLoaded && SceneManager.sceneCount == 1, 20.0f));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnEnteredPlayerWinsAMatchAndEarnsTrophies()
        {
            LogIn();
            int changes = 0;
            Tournaments.TournamentChangedEvent += () => changes++;

            Assert.True(Run(Tournaments.FetchTournament).Success);
            Tournament tournament = Tournaments.CurrentTournament;
            Assert.True(Tournaments.StateAvailable);
            Assert.False(tournament.Entered);
            Assert.Equal(100, tournament.EntryCostCoins);
            Assert.Equal(new[] { 0, 60, 150, 300 }, tournament.Leagues.ConvertAll(l => l.MinimumTrophies));

            // Short of the entry coins: refused, and nothing is entered on the server either.
            Player.AddCoins(1000);
            Player.SpendCoins((int)Player.Coins - 99);
            Assert.False(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            Assert.True(Run(Tournaments.FetchTournament).Success);
            Assert.False(Tournaments.CurrentTournament.Entered);

            Player.AddCoins(1);
            Assert.True(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            Assert.True(Tournaments.CurrentTournament.Entered);
            // JoinTournamentAlert spends the coins after the entry succeeded; the controller does not.
            Assert.Equal(100, Player.Coins);

            OnlinePlayer opponent = PlayMatch(true);
            Assert.Equal("Brom", opponent.Name);
            Assert.Equal(30, opponent.TrophiesDeltaWin);
            Assert.NotNull(opponent.RewardProperties);
            Assert.Equal(30, Tournaments.CurrentTournament.Trophies);
            Assert.Equal(30, OnlinePlayer.CreateFromPlayer(Player).Trophies);
            Assert.Equal(4, changes);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LeagueAndEndOfTournamentRewardsAreAppliedOnceAndAMatchCountsOnce()
        {
            LogIn();
            Player.AddCoins(1000);
            Run(Tournaments.FetchTournament);
            Assert.True(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            TournamentRewardsController rewards = Tournaments.RewardsController;

            OnlinePlayer first = PlayMatch(true);
            // A match is reported once.
            Assert.False(Run(cb => Tournaments.WinMatch(Player, first, cb)).Success);
            PlayMatch(true);
            Assert.Equal(60, Tournaments.CurrentTournament.Trophies);
            Assert.Equal(1, Tournaments.CurrentTournament.League);
            Assert.Equal(0, rewards.HighestAwardedLeague);

            // Leaving league 0 makes its rewards pending; they are applied once.
            long diamonds = Player.Diamonds;
            rewards.StartAwardingLeagueRewards(0);
            Assert.Equal(1, rewards.HighestAwardedLeague);
            Assert.Equal(5, rewards.ApplyPendingDiamondLeagueRewards());
            Assert.Equal(0, rewards.ApplyPendingDiamondLeagueRewards());
            rewards.StartAwardingLeagueRewards(0);
            Assert.Equal(0, rewards.ApplyPendingDiamondLeagueRewards());
            Assert.Equal(diamonds + 5, Player.Diamonds);

            // A loss costs trophies.
            PlayMatch(false);
            Assert.Equal(50, Tournaments.CurrentTournament.Trophies);

            // The tournament ends in league 0: its end rewards wait to be claimed.
            int pendingChanges = 0;
            rewards.PendingRewardsChangedEvent += () => pendingChanges++;
            TournamentEvents.EndTournament();
            Assert.False(rewards.HasPendingRewards);
            Run(Tournaments.FetchTournament);
            Assert.True(rewards.HasPendingRewards);
            Assert.False(Tournaments.CurrentTournament.Entered);
            Assert.Equal(0, rewards.HighestAwardedLeague);

            Assert.True(Run(rewards.ClaimRewards).Success);
            Assert.False(rewards.HasPendingRewards);
            Assert.Equal(2, pendingChanges);

            // Claimed rewards are kept with the game until applied.
            _game.Restart();
            rewards = Tournaments.RewardsController;
            long coins = Player.Coins;
            KeyValuePair<List<Reward>, int> awarded = rewards.StartAwardingTournamentRewards();
            Assert.Equal(1, awarded.Value);
            Assert.Equal(100, awarded.Key.TotalCoinReward());
            Assert.Equal(100, rewards.ApplyPendingCoinTournamentRewards());
            Assert.Equal(0, rewards.ApplyPendingCoinTournamentRewards());
            Assert.Equal(coins + 100, Player.Coins);

            // Claimed once only.
            LogIn("ann");
            Run(Tournaments.FetchTournament);
            Assert.False(rewards.HasPendingRewards);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Retrieves a match, starts it and reports it; returns its opponent.</summary>
        private static OnlinePlayer PlayMatch(bool won)
        {
            Assert.True(Run(cb => Tournaments.RetrieveMatch(Player, cb)).Success);
            Assert.True(Tournaments.HasMatchAvailable);
            OnlinePlayer opponent = Tournaments.StartMatch();
            Assert.False(Tournaments.HasMatchAvailable);
            if (won)
            {
                Assert.True(Run(cb => Tournaments.WinMatch(Player, opponent, cb)).Success);
            }
            else
            {
                Assert.True(Run(cb => Tournaments.LoseMatch(Player, opponent, cb)).Success);
            }
            return opponent;
        }

        /// <summary>Registers the player the first time, logs in as it afterwards.</summary>
        private static void LogIn(string existing = null)
        {
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            GSError error = GSError.Other;
            if (existing == null)
            {
                forever.Authenticator.Register("Ann", "ann", "secret", r => error = r.Error);
            }
            else if (!forever.Authenticator.IsLoggedIn)
            {
                forever.Authenticator.Login(existing, "secret", r => error = r.Error);
            }
            else
            {
                error = GSError.None;
            }
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, error);
        }

        private static GameSparksControllerBase.Result Run(Action<Action<GameSparksControllerBase.Result>> call)
        {
            GameSparksControllerBase.Result result = null;
            call(r => result = r);
            EngineLoop.RunSeconds(0.1f);
            Assert.NotNull(result);
            return result;
        }
    }
}
