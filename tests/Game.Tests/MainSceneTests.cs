/*
 * Runs player journeys through the Main scene against test web and game servers. Each test starts
 * from a fresh save folder with the battle tutorials marked finished. The constructor and Dispose
 * both reset the engine loop, the root controller and both servers, so no state from one test
 * reaches the next. Every test drives the game by pressing buttons, sending pointer events and
 * advancing the loop with RunSeconds or RunUntil. Shared helpers fetch server-listed tokens and
 * tap through a card pack view, which several tests use after any reward that opens a pack. Most
 * tests end by asserting that the engine loop recorded no exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameSparks.Server;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.Audio;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.Swiping;
using MELROREN.UI;
using MELROREN.Webservice;
using Services.Web;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Jobs a player does from Main, started as the host starts the game.
    /// </summary>
    public class MainSceneTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new folder name, so saved games written by one test are never
        /// read by another.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "main-tests-" + Guid.NewGuid().ToString("N"));

        public MainSceneTests()
        {
            EngineLoop.Reset();
            RootController.Delete();
            WebServer.Reset();
            GameServer.Reset();
            // The save location is pointed at the folder before the tutorial state is written and
            // Main is started, so both use this test's folder.
            Application.persistentDataPath = _folder;
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            WebServer.Reset();
            GameServer.Reset();
            // The folder exists only if something was saved; the deletion is recursive, so it
            // removes whatever the game wrote inside it.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>Taps through the pack view that comes up, as a player does, until it has left.</summary>
        internal static void TapThroughPack()
        {
            CardPackView view = NavigationController.Instance.GetViewOfType<CardPackView>();
            // The view must reach Shown within 10 seconds, so a view that never appears fails here
            // rather than in the tapping loop.
            Assert.True(EngineLoop.RunUntil(() => view.ViewStatus == ViewStatus.Shown, 10.0f));
            // Each poll presses the pack and then the continue button, and polling stops once the
            // view is Hidden; this gives the view as many taps as it needs within 30 seconds.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                TestGame.Press(view, "OnPackClicked");
                TestGame.Press(view, "continueButton");
                return view.ViewStatus == ViewStatus.Hidden;
            }, 30.0f));
            // A further second lets the view shown after the pack settle before the caller checks
            // it.
            EngineLoop.RunSeconds(1.0f);
        }

        [Fact]
        public void ATapOnTheGiftTextsForumLinkOpensTheForumAndATapBesideItNothing()
        {
            LeaderboardTransitionGiftAlert gift = AlertController.Instance.GetAlert<LeaderboardTransitionGiftAlert>();
            // The gift alert is expected within 2 seconds of Main starting.
            Assert.True(EngineLoop.RunUntil(() => gift.Status == AlertStatus.Shown, 2.0f));
            TextMeshProUGUI text = gift.GetComponentInChildren<TextMeshProUGUI>();
            RectTransform rectTransform = (RectTransform)text.transform;
            // The stand-in lays the characters, tags left out, side by side across the rect.
            string shown = Regex.Replace(text.text, "<[^>]*>", "");
            foreach (string word in new[] { "celebrate", "forum" })
            {
                // Checked before each tap, so that tapping "celebrate" must not have opened the
                // link before "forum" is tapped.
                Assert.NotEqual("https://www.gamestudio.example/calrofen_update", Application.lastOpenedURL);
                // The tap lands in the middle of the cell for the word's first character. With a
                // 40-character text 400 units wide and the word at index 10, x is xMin plus 10.5
                // times 10, that is xMin + 105.
                float x = rectTransform.rect.xMin + (shown.IndexOf(word) + 0.5f) * rectTransform.rect.width / shown.Length;
                // The click goes through the EventTrigger on the text, with pressPosition
                // converted to world space.
                text.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(null) { pressPosition = rectTransform.TransformPoint(new Vector3(x, 0f, 0f)) });
            }
            // Only the forum tap opens the link, so the last opened URL must now match it.
            Assert.Equal("https://www.gamestudio.example/calrofen_update", Application.lastOpenedURL);
        }

        /// <summary>The server lists the tokens and the game fetches them; then a pack is opened and tapped through.</summary>
        private static void OpenAPackAfterTokens(string tokens)
        {
            FetchTokens(tokens);
            // A bronze campaign pack is opened at once after the tokens are fetched, so the test
            // sees what follows a finished pack.
            RootController.Instance.CardPackController.OpenPackImmediately(CardPackType.Bronze, CardFoundSource.Campaign);
            TapThroughPack();
        }

        /// <summary>The server lists the tokens and the game fetches them.</summary>
        private static void FetchTokens(string tokens)
        {
            // The tokens are stored as one comma-separated user property on the test web server,
            // under the player's user key.
            WebServer.SetUserProp(WebClient.Instance.UserKey, "adjust_tokens", tokens);
            // The callback is ignored, and the 0.2 seconds run afterwards give the request time to
            // finish.
            RootController.Instance.MultiplayerController.RetrievePlayersFromServer(ok => { });
            EngineLoop.RunSeconds(0.2f);
        }

        [Fact]
        public void TheRatingPromptComesAfterAPackOnceTheServerGaveUnregisteredTokensAndNotAgainAfterRateOrForTokensSeen()
        {
            RateGameController rate = RootController.Instance.RateGameController;
            RatingRequestAlert alert = AlertController.Instance.GetAlert<RatingRequestAlert>();
            // The token the server registered does not count; the request sent the player's stats.
            WebServer.SetUserProp(WebClient.Instance.UserKey, "adjust_registered_token", "r");
            OpenAPackAfterTokens("r");
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            // The same request is expected to have sent the player's stats, so the server's
            // BattleDeck value must match the local GameStats value.
            Assert.Equal(RootController.Instance.GameStats.ToStringStringDictionary()["BattleDeck"], WebServer.GetPlayerData(WebClient.Instance.UserKey)["BattleDeck"]);

            // Adding the unregistered "t1" brings up the prompt after the pack and consumes the
            // token, leaving none to consume.
            OpenAPackAfterTokens("r,t1");
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.False(rate.HasTokensToConsume());
            // Rating records that a rating was given and opens the app store link.
            TestGame.Press(alert, "OnRateClicked");
            Assert.True(rate.HasGivenRating);
            Assert.Equal(Constants.AppStoreURL, Application.lastOpenedURL);
            EngineLoop.RunSeconds(1.0f);

            // "t2" is new, but after a rating no prompt comes, and the campaign view is shown
            // again.
            OpenAPackAfterTokens("t1,t2");
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            Assert.Equal(ViewStatus.Shown, NavigationController.Instance.GetViewOfType<CampaignViewController>().ViewStatus);

            // The tokens seen stay seen in the saved game.
            EngineLoop.ApplicationPause(true);
            // Main starts again from the game saved on pause, and the refetched "t1" counts as
            // already consumed.
            TestGame.StartMain();
            FetchTokens("t1");
            Assert.False(RootController.Instance.RateGameController.HasTokensToConsume());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void OnlyTheShownTabIsLitWithNoBadgeUnsetAndEachPackSlotShowsOneState()
        {
            // One silver pack promise fills a slot, and the second of running lets the tab bar and
            // the slots update.
            RootController.Instance.CardPackController.AddCardPackPromise(CardPackType.Silver, 1);
            EngineLoop.RunSeconds(1.0f);
            TabBarButton[] tabs = TabBarController.Instance.GetComponentsInChildren<TabBarButton>();
            // Only the campaign tab, the one shown at start, may have its active graphics on.
            Assert.Equal(new[] { "CampaignButton" }, tabs.Where(tab => tab.transform.Find("activeGraphics").gameObject.activeSelf).Select(tab => tab.name));
            // No tab may have either of its badges left on.
            Assert.DoesNotContain(tabs, tab => tab.transform.Find("badgeRoot").gameObject.activeSelf || tab.transform.Find("exclamationBadgeRoot").gameObject.activeSelf);
            string[] states = { "EmptyActivator", "FilledActivator", "UnlockingActivator", "UnlockImmediatelyActivator", "ReadyToOpenActivator", "OutroAnimationActivator" };
            // states.Single throws unless exactly one state object is active, so each slot shows a
            // single state; the promised pack fills the first of four slots and the other three
            // stay empty.
            Assert.Equal(new[] { "FilledActivator", "EmptyActivator", "EmptyActivator", "EmptyActivator" },
                UnityEngine.Object.FindObjectsOfType<CardPackSlotPresenter>().Select(slot => states.Single(state => slot.transform.Find(state).gameObject.activeSelf)));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TurningSoundOrMusicOffInTheSettingsDisablesItsSourceAndOnEnablesItAgainAndSoundOffSilencesTheNextSplash()
        {
            TestGame.Press(NavigationController.Instance.GetViewOfType<CampaignViewController>(), "OnSettingsButtonClicked");
            SettingsAlert settings = AlertController.Instance.GetAlert<SettingsAlert>();
            Assert.True(EngineLoop.RunUntil(() => settings.Status == AlertStatus.Shown, 5.0f));
            AudioSource sound = AudioPlayer.Instance.transform.Find("SoundSource").GetComponent<AudioSource>();
            AudioSource music = AudioPlayer.Instance.transform.Find("MusicSource").GetComponent<AudioSource>();
            Assert.True(sound.enabled);
            Assert.True(music.isPlaying);
            // Each pass clicks both toggles: the first pass turns sound and music off, and the
            // second turns them on again.
            foreach (bool on in new[] { false, true })
            {
                settings.transform.Find("soundfxToggle").GetComponent<Toggle>().OnPointerClick(new PointerEventData(null));
                settings.transform.Find("musicToggle").GetComponent<Toggle>().OnPointerClick(new PointerEventData(null));
                EngineLoop.RunSeconds(0.1f);
                Assert.Equal(on, sound.enabled);
                // Music counts as on only if its source is both enabled and playing.
                Assert.Equal(on, music.enabled && music.isPlaying);
            }

            // Sound off silences the next start's splash.
            settings.transform.Find("soundfxToggle").GetComponent<Toggle>().OnPointerClick(new PointerEventData(null));
            EngineLoop.Reset();
            RootController.Delete();
            Host.Scenes.Start();
            EngineLoop.RunSeconds(0.5f);
            // Half a second into the new start, the splash's audio source must be disabled.
            Assert.False(UnityEngine.Object.FindObjectOfType<SplashSparkling>().GetComponent<AudioSource>().enabled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheGiftIsOfferedOnTheCommunityTabAndItsPackLeavesThePlayerThere()
        {
            // The save the game started from records no version: the gift is due and offered at the start.
            LeaderboardTransitionGiftAlert gift = AlertController.Instance.GetAlert<LeaderboardTransitionGiftAlert>();
            Assert.True(EngineLoop.RunUntil(() => gift.Status == AlertStatus.Shown, 2.0f));
            // Main is loaded again as after a battle, with the community view as its target.
            RegularLoader.LoadScene(Constants.SCENE_MAIN, new EndOfBattleSceneData { TargetView = Constants.VIEW_SOCIAL });
            // The test waits up to 20 seconds for the navigation controller to exist and for
            // ALDEFENViewController to be the current view.
            Assert.True(EngineLoop.RunUntil(() => NavigationController.IsAvailable && NavigationController.Instance.CurrentView is ALDEFENViewController, 20.0f));

            // Hiding the gift brings up its pack; tapping through it must leave the player on the
            // same tab and clear the gift flag.
            gift.Hide();
            TapThroughPack();
            Assert.IsType<ALDEFENViewController>(NavigationController.Instance.CurrentView);
            Assert.False(RootController.Instance.VersionUpdateController.ShouldGiveLeaderboardTransitionGift);
            // The community tab asked for the gift too; shown again, it gives no second pack.
            Assert.True(EngineLoop.RunUntil(() => gift.Status == AlertStatus.Shown, 2.0f));
            gift.Hide();
            EngineLoop.RunSeconds(1.0f);
            Assert.IsType<ALDEFENViewController>(NavigationController.Instance.CurrentView);
            Assert.Equal(ViewStatus.Shown, NavigationController.Instance.CurrentView.ViewStatus);
            // Nor is it offered at the next start.
            TestGame.StartMain();
            // A fresh start of Main reads the saved state, so no alert of any kind may show after
            // a second.
            EngineLoop.RunSeconds(1.0f);
            Assert.False(AlertController.Instance.IsAlertShowing());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData("OnRegisterClicked")]
        [InlineData("OnLoginClicked")]
        public void APlayerSwipesToTheTournamentTabRegistersThereAndEntersTheTournamentByItsButtons(string accountButton)
        {
            GameSparksAuthenticator authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
            // In the login case, an account is made and then logged out first; the register case
            // starts with no account.
            if (accountButton == "OnLoginClicked")
            {
                // An account made on another install: this one starts logged out.
                Assert.True(EngineLoop.RunUntil(() => RootController.Instance.GameSparksControllerForever.HasInitializedConnection, 1.0f));
                // Registration needs the connection awaited above, and 0.1 seconds of running lets
                // it finish before logout.
                authenticator.Register("Ann", "ann", "secret", r => { });
                EngineLoop.RunSeconds(0.1f);
                authenticator.Logout();
            }

            // A fast drag to the left moves from the campaign to the next tab, the tournament's.
            PointerEventData drag = new PointerEventData(null) { pointerId = 0, pressPosition = new Vector2(600f, 300f), position = new Vector2(600f, 300f) };
            SwipeTrigger swipe = UnityEngine.Object.FindObjectOfType<SwipeTrigger>();
            swipe.OnBeginDrag(drag);
            drag.position = new Vector2(100f, 300f);
            // The end point and the delta both move 500 units to the left, from x 600 to 100.
            drag.delta = new Vector2(-500f, 0f);
            swipe.OnDrag(drag);
            swipe.OnEndDrag(drag);
            EngineLoop.RunSeconds(1.0f);
            // Assert.IsType both checks the type and casts to it, and it fails if the swipe left
            // the player on another view.
            PvpViewController pvp = Assert.IsType<PvpViewController>(NavigationController.Instance.CurrentView);

            TestGame.Press(pvp, "loginButton");
            EngineLoop.RunSeconds(0.5f);
            ALDEFENLoginAlert login = AlertController.Instance.GetAlert<ALDEFENLoginAlert>();
            // The input fields are found by their object names; Single fails if either field is
            // missing or appears twice.
            login.GetComponentsInChildren<InputField>().Single(field => field.name == "OnUserNameChanged").text = "ann";
            login.GetComponentsInChildren<InputField>().Single(field => field.name == "OnPasswordChanged").text = "secret";
            // The same credentials go through either the register or the login button, as chosen
            // by the test case.
            TestGame.Press(login, accountButton);
            Assert.True(EngineLoop.RunUntil(() => login.Status == AlertStatus.Hidden, 5.0f));
            Assert.True(authenticator.IsLoggedIn);

            // After login, the tab must show its enter button within 5 seconds.
            Assert.True(EngineLoop.RunUntil(() => pvp.transform.Find("enterButton").gameObject.activeSelf, 5.0f));
            TestGame.Press(pvp, "enterButton");
            EngineLoop.RunSeconds(0.5f);
            // Entry is paid with coins, and the test expects 100 coins left once the player has
            // entered.
            TestGame.Press(AlertController.Instance.GetAlert<JoinTournamentAlert>(), "enoughCoinsButton");
            TournamentController tournaments = RootController.Instance.GameSparksControllerGame.TournamentController;
            Assert.True(EngineLoop.RunUntil(() => tournaments.CurrentTournament.Entered, 5.0f));
            Assert.Equal(100, RootController.Instance.Player.Coins);
            // Once the player has entered the tournament, the tab shows the battle button.
            Assert.True(EngineLoop.RunUntil(() => pvp.transform.Find("battleButton").gameObject.activeSelf, 5.0f));
            Assert.Empty(EngineLoop.Exceptions);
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
            // Five won matches, each retrieved, started and won with 0.1 seconds given to the
            // server, raise the tournament to league 2.
            for (int i = 0; i < 5; i++)
            {
                tournaments.RetrieveMatch(player, r => { });
                EngineLoop.RunSeconds(0.1f);
                tournaments.WinMatch(player, tournaments.StartMatch(), r => { });
                EngineLoop.RunSeconds(0.1f);
            }
            Assert.Equal(2, tournaments.CurrentTournament.League);
            // Diamonds are read now so that each reward can be measured as an increase.
            long diamonds = player.Diamonds;

            // Leagues 0 and 1 are finished on the tab: their diamonds, then league 1's pack.
            TabBarController.Instance.ShowView("PvpView");
            TapThroughPack();
            // Awarding is done once the highest awarded league is 2 and the tab bar takes input
            // again; the two leagues' diamonds must add at least 15.
            Assert.True(EngineLoop.RunUntil(() => tournaments.RewardsController.HighestAwardedLeague == 2 && TabBarController.Instance.CanvasGroup.blocksRaycasts, 20.0f));
            Assert.True(player.Diamonds >= diamonds + 15);

            // The tournament ends; back on the tab, its end rewards are claimed and given.
            TournamentEvents.EndTournament();
            // After the end, the tab is left and shown again, and the rewards alert is then
            // expected within 20 seconds.
            TabBarController.Instance.ShowView("CampaignView");
            EngineLoop.RunSeconds(1.0f);
            TabBarController.Instance.ShowView("PvpView");
            TournamentRewardsAlert alert = AlertController.Instance.GetAlert<TournamentRewardsAlert>();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 20.0f));
            // The count-up fields must end on 500 coins, 10 diamonds and 3 victory points.
            Assert.Equal(new[] { "500", "10", "3" }, new[] { "coinsField", "diamondsField", "victoryPointsField" }
                .Select(field => alert.transform.Find(field + "/countUpField").GetComponent<Text>().text));
            long coins = player.Coins;
            // Continuing brings up a pack, which is tapped through before the alert hides.
            TestGame.Press(alert, "OnContinueClicked");
            TapThroughPack();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Hidden, 20.0f));
            Assert.True(player.Coins >= coins + 500);
            // The 15 diamonds from the leagues plus the 10 end-of-tournament diamonds give at
            // least 25 over the first reading.
            Assert.True(player.Diamonds >= diamonds + 25);
            Assert.IsType<PvpViewController>(NavigationController.Instance.CurrentView);
            Assert.Equal(ViewStatus.Shown, NavigationController.Instance.CurrentView.ViewStatus);
            Assert.True(TabBarController.Instance.CanvasGroup.blocksRaycasts);
            // The profile bar shows the tournament's elements in place of the level.
            Assert.True(ProfileBarPresenter.Instance.transform.Find("trophiesAnimator").gameObject.activeSelf);
            Assert.False(ProfileBarPresenter.Instance.transform.Find("levelField").gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
