/*
 * Runs xUnit tests of the multiplayer opponent download against the in-process WebServer, driving
 * the Unity engine loop so queued requests complete. Each test gets a fresh game, reset server
 * state and no leftover WebClient, and the same cleanup runs again on dispose. Retrieve starts a
 * player fetch and reports its callback value. The tests check failure reporting, that earlier
 * props survive failures, that deletion drops callbacks, and that opponent fields are parsed from
 * downloaded props.
 */
using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.Model;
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
            // Server state is reset before the game is created, so one test's user props and
            // Online flag never reach the next.
            WebServer.Reset();
            DropWebClient();
            _game = new TestGame();
        }

        public void Dispose()
        {
            // The client is destroyed before the game is disposed, because the engine loop reset
            // leaves it alive.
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
            // It stays null if the callback has not run within the 0.2 seconds, so Assert.True and
            // Assert.False both fail rather than pass silently.
            bool? retrieved = null;
            RootController.Instance.MultiplayerController.RetrievePlayersFromServer(ok => retrieved = ok);
            // Steps the engine loop long enough for the request and its callback to finish.
            EngineLoop.RunSeconds(0.2f);
            return retrieved;
        }

        [Fact]
        public void FailedRequestsReportFalseAndKeepTheLastProps()
        {
            MultiplayerOpponentsController multiplayer = RootController.Instance.MultiplayerController;

            // Without a web client nothing is asked.
            Assert.False(Retrieve());

            WebClient client = CreateWebClient();
            // Props are stored under the client's UserKey, which is the key the download reads.
            WebServer.SetUserProp(client.UserKey, "adjust_tokens", "a");
            Assert.True(Retrieve());

            // Unreachable server: the upload fails, and the props downloaded before stay.
            WebServer.SetUserProp(client.UserKey, "adjust_tokens", "a,b");
            WebServer.Online = false;
            Assert.False(Retrieve());
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);

            // A failed download directly: its callback gets false and no props.
            WebClient.Result result = null;
            // Starts non-null so Assert.Null proves the callback itself passed null.
            Dictionary<string, string> props = new Dictionary<string, string>();
            client.DownloadUserProps((r, p) => { result = r; props = p; });
            EngineLoop.RunSeconds(0.2f);
            // If the callback never ran, result is still null and this line throws.
            Assert.False(result.Success);
            Assert.Null(props);
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);

            // Once deleted, the controller's callback is dropped.
            WebServer.Online = true;
            bool called = false;
            multiplayer.RetrievePlayersFromServer(ok => called = true);
            // Delete is called before the loop runs, so the pending request finishes only after
            // deletion.
            multiplayer.Delete();
            EngineLoop.RunSeconds(0.2f);
            Assert.False(called);
            Assert.Equal("a", RootController.Instance.WebController.LastUserPropsResponse["adjust_tokens"]);
        }

        [Fact]
        public void TheOpponentsListedInTheDownloadedPropsCanBeBattled()
        {
            WebClient client = CreateWebClient();
            // totalOpponents is set to 1, so only the opponent[0] keys are read.
            WebServer.SetUserProp(client.UserKey, "totalOpponents", "1");
            WebServer.SetUserProp(client.UserKey, "opponent[0].name", "Brom");
            WebServer.SetUserProp(client.UserKey, "opponent[0].trophies", "40");
            WebServer.SetUserProp(client.UserKey, "opponent[0].trophiesDeltaWin", "12");
            WebServer.SetUserProp(client.UserKey, "opponent[0].trophiesDeltaLost", "8");
            WebServer.SetUserProp(client.UserKey, "opponent[0].xp_level", "3");
            WebServer.SetUserProp(client.UserKey, "opponent[0].battle_deck", "footman:2,archer:1");
            Assert.True(Retrieve());

            OnlinePlayer opponent = RootController.Instance.MultiplayerController.BattleRandomPlayer();
            Assert.Equal("Brom", opponent.Name);
            Assert.Equal(new[] { 40, 12, 8, 3 }, new[] { opponent.Trophies, opponent.TrophiesDeltaWin, opponent.TrophiesDeltaLose, opponent.Level });
            // Once the single listed opponent has been battled, no players should remain.
            Assert.False(RootController.Instance.MultiplayerController.HasPlayersAvailable);
        }
    }
}
