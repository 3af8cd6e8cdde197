/*
 * Runs tournament and reward flows against a game server that is reset after each test: opening
 * post-match chests, entering a tournament and winning a match, the league list after a tournament
 * with fewer leagues, and card rewards by rarity. Server calls report through callbacks, so Run
 * and WinMatch pair each call with a short engine run that delivers the answer. Register signs the
 * player up once the connection is ready. Tests that need scenes delete the root controller, mark
 * the battle tutorials done and start main themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks;
using GameSparks.Core;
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
            // The first chest is free, the second costs 20 diamonds: two taps, the opening tap, then one to take the reward;
            // a titanium pack takes a tap for each of its cards as well.
            foreach (var chest in new[] { chests[0], chests[1] })
            {
                // Diamonds spent are read before each chest so that the opening cost can be
                // measured.
                long spent = RootController.Instance.GameStats.DiamondsSpent;
                chest.OnPointerClick(null);
                // Up to 60 taps, half a second apart, are tried before giving up. When a pack view
                // appears, it is opened and continued in the same round.
                for (int tap = 0; tap < 60 && !chest.WasOpened; tap++)
                {
                    EngineLoop.RunSeconds(0.5f);
                    TestGame.Press(rewards, "OnScreenClicked");
                    CardPackView packView = UnityEngine.Object.FindObjectOfType<CardPackView>();
                    if (packView != null)
                    {
                        TestGame.Press(packView, "OnPackClicked");
                        TestGame.Press(packView, "continueButton");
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
            Register();
            int changes = 0;
            // Counts every change the controller reports during the test.
            Tournaments.TournamentChangedEvent += () => changes++;

            Assert.True(Run(Tournaments.FetchTournament).Success);
            Tournament tournament = Tournaments.CurrentTournament;
            Assert.True(Tournaments.StateAvailable);
            Assert.False(tournament.Entered);
            Assert.Equal(100, tournament.EntryCostCoins);
            Assert.Equal(new[] { 0, 60, 150, 300 }, tournament.Leagues.ConvertAll(l => l.MinimumTrophies));

            // Short of the entry coins: refused, and nothing is entered on the server either.
            Player.AddCoins(1000);
            // Spending all but 99 coins leaves exactly 99, one short of the 100-coin entry cost.
            Player.SpendCoins((int)Player.Coins - 99);
            Assert.False(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            Assert.True(Run(Tournaments.FetchTournament).Success);
            Assert.False(Tournaments.CurrentTournament.Entered);

            Player.AddCoins(1);
            // With 100 coins the entry goes through.
            Assert.True(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            Assert.True(Tournaments.CurrentTournament.Entered);
            // JoinTournamentAlert spends the coins after the entry succeeded; the controller does not.
            Assert.Equal(100, Player.Coins);

            OnlinePlayer opponent = WinMatch();
            Assert.Equal("Brom", opponent.Name);
            // A win against this opponent is worth 30 trophies.
            Assert.Equal(30, opponent.TrophiesDeltaWin);
            Assert.NotNull(opponent.RewardProperties);
            Assert.Equal(30, Tournaments.CurrentTournament.Trophies);
            // The win shows both in the tournament and in the player's online profile.
            Assert.Equal(30, OnlinePlayer.CreateFromPlayer(Player).Trophies);
            // Four changes are reported across the test's server calls.
            Assert.Equal(4, changes);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheTabListsOnlyTheLeaguesAndPacksOfALaterTournamentWithFewerLeagues()
        {
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            Register();
            // Reads the presenter's private leagueList field, whose children are the leagues shown
            // in the tab.
            Transform list = Host.Scenes.GetField<Transform>(UnityEngine.Object.FindObjectOfType<LeaguesPresenter>(), "leagueList");
            foreach (int leagues in new[] { 4, 3 })
            {
                // The server is set to this many leagues and the current tournament ends before
                // the view is shown again. The second round has fewer leagues, so any rows left
                // over from the first would be counted.
                TournamentEvents.LeagueCount = leagues;
                TournamentEvents.EndTournament();
                TabBarController.Instance.ShowView("PvpView");
                EngineLoop.RunSeconds(1.0f);
                // Each league but the lowest gives a pack.
                Assert.Equal(leagues, list.childCount);
                Assert.Equal(leagues - 1, list.Cast<Transform>().Sum(league => league.Find("cardPackList").childCount));
                // Leaving for the campaign lets the PVP view be shown anew in the next round.
                TabBarController.Instance.ShowView("CampaignView");
                EngineLoop.RunSeconds(1.0f);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void CardRewardsGoDownARarityAtATimeAndAreFewerWhenTheUnlockedCardsRunOut()
        {
            // Epic is always chosen and rare never, so every card after the unlocked epic comes
            // from stepping down a rarity.
            var chances = new Dictionary<string, object> { { "Epic", 1 }, { "Rare", 0 } };
            var rewards = new BattleRewardProperties(new GSData(new Dictionary<string, object>
            {
                { "MinimumCoinReward", 10 }, { "MaximumCoinReward", 30 }, { "Chances", chances }
            }));
            // The first territory unlocks one epic and two rare cards.
            List<string> cards = rewards.GetRandomCardRewards(4).ConvertAll(card => card.BaseKey);
            // Four cards were requested but only three are unlocked, so three come back; sorting
            // removes the random order.
            Assert.Equal(new[] { "knight", "mystic", "sorceress" }, cards.OrderBy(name => name));
        }

        /// <summary>Retrieves a match, starts it and reports it won; returns its opponent.</summary>
        private static OnlinePlayer WinMatch()
        {
            Assert.True(Run(cb => Tournaments.RetrieveMatch(Player, cb)).Success);
            // StartMatch takes the retrieved match, so none is left available afterwards.
            Assert.True(Tournaments.HasMatchAvailable);
            OnlinePlayer opponent = Tournaments.StartMatch();
            Assert.False(Tournaments.HasMatchAvailable);
            Assert.True(Run(cb => Tournaments.WinMatch(Player, opponent, cb)).Success);
            return opponent;
        }

        /// <summary>Registers the player.</summary>
        private static void Register()
        {
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            // The error starts at a failure value, so a callback that never arrives fails the
            // check.
            GSError error = GSError.Other;
            forever.Authenticator.Register("Ann", "ann", "secret", r => error = r.Error);
            // A tenth of a second of engine time delivers the registration answer.
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, error);
        }

        private static GameSparksControllerBase.Result Run(Action<Action<GameSparksControllerBase.Result>> call)
        {
            GameSparksControllerBase.Result result = null;
            // The callback only stores the result; the engine run that follows lets the server's
            // answer arrive.
            call(r => result = r);
            EngineLoop.RunSeconds(0.1f);
            // A null result means no answer came during the run.
            Assert.NotNull(result);
            return result;
        }
    }
}
