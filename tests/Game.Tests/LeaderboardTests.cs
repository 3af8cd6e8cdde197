/*
 * Tests the social view's leaderboards against a test GameServer that is reset before and after
 * each test. Several accounts are registered on one device, and each enters the tournament and
 * wins a set number of matches. The top board and the board around the player are then read
 * through their LeaderboardEntryPresenter rows. Run turns a callback-style server call into a
 * returned result after a tenth of a second of engine time. EnterAndWin chains registration,
 * coins, fetch, entry and the wins through Run.
 */
using System;
using System.Linq;
using GameSparks;
using GameSparks.Server;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LeaderboardTests : IDisposable
    {
        /// <summary>
        /// Created for each test instance before the constructor body resets the server.
        /// </summary>
        private readonly TestGame _game = new TestGame();

        public LeaderboardTests()
        {
            GameServer.Reset();
        }

        private static Player Player
        {
            get { return RootController.Instance.Player; }
        }

        private static GameSparksControllerForever Forever
        {
            get { return RootController.Instance.GameSparksControllerForever; }
        }

        private static TournamentController Tournaments
        {
            // Tournaments come from the game controller, while authentication comes from the
            // forever controller.
            get { return RootController.Instance.GameSparksControllerGame.TournamentController; }
        }

        public void Dispose()
        {
            _game.Dispose();
            GameServer.Reset();
        }

        [Fact]
        public void TheCommunityViewsTopBoardShowsAGuestThePlayersTheOthersAskToLogInAndRankAroundThePlayerOnceLoggedIn()
        {
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            Assert.True(EngineLoop.RunUntil(() => Forever.HasInitializedConnection, 1.0f));
            // Bob enters with a one-card deck, Cid with the deck the game starts with.
            BattleDeck startDeck = new BattleDeck(Player.ActiveBattleDeck);
            // The first card missing from the starting deck, so the one-card deck differs from
            // every other deck in the test.
            string bobsCard = CardProperties.AllCardNames.First(n => startDeck.All(c => c.Name != n));
            Player.AddCard(bobsCard, CardFoundSource.Shop, 1);
            // The active deck is emptied and refilled in place, so later reads see the same list
            // object.
            Player.ActiveBattleDeck.Clear();
            Player.ActiveBattleDeck.Add(Player.GetCardByName(bobsCard));
            EnterAndWin("Bob", 2);
            Player.ActiveBattleDeck.Clear();
            Player.ActiveBattleDeck.AddRange(startDeck);
            EnterAndWin("Cid", 0);
            // Logging out the last account leaves the social view to open as a guest.
            Forever.Authenticator.Logout();

            // A guest sees the top players; the board around the player asks to log in, and its
            // button opens the log-in alert.
            TabBarController.Instance.ShowView("SocialView");
            EngineLoop.RunSeconds(1.0f);
            Transform boards = NavigationController.Instance.GetViewOfType<ALDEFENViewController>().transform.Find("Leaderboards");
            Assert.Equal(new[] { "Bob", "Cid" }, boards.Find("Top").GetComponentsInChildren<LeaderboardEntryPresenter>().Select(r => r.PlayerName));
            boards.Find("Tabs/AroundMeTab").GetComponent<Button>().onClick.Invoke();
            GameObject prompt = boards.Find("AroundMe/pleaseLogInText").gameObject;
            Assert.True(prompt.activeInHierarchy);
            prompt.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(AlertStatus.Shown, AlertController.Instance.GetAlert<ALDEFENLoginAlert>().Status);

            // Logged in, the top board ranks the players.
            EnterAndWin("Ann", 1);
            // Registering inside EnterAndWin also logs in, which hides the log-in prompt.
            Assert.False(prompt.activeInHierarchy);
            boards.Find("Tabs/TopTab").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            LeaderboardEntryPresenter[] rows = boards.Find("Top").GetComponentsInChildren<LeaderboardEntryPresenter>();
            Assert.Equal(new[] { "Bob", "Ann", "Cid" }, rows.Select(r => r.PlayerName));
            // One win places the third account between the account with two wins and the one with
            // none.
            Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.Rank));

            // The board around the player ranks by trophies, selects the player's row and scrolls to
            // it; Bob's deck comes from the server, Ann's own row shows her local active deck.
            boards.Find("Tabs/AroundMeTab").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            rows = boards.Find("AroundMe").GetComponentsInChildren<LeaderboardEntryPresenter>();
            Assert.Equal(new[] { "Bob", "Ann", "Cid" }, rows.Select(r => r.PlayerName));
            // Each win is worth 30 here: 2, 1 and 0 wins give 60, 30 and 0.
            Assert.Equal(new[] { 60, 30, 0 }, rows.Select(r => r.PrimaryScore));
            Assert.Equal(new[] { false, true, false }, rows.Select(r => r.Selected));
            Assert.Equal(new[] { bobsCard }, rows[0].Deck.Select(c => c.Name));
            // Assert.Same checks that the row holds the very list object of the active deck, not
            // an equal copy.
            Assert.Same(Player.ActiveBattleDeck, rows[1].Deck);
            // 0.5 is the middle of the scroll range, where the selected second row of three sits.
            Assert.Equal(0.5f, boards.Find("AroundMe").GetComponentInChildren<ScrollRect>().verticalNormalizedPosition);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ABoardLeftWhileTheServerIsUnreachableFetchesWhenShownAgainOnceItIsBack()
        {
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            Assert.True(EngineLoop.RunUntil(() => Forever.HasInitializedConnection, 1.0f));
            EnterAndWin("Bob", 0);
            // The connection drops: the top board waits for it, and the player goes to another board.
            GameServer.Online = false;
            // Run only asserts that a result came back, not that the offline fetch succeeded.
            Run(Tournaments.FetchTournament);
            TabBarController.Instance.ShowView("SocialView");
            EngineLoop.RunSeconds(1.0f);
            Transform boards = NavigationController.Instance.GetViewOfType<ALDEFENViewController>().transform.Find("Leaderboards");
            boards.Find("Tabs/AroundMeTab").GetComponent<Button>().onClick.Invoke();
            GameServer.Online = true;
            // Six seconds pass with the server back online while the other board is shown; the top
            // board is checked only after its tab is tapped again.
            EngineLoop.RunSeconds(6.0f);

            boards.Find("Tabs/TopTab").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "Bob" }, boards.Find("Top").GetComponentsInChildren<LeaderboardEntryPresenter>().Select(r => r.PlayerName));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Registers a new player, enters the tournament with it and wins matches.</summary>
        private static void EnterAndWin(string name, int wins)
        {
            RegisterAndLogIn(name);
            Player.AddCoins(100);
            Assert.True(Run(Tournaments.FetchTournament).Success);
            Assert.True(Run(cb => Tournaments.EnterTournament(Player, cb)).Success);
            for (int i = 0; i < wins; i++)
            {
                // Each win needs a match retrieved first; StartMatch gives the opponent that
                // WinMatch then reports against.
                Assert.True(Run(cb => Tournaments.RetrieveMatch(Player, cb)).Success);
                OnlinePlayer opponent = Tournaments.StartMatch();
                Assert.True(Run(cb => Tournaments.WinMatch(Player, opponent, cb)).Success);
            }
        }

        private static void RegisterAndLogIn(string name)
        {
            GSError error = GSError.Other;
            // The login name is the display name in lower case, so distinct display names give
            // distinct logins.
            Forever.Authenticator.Register(name, name.ToLowerInvariant(), "secret", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, error);
        }

        private static GameSparksControllerBase.Result Run(Action<Action<GameSparksControllerBase.Result>> call)
        {
            // Stays null until the callback runs, so NotNull fails if the call did not answer
            // within the tenth of a second.
            GameSparksControllerBase.Result result = null;
            call(r => result = r);
            EngineLoop.RunSeconds(0.1f);
            Assert.NotNull(result);
            return result;
        }
    }
}
