/*
 * Tests the social feed against a GameServer that is reset around every test, with a fresh save
 * folder per instance. One test drives the feed view across two accounts on one device: a request
 * for an epic, a donation from the other account, and the claim on logging back in. Other tests
 * call MELRORENFeedController directly. They check CanDonate and GetUnclaimedRequests on
 * hand-built request entries, read back the unlock and upgrade entries after a fetch, and check
 * how server errors and a missing connection map to GSError values. Request builds GSData shaped
 * like a server card request, with its age set through the Created timestamp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks;
using GameSparks.Core;
using GameSparks.Server;
using MELROREN;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.UI;
using IXBERO.AlertSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FeedTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so no saved data passes between tests. The "N" format
        /// gives a GUID without dashes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "feed-tests-" + Guid.NewGuid().ToString("N"));

        public FeedTests()
        {
            // Every test starts with a fresh engine loop, save location and server state.
            EngineLoop.Reset();
            Application.persistentDataPath = _folder;
            GameServer.Reset();
        }

        public void Dispose()
        {
            // The root controller and server state are cleared first, then the temp folder is
            // deleted together with all its content.
            RootController.Delete();
            GameServer.Reset();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>The feed's lines as shown, newest first.</summary>
        private static string[] Lines(FeedView feed)
        {
            // Only active children count, since hidden entry objects stay under Entries; the
            // result keeps their sibling order.
            return feed.transform.Find("Entries").Cast<Transform>().Where(line => line.gameObject.activeSelf).Select(line => line.GetComponent<Text>().text).ToArray();
        }

        /// <summary>The donate button of the feed's one line.</summary>
        private static Button DonateButton(FeedView feed)
        {
            // Single throws unless exactly one line is active. Passing true to
            // GetComponentInChildren includes inactive objects, so the button is found even while
            // hidden, and tests can assert that it is inactive.
            return feed.transform.Find("Entries").Cast<Transform>().Single(line => line.gameObject.activeSelf).GetComponentInChildren<Button>(true);
        }

        private static void SignIn(Action<Action<GameSparksControllerBase.Result>> signIn)
        {
            // Starts as Other so that a callback which never runs fails the assertion. Half a
            // second of engine time lets the request complete.
            GSError error = GSError.Other;
            signIn(result => error = result.Error);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(GSError.None, error);
        }

        [Fact]
        public void AnEpicAskedForInTheFeedIsGivenByAnotherPlayerAndClaimedWithItsLinesInWords()
        {
            // One device, two accounts: Bob has a spare sorceress to give, Ann asks for one.
            TestGame.SaveBattleTutorialsFinished();
            TestGame.StartMain();
            Player player = RootController.Instance.Player;
            player.AddCard("sorceress", CardFoundSource.Shop, 2);
            // Both accounts share the one Player of this device, so the same object gains or loses
            // copies and coins whichever account is logged in.
            GameSparksAuthenticator authenticator = RootController.Instance.GameSparksControllerForever.Authenticator;
            FeedView feed = UnityEngine.Object.FindObjectOfType<FeedView>();
            GameObject loggedOutNotice = feed.transform.Find("LoggedOutNotice").gameObject;
            // Before any log-in, half a second lets the feed settle and show its logged-out
            // notice.
            EngineLoop.RunSeconds(0.5f);
            Assert.True(loggedOutNotice.activeSelf);

            // Logging in leaves the notice; Ann asks for the epic, of which one copy is wanted.
            SignIn(done => authenticator.Register("Ann", "ann", "secret", done));
            Assert.False(loggedOutNotice.activeSelf);
            feed.transform.Find("Request").GetComponent<Button>().onClick.Invoke();
            CardRequestAlert requestAlert = AlertController.Instance.GetAlert<CardRequestAlert>();
            Assert.Equal(AlertStatus.Shown, requestAlert.Status);
            RequestCardPresenter sorceress = requestAlert.GetComponentsInChildren<RequestCardPresenter>().Single(card => card.Card.Name == "sorceress");
            // Pressing the card selects it in the alert, and okButton then sends the request.
            TestGame.Press(sorceress, sorceress.name);
            TestGame.Press(requestAlert, "okButton");
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(new[] { "Cards asked for: Sorceress, 0 of 1 given." }, Lines(feed));
            // A player's own request offers no donate button.
            Assert.False(DonateButton(feed).gameObject.activeSelf);

            // Bob gives his spare copy and is paid the epic's reward; the request is then filled.
            authenticator.Logout();
            SignIn(done => authenticator.Register("Bob", "bob", "secret", done));
            long coins = player.Coins;
            Button donate = DonateButton(feed);
            Assert.True(donate.gameObject.activeSelf);
            donate.onClick.Invoke();
            EngineLoop.RunSeconds(0.5f);
            // Giving one copy leaves one of the two, and the donor receives 500 coins.
            Assert.Equal(1, player.GetCardByName("sorceress").Progress);
            Assert.Equal(coins + 500, player.Coins);
            Assert.Equal(new[] { "Cards asked for: Sorceress, 1 of 1 given." }, Lines(feed));
            // Once the request is filled, it offers no donate button even to another player.
            Assert.False(DonateButton(feed).gameObject.activeSelf);

            // Back as Ann, the filled request is claimed: the copy reaches the collection and its alert shows.
            authenticator.Logout();
            SignIn(done => authenticator.Login("ann", "secret", done));
            // Logging in alone triggers the claim: no button is pressed before the fulfilled alert
            // shows and the copy is added back.
            Assert.Equal(AlertStatus.Shown, AlertController.Instance.GetAlert<CardRequestFulfilledAlert>().Status);
            Assert.Equal(2, player.GetCardByName("sorceress").Progress);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>An open request for knights, made ageSeconds ago, with the donors' user ids and amounts.</summary>
        private static MELRORENFeedController.CardRequestEntry Request(string userId, long donated, double ageSeconds, params object[] donors)
        {
            // AmountNeeded is fixed at 2 and each donor gives one copy. The donated count is
            // passed separately from the donor list, so the two need not agree.
            var data = new Dictionary<string, object>
            {
                { "CardName", "knight" }, { "AmountDonated", donated }, { "AmountNeeded", 2L }, { "RequestStatus", "Open" },
                { "DonatedData", donors.Select(donor => new Dictionary<string, object> { { "UserId", donor }, { "Amount", 1L } }).ToList() }
            };
            // Created is in milliseconds since the Unix epoch, set ageSeconds in the past in UTC.
            return new MELRORENFeedController.CardRequestEntry(new GSData(new Dictionary<string, object>
            {
                { "Id", Guid.NewGuid().ToString("N") }, { "UserId", userId }, { "Data", data },
                { "Created", (long)(DateTime.UtcNow.AddSeconds(-ageSeconds) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds }
            }));
        }

        [Fact]
        public void ADonationNeedsAnotherPlayersOpenRequestRoomAndASpareCopyAndADoneRequestWithDonationsIsClaimedOnce()
        {
            RootController.Create();
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            // Only the root controller is created here, with no TestGame; RunUntil waits up to a
            // second for the connection before registering.
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            SignIn(done => forever.Authenticator.Register("Ann", "ann", "secret", done));
            string me = forever.Authenticator.UserId;
            MELRORENFeedController feed = forever.FeedController;
            Player player = RootController.Instance.Player;
            player.AddCard("knight", CardFoundSource.Shop, 2);
            // The request lifetime plus 60 seconds, so an entry built with this age is a minute
            // past its life.
            double expired = new CardRequestProperties().TimeToLive.TotalSeconds + 60;

            // A rare: one copy from each donor, while the request is another player's, open and not filled.
            Assert.True(feed.CanDonate(Request("bob", 1, 0, "carl")));
            // Each false case breaks a single rule: the request is the player's own, already
            // filled 2 of 2, expired, or already holds this player's donation.
            Assert.False(feed.CanDonate(Request(me, 0, 0)));
            Assert.False(feed.CanDonate(Request("bob", 2, 0, "carl", "dan")));
            Assert.False(feed.CanDonate(Request("bob", 0, expired)));
            Assert.False(feed.CanDonate(Request("bob", 1, 0, me)));
            // The donor keeps one copy: a removal takes at most the copies beyond it.
            player.RemoveCard("knight", 5);
            Assert.Equal(1, player.GetCardByName("knight").Progress);
            // With one copy left, none is spare, so even another player's open request is refused.
            Assert.False(feed.CanDonate(Request("bob", 0, 0)));

            // The player's requests are claimable once filled or expired, never without a donation, and each once.
            var filled = Request(me, 2, 0, "bob", "carl");
            // Of the four cached entries, only the filled one and the expired one with a donation
            // qualify. The partly filled open entry and the expired entry without donations are
            // left out.
            var lapsed = Request(me, 1, expired, "bob");
            feed.RequestCache.AddRange(new[] { Request(me, 1, 0, "bob"), Request(me, 0, expired), filled, lapsed });
            // The first call returns the two ids in cache order and marks them claimed, so the
            // second call returns none.
            Assert.Equal(new[] { filled.EntryId, lapsed.EntryId }, feed.GetUnclaimedRequests());
            Assert.Empty(feed.GetUnclaimedRequests());
        }

        [Fact]
        public void UnlockAndUpgradeOfALoggedInPlayerComeBackInTheFeed()
        {
            RootController.Create();
            new GameObject("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
            new GameObject("Tracking").AddComponent<MELROREN.Track.Tracking>();
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            Assert.False(forever.Authenticator.IsLoggedIn);
            GSError registered = GSError.Other;
            forever.Authenticator.Register("Ann", "ann", "secret", r => registered = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, registered);

            Player player = RootController.Instance.Player;
            // The first epic among all card names. Its 100 copies allow LevelUp, which is
            // confirmed with CanLevelUp first.
            string epic = CardProperties.AllCardNames.First(n => new CardProperties(n).Rarity == CardProperties.CardRarity.Epic);
            player.AddCard(epic, CardFoundSource.Shop, 100);
            PlayerCard card = player.GetCardByName(epic);
            Assert.True(card.CanLevelUp());
            card.LevelUp();
            // A short run lets the unlock and upgrade events reach the server before the feed is
            // fetched.
            EngineLoop.RunSeconds(0.1f);

            MELRORENFeedController feed = forever.FeedController;
            GameSparksControllerBase.Result fetched = null;
            feed.FetchFeed(r => fetched = r);
            EngineLoop.RunSeconds(0.1f);

            Assert.True(fetched.Success);
            // The feed holds exactly the two events, newest first: the upgrade at index 0 and the
            // unlock at index 1.
            Assert.Equal(2, feed.FriendsFeedCache.Count);
            var upgrade = Assert.IsType<MELRORENFeedController.CardUpgradeEntry>(feed.FriendsFeedCache[0]);
            Assert.Equal(epic, upgrade.CardName);
            Assert.Equal((long)card.Level, upgrade.CardLevel);
            Assert.Equal(forever.Authenticator.UserId, upgrade.UserId);
            var unlock = Assert.IsType<MELRORENFeedController.CardUnlockEntry>(feed.FriendsFeedCache[1]);
            Assert.Equal(epic, unlock.CardName);
            // The unlock stores the localization key for its source rather than shown text.
            Assert.Equal(CalrofenLocalizations.GetCardUnlockSourceKey(CardFoundSource.Shop), unlock.FoundInKey);
            // A creation time within a minute of now shows the timestamp is stored and read as
            // UTC.
            Assert.True((DateTime.UtcNow - unlock.TimeCreatedUtc).TotalMinutes < 1);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ServerErrorsAndAMissingConnectionMapToTheirGSError()
        {
            // Built directly without a root controller; it waits only for GS.Available.
            GameSparksControllerForever forever = new GameSparksControllerForever();
            Assert.True(EngineLoop.RunUntil(() => GS.Available, 1.0f));
            GameSparksAuthenticator authenticator = forever.Authenticator;
            GSError error = GSError.None;
            authenticator.Register("Ann", "ann", "secret", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            // Logging out first means the next registration fails on the taken user name, not on a
            // session already open.
            authenticator.Logout();

            authenticator.Register("Other Ann", "ann", "other", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.UsernameTaken, error);

            authenticator.Login("ann", "wrong", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.InvalidUserOrPassword, error);
            Assert.False(authenticator.IsLoggedIn);

            // Any error the game does not tell apart is Other: here a claim of a request that
            // does not exist.
            authenticator.Login("ann", "secret", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.None, error);
            // An unknown request id produces a server error the game does not tell apart from
            // others.
            forever.FeedController.NotifyCardRequestsClaimed(new List<string> { "no-such-request" }, r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.Other, error);

            // The controller is deleted and the loop reset before the server goes offline, so the
            // new controller starts with no connection.
            forever.Delete();
            EngineLoop.Reset();
            GameServer.Online = false;
            forever = new GameSparksControllerForever();
            EngineLoop.RunSeconds(0.1f);
            forever.Authenticator.Login("ann", "secret", r => error = r.Error);
            // No engine time is run after Login, so the callback has already run with NoConnection
            // when Login returns.
            Assert.Equal(GSError.NoConnection, error);
            forever.Delete();
        }
    }
}
