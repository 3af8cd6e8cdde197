using System;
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
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FeedTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "feed-tests-" + Guid.NewGuid().ToString("N"));

        public FeedTests()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = _folder;
            GameServer.Reset();
        }

        public void Dispose()
        {
            RootController.Delete();
            GameServer.Reset();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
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
            string epic = CardProperties.AllCardNames.First(n => new CardProperties(n).Rarity == CardProperties.CardRarity.Epic);
            player.AddCard(epic, CardFoundSource.Shop, 100);
            PlayerCard card = player.GetCardByName(epic);
            Assert.True(card.CanLevelUp());
            card.LevelUp();
            EngineLoop.RunSeconds(0.1f);

            MELRORENFeedController feed = forever.FeedController;
            GameSparksControllerBase.Result fetched = null;
            feed.FetchFeed(r => fetched = r);
            EngineLoop.RunSeconds(0.1f);

            Assert.True(fetched.Success);
            Assert.Equal(2, feed.FriendsFeedCache.Count);
            var upgrade = Assert.IsType<MELRORENFeedController.CardUpgradeEntry>(feed.FriendsFeedCache[0]);
            Assert.Equal(epic, upgrade.CardName);
            Assert.Equal((long)card.Level, upgrade.CardLevel);
            Assert.Equal(forever.Authenticator.UserId, upgrade.UserId);
            var unlock = Assert.IsType<MELRORENFeedController.CardUnlockEntry>(feed.FriendsFeedCache[1]);
            Assert.Equal(epic, unlock.CardName);
            Assert.Equal(CalrofenLocalizations.GetCardUnlockSourceKey(CardFoundSource.Shop), unlock.FoundInKey);
            Assert.True((DateTime.UtcNow - unlock.TimeCreatedUtc).TotalMinutes < 1);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ServerErrorsAndAMissingConnectionMapToTheirGSError()
        {
            GameSparksControllerForever forever = new GameSparksControllerForever();
            Assert.True(EngineLoop.RunUntil(() => GS.Available, 1.0f));
            GameSparksAuthenticator authenticator = forever.Authenticator;
            GSError error = GSError.None;
            authenticator.Register("Ann", "ann", "secret", r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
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
            forever.FeedController.NotifyCardRequestsClaimed(new System.Collections.Generic.List<string> { "no-such-request" }, r => error = r.Error);
            EngineLoop.RunSeconds(0.1f);
            Assert.Equal(GSError.Other, error);

            forever.Delete();
            EngineLoop.Reset();
            GameServer.Online = false;
            forever = new GameSparksControllerForever();
            EngineLoop.RunSeconds(0.1f);
            forever.Authenticator.Login("ann", "secret", r => error = r.Error);
            Assert.Equal(GSError.NoConnection, error);
            forever.Delete();
        }
    }
}
