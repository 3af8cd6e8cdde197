using System;
using System.Collections.Generic;
using System.IO;
using GameSparks;
using GameSparks.Server;
using IXBERO.AlertSystem;
using IXBERO.Storage;
using MELROREN;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.UI;
using MELROREN.Webservice;
using Services.Web;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs a player does from Main, started as the host starts the game.
    /// </summary>
    public class MainSceneTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "main-tests-" + Guid.NewGuid().ToString("N"));

        public MainSceneTests()
        {
            EngineLoop.Reset();
            RootController.Delete();
            WebServer.Reset();
            GameServer.Reset();
            Application.persistentDataPath = _folder;
            TestGame.SaveBattleTutorialsFinished();
            Host.Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 20.0f));
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            WebServer.Reset();
            GameServer.Reset();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void ATournamentsLeagueAndEndRewardsAreGivenAndThePlayerIsBackOnTheTournamentTab()
        {
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            TournamentController tournaments = RootController.Instance.GameSparksControllerGame.TournamentController;
            Player player = RootController.Instance.Player;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            forever.Authenticator.Register("Ann", "ann", "secret", r => { });
            EngineLoop.RunSeconds(0.1f);
            tournaments.FetchTournament(r => { });
            EngineLoop.RunSeconds(0.1f);
            tournaments.EnterTournament(player, r => { });
            EngineLoop.RunSeconds(0.1f);
            for (int i = 0; i < 2; i++)
            {
                tournaments.RetrieveMatch(player, r => { });
                EngineLoop.RunSeconds(0.1f);
                tournaments.WinMatch(player, tournaments.StartMatch(), r => { });
                EngineLoop.RunSeconds(0.1f);
            }
            Assert.Equal(1, tournaments.CurrentTournament.League);
            long diamonds = player.Diamonds;

            // Leagues 0 and 1 are finished on the tab: their diamonds, then league 1's pack.
            TabBarController.Instance.ShowView("PvpView");
            Assert.True(EngineLoop.RunUntil(() => tournaments.RewardsController.HighestAwardedLeague == 1 && TabBarController.Instance.CanvasGroup.blocksRaycasts, 20.0f));
            Assert.Equal(diamonds + 5, player.Diamonds);

            // The tournament ends; back on the tab, its end rewards are claimed and given.
            TournamentEvents.EndTournament();
            TabBarController.Instance.ShowView("CampaignView");
            EngineLoop.RunSeconds(1.0f);
            TabBarController.Instance.ShowView("PvpView");
            TournamentRewardsAlert alert = AlertController.Instance.GetAlert<TournamentRewardsAlert>();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 20.0f));
            long coins = player.Coins;
            alert.OnContinueClicked();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Hidden, 20.0f));
            Assert.Equal(coins + 250, player.Coins);
            Assert.Equal(diamonds + 10, player.Diamonds);
            Assert.IsType<PvpViewController>(NavigationController.Instance.CurrentView);
            Assert.Equal(ViewStatus.Shown, NavigationController.Instance.CurrentView.ViewStatus);
            Assert.True(TabBarController.Instance.CanvasGroup.blocksRaycasts);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
