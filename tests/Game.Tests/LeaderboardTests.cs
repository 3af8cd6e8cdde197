using System;
using System.Collections.Generic;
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
            get { return RootController.Instance.GameSparksControllerGame.TournamentController; }
        }

        public void Dispose()
        {
            _game.Dispose();
            GameServer.Reset();
        }

        [Fact]
        public void TheAroundMeBoardRanksPlayersByTrophiesAndShowsTheOwnDeck()
        {
            Assert.True(EngineLoop.RunUntil(() => Forever.HasInitializedConnection, 1.0f));
            // Bob enters with a one-card deck, the others with the deck the game starts with.
            BattleDeck startDeck = new BattleDeck(Player.ActiveBattleDeck);
            string bobsCard = CardProperties.AllCardNames.First(n => startDeck.All(c => c.Name != n));
            Player.AddCard(bobsCard, CardFoundSource.Shop, 1);
            Player.ActiveBattleDeck.Clear();
            Player.ActiveBattleDeck.Add(Player.GetCardByName(bobsCard));
            EnterAndWin("Bob", 2);
            Player.ActiveBattleDeck.Clear();
            Player.ActiveBattleDeck.AddRange(startDeck);
            EnterAndWin("Cid", 0);
            EnterAndWin("Ann", 1);

            GameObject prefab = new GameObject("EntryPrefab");
            prefab.SetActive(false);
            LeaderboardEntryPresenter presenter = prefab.AddComponent<LeaderboardEntryPresenter>();
            Host.Scenes.SetField(presenter, "selectedUnderlay", new GameObject("Selected"));
            Host.Scenes.SetField(presenter, "logInHint", new GameObject("LogIn"));
            Host.Scenes.SetField(presenter, "rankLabel", new GameObject("Rank").AddComponent<TMPro.TextMeshProUGUI>());
            Host.Scenes.SetField(presenter, "playerNameLabel", new GameObject("Name").AddComponent<TMPro.TextMeshProUGUI>());
            Host.Scenes.SetField(presenter, "scoreLabel", new GameObject("Score").AddComponent<TMPro.TextMeshProUGUI>());

            GameObject viewObject = new GameObject("Leaderboard");
            viewObject.SetActive(false);
            TopLeaderboardView view = viewObject.AddComponent<TopLeaderboardView>();
            GameObject content = new GameObject("Content");
            content.transform.SetParent(viewObject.transform);
            ScrollRect scrollRect = viewObject.AddComponent<ScrollRect>();
            Host.Scenes.SetField(view, "aroundMe", true);
            Host.Scenes.SetField(view, "entryCount", 2);
            Host.Scenes.SetField(view, "entryPresenterPrefab", prefab);
            Host.Scenes.SetField(view, "scrollRect", scrollRect);
            Host.Scenes.SetField(view, "content", content.transform);

            view.ShowContent(true);
            EngineLoop.RunSeconds(0.2f);

            // Two rows around Ann, second of three: Bob above her, Cid left out.
            List<LeaderboardEntryPresenter> rows = content.GetComponentsInChildren<LeaderboardEntryPresenter>()
                .Where(r => r.gameObject.activeSelf).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "Bob", "Ann" }, rows.Select(r => r.PlayerName));
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Rank));
            Assert.Equal(new[] { 60, 30 }, rows.Select(r => r.PrimaryScore));
            Assert.Equal(new[] { false, true }, rows.Select(r => r.Selected));
            // Bob's deck comes from the server; Ann's own row shows her local active deck.
            Assert.Equal(new[] { bobsCard }, rows[0].Deck.Select(c => c.Name));
            Assert.Same(Player.ActiveBattleDeck, rows[1].Deck);
            // Ann's row is the last of two, so the list scrolls to the bottom.
            Assert.Equal(0f, scrollRect.verticalNormalizedPosition);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheCommunityViewsTopBoardShowsAGuestThePlayersAndTheOthersAskToLogIn()
        {
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            Assert.True(EngineLoop.RunUntil(() => Forever.HasInitializedConnection, 1.0f));
            EnterAndWin("Bob", 2);
            Forever.Authenticator.Logout();

            // A guest sees the top players; the board around the player asks to log in, and its
            // button opens the log-in alert.
            TabBarController.Instance.ShowView("SocialView");
            EngineLoop.RunSeconds(1.0f);
            Transform boards = NavigationController.Instance.GetViewOfType<ALDEFENViewController>().transform.Find("Leaderboards");
            Assert.Equal(new[] { "Bob" }, boards.Find("Top").GetComponentsInChildren<LeaderboardEntryPresenter>().Select(r => r.PlayerName));
            boards.Find("Tabs/AroundMeTab").GetComponent<Button>().onClick.Invoke();
            GameObject prompt = boards.Find("AroundMe/pleaseLogInText").gameObject;
            Assert.True(prompt.activeInHierarchy);
            prompt.GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(AlertStatus.Shown, AlertController.Instance.GetAlert<ALDEFENLoginAlert>().Status);

            // Logged in, the top board ranks the players.
            EnterAndWin("Ann", 1);
            Assert.False(prompt.activeInHierarchy);
            boards.Find("Tabs/TopTab").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            LeaderboardEntryPresenter[] rows = boards.Find("Top").GetComponentsInChildren<LeaderboardEntryPresenter>();
            Assert.Equal(new[] { "Bob", "Ann" }, rows.Select(r => r.PlayerName));
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Rank));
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
                Assert.True(Run(cb => Tournaments.RetrieveMatch(Player, cb)).Success);
                OnlinePlayer opponent = Tournaments.StartMatch();
                Assert.True(Run(cb => Tournaments.WinMatch(Player, opponent, cb)).Success);
            }
        }

        private static void RegisterAndLogIn(string name)
        {
            GSError error = GSError.Other;
            Forever.Authenticator.Register(name, name.ToLowerInvariant(), "secret", r => error = r.Error);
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
