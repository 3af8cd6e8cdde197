/*
 * Starts the whole app as the host does, using a fresh temporary data folder for each test, and
 * checks where the start lands. The cases are: the main scene with a new or reloaded player, the
 * locked scene after a past lock date, an update prompt that holds the loading, every main tab,
 * and a restart that saves and restores. StartUntil tears down the engine loop and root controller
 * before each start, so repeated starts in one test act like relaunches that share only the saved
 * data. StartWith points the resources at an edited copy of the game data, and Dispose restores
 * the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.Controller;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start as the host runs it: splash, intro, the splash loader, then the first scene.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so saves from other tests never carry over.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Kept so the shipped resources can be restored, since StartWith redirects them.
        /// </summary>
        private readonly string _resources = Resources.RootPath;

        public StartTests()
        {
            Application.persistentDataPath = _folder;
            // This comes after the data path is set, so the finished tutorials are recorded in
            // this test's folder.
            TestGame.SaveBattleTutorialsFinished();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            Resources.RootPath = _resources;
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>Quits whatever runs and starts the app anew, until the scene is up.</summary>
        private static void StartUntil(string scene)
        {
            EngineLoop.Reset();
            RootController.Delete();
            Host.Scenes.Start();
            // Requiring a single loaded scene waits until the earlier scenes have been unloaded as
            // well.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(scene).isLoaded && SceneManager.sceneCount == 1, 20.0f));
        }

        [Fact]
        public void ANewPlayerIsMadeFromTheDataSavedAndLoadedBackAtTheNextStart()
        {
            StartUntil(Constants.SCENE_MAIN);
            var player = RootController.Instance.Player;
            Assert.Equal(200, player.Coins);
            Assert.Equal(20, player.Diamonds);
            Assert.Equal(1, player.Level);
            // The main scene's entry point deals a new player the default deck and shows the campaign.
            var defaultDeck = player.PlayerProperties.DefaultDeckCardNames;
            List<string> deck = player.ActiveBattleDeck.ConvertAll(card => card.Name);
            Assert.Equal(Constants.NumCardsPerDeck, defaultDeck.Count);
            // Compared as sets, because the dealt deck holds the default names in an order of its
            // own.
            Assert.Equal(new HashSet<string>(defaultDeck), new HashSet<string>(deck));
            Assert.IsType<CampaignViewController>(NavigationController.Instance.CurrentView);
            Assert.Equal(ViewStatus.Shown, NavigationController.Instance.CurrentView.ViewStatus);
            Assert.Empty(EngineLoop.Exceptions);
            // These changes are expected back after the next start, which reads them from the
            // save.
            player.AddCoins(50);
            player.OnPvpBattleEnded(true);

            StartUntil(Constants.SCENE_MAIN);
            player = RootController.Instance.Player;
            // 200 plus the 50 coins added before the relaunch.
            Assert.Equal(250, player.Coins);
            Assert.Equal(1, player.PvpBattlesWon);
            // Read back in its saved order: a deck dealt again would come in another order.
            Assert.Equal(deck, player.ActiveBattleDeck.ConvertAll(card => card.Name));
            Assert.IsType<CampaignViewController>(NavigationController.Instance.CurrentView);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void APastLockDateForTheRunningVersionLocksTheGameAndTheLockIsRemembered()
        {
            // A lock date still in the future lets the start reach main; one already past sends it
            // to the locked scene with its message.
            StartWithLockDate("01/01/2100 0:00");
            StartUntil(Constants.SCENE_MAIN);

            StartWithLockDate("01/01/2020 0:00");
            StartUntil(Constants.SCENE_LOCKED_GAME);
            Assert.Equal("This version of Calrofen can no longer be played. Thank you for playing!", UnityEngine.Object.FindObjectOfType<LockedGameViewController>().GetComponent<Text>().text);

            // Once locked, the install stays locked while the data still lists its version.
            StartWithLockDate("01/01/2100 0:00");
            StartUntil(Constants.SCENE_LOCKED_GAME);
        }

        [Fact]
        public void ANewerVersionIsPromptedBeforeMain()
        {
            // The update prompt holds the loading screen until it is answered.
            StartWith("game.versionLockDates=", "game.newestVersion=9.0.0\ngame.versionLockDates=");
            // Started by hand rather than through StartUntil, because main is not expected until
            // the alert is dismissed.
            EngineLoop.Reset();
            RootController.Delete();
            Host.Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => AlertController.Instance != null && AlertController.Instance.GetAlert<GenericAlert>().Status == AlertStatus.Shown, 20.0f));
            EngineLoop.RunSeconds(3.0f);
            // Three more seconds pass with the alert up, and main has still not loaded.
            Assert.False(SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded);
            AlertController.Instance.GetAlert<GenericAlert>().Hide();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 20.0f));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void EveryTabOfMainShowsItsView()
        {
            StartUntil(Constants.SCENE_MAIN);
            foreach (var tab in new[] { "StoreButton:ShopView", "PvpButton:PvpView", "SocialButton:SocialView", "CampaignButton:CampaignView" })
            {
                // Each entry holds a tab button name and the view name expected after clicking it,
                // separated by a colon.
                string[] buttonAndView = tab.Split(':');
                // Clicks the button under the named tab by invoking its onClick directly, then
                // runs one second so the view can show.
                Array.Find(UnityEngine.Object.FindObjectsOfType<TabBarButton>(), button => button.name == buttonAndView[0]).GetComponentInChildren<Button>().onClick.Invoke();
                EngineLoop.RunSeconds(1.0f);
                Assert.Equal(buttonAndView[1], NavigationController.Instance.CurrentView.ViewName);
                Assert.Equal(ViewStatus.Shown, NavigationController.Instance.CurrentView.ViewStatus);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Game data with a lock date for the version the game checks.</summary>
        private void StartWithLockDate(string date)
        {
            StartWith("game.versionLockDates=", "game.versionLockDates=1.3.9," + date);
        }

        /// <summary>Game data with one text replaced.</summary>
        private void StartWith(string text, string replacement)
        {
            // Each call makes a new GUID-named copy, so several edits in one test never copy onto
            // existing files, which File.Copy would refuse.
            string copy = Path.Combine(_folder, "resources-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(_resources, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(_resources, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string properties = Path.Combine(copy, "properties.txt");
            // Every occurrence of the text is replaced; if the text is absent, the copy stays as
            // shipped.
            File.WriteAllText(properties, File.ReadAllText(properties).Replace(text, replacement));
            // Later loads read game data from the copy until Dispose restores the path.
            Resources.RootPath = copy;
        }

        [Fact]
        public void RestartSavesAndTheNextStartRestoresThePreferencesOfANewGame()
        {
            StartUntil(Constants.SCENE_MAIN);
            // The new-game data is made while music is off, then music is turned on. The restart
            // brings back off, so the preferences are taken when the data is created.
            RootController.Instance.GamePreferences.MusicOn = false;
            var newGame = new NewGameSceneData();
            RootController.Instance.GamePreferences.MusicOn = true;
            RootController.Instance.Player.AddCoins(7);
            RootController first = RootController.Instance;
            bool initialized = false;
            Action onInitialized = () => initialized = true;
            // The initialized event shows that a new root controller was built, not just that main
            // loaded again.
            RootController.RootControllerInitialized += onInitialized;
            try
            {
                RegularLoader.LoadScene(Constants.SCENE_RESTART, newGame);
                Assert.True(EngineLoop.RunUntil(() => initialized && SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 30.0f));
            }
            finally
            {
                RootController.RootControllerInitialized -= onInitialized;
            }

            Assert.NotSame(first, RootController.Instance);
            // 207 is the 200 starting coins plus the 7 added, so the restart saved the player
            // first.
            Assert.Equal(207, RootController.Instance.Player.Coins);
            Assert.False(RootController.Instance.GamePreferences.MusicOn);
            // The restored setting is also written to PlayerPrefs, as 0 for off.
            Assert.Equal(0, PlayerPrefs.GetInt("MusicOn", 1));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
