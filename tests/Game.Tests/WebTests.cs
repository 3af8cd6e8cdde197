using System.Collections.Generic;
using MELROREN;
using MELROREN.Controller;
using MELROREN.Webservice;
using Services.Web;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WebTests : System.IDisposable
    {
        private readonly TestGame _game;

        public WebTests()
        {
            WebServer.Reset();
            DropWebClient();
            _game = new TestGame();
        }

        public void Dispose()
        {
            DropWebClient();
            _game.Dispose();
            WebServer.Reset();
        }

        /// <summary>A web client left by an earlier start (EngineLoop.Reset does not destroy it).</summary>
        private static void DropWebClient()
        {
            if (WebClient.IsAvailable)
            {
                Object.DestroyImmediate(WebClient.Instance.gameObject);
            }
        }

        private static WebClient CreateWebClient()
        {
            return new GameObject("WebClient").AddComponent<WebClient>();
        }

        private static bool? Retrieve()
        {
            bool? retrieved = null;
            RootController.Instance.MultiplayerController.RetrievePlayersFromServer(ok => retrieved = ok);
            EngineLoop.RunSeconds(0.2f);
            return retrieved;
        }

        [Fact]
        public void StatsGoUpAndTheServersTokensReachTheRatingPopup()
        {
            WebClient client = CreateWebClient();
            WebServer.SetUserProp(client.UserKey, "adjust_tokens", "t1,t2");
            WebServer.SetUserProp(client.UserKey, "adjust_registered_token", "t1");
            RateGameController rate = RootController.Instance.RateGameController;
            Assert.False(rate.MayShowRatingPopup());

            Assert.True(Retrieve());

            Dictionary<string, string> stats = RootController.Instance.GameStats.ToStringStringDictionary();
            Dictionary<string, string> sent = WebServer.GetPlayerData(client.UserKey);
            Assert.Equal(stats["BattleDeck"], sent["BattleDeck"]);
            Assert.Equal(stats["Coins"], sent["Coins"]);
            Assert.Equal("t1,t2", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);
            Assert.True(rate.MayShowRatingPopup());
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void FailedRequestsReportFalseAndKeepTheLastProps()
        {
            MultiplayerOpponentsController multiplayer = RootController.Instance.MultiplayerController;

            // Without a web client nothing is asked.
            Assert.False(Retrieve());

            WebClient client = CreateWebClient();
            WebServer.SetUserProp(client.UserKey, "adjust_tokens", "a");
            Assert.True(Retrieve());

            // Unreachable server: the upload fails, and the props downloaded before stay.
            WebServer.SetUserProp(client.UserKey, "adjust_tokens", "a,b");
            WebServer.Online = false;
            Assert.False(Retrieve());
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);

            // A failed download directly: its callback gets false and no props.
            WebClient.Result result = null;
            Dictionary<string, string> props = new Dictionary<string, string>();
            client.DownloadUserProps((r, p) => { result = r; props = p; });
            EngineLoop.RunSeconds(0.2f);
            Assert.False(result.Success);
            Assert.Null(props);
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);

            // Once deleted, the controller's callback is dropped.
            WebServer.Online = true;
            bool called = false;
            multiplayer.RetrievePlayersFromServer(ok => called = true);
            multiplayer.Delete();
            EngineLoop.RunSeconds(0.2f);
            Assert.False(called);
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);
        }

        [Fact]
        public void TokensCountOnceAndNotTheRegisteredOneAcrossRestarts()
        {
            var response = RootController.Instance.WebController.LastUserPropsResponse;
            RateGameController rate = RootController.Instance.RateGameController;
            Assert.False(rate.HasTokensToConsume());

            response["adjust_tokens"] = "r";
            response["adjust_registered_token"] = "r";
            Assert.False(rate.HasTokensToConsume());

            response["adjust_tokens"] = "r,x,x";
            Assert.True(rate.HasTokensToConsume());
            rate.ConsumeAllTokens();
            Assert.False(rate.HasTokensToConsume());

            // Seen tokens are kept in the saved game.
            _game.Restart();
            rate = RootController.Instance.RateGameController;
            response = RootController.Instance.WebController.LastUserPropsResponse;
            response["adjust_tokens"] = "x,y";
            Assert.True(rate.MayShowRatingPopup());
            rate.ConsumeAllTokens();
            Assert.False(rate.HasTokensToConsume());

            response["adjust_tokens"] = "z";
            rate.HasGivenRating = true;
            Assert.True(rate.HasTokensToConsume());
            Assert.False(rate.MayShowRatingPopup());
        }
    }
}
