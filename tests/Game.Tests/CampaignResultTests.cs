/*
 * Plays a campaign checkpoint battle twice against the in-process game server, first giving up and
 * then winning with a boosted deck. Each time it checks the battle report the server records, and
 * on leaving the win it checks the notification permission that is asked for. Each test starts
 * from a reset engine loop, root controller and server, with saves written to its own temporary
 * folder, and the same state is torn down afterwards.
 */
using System;
using System.IO;
using System.Linq;
using GameSparks.Server;
using MELROREN;
using MELROREN.Controller;
using MELROREN.EndOfBattle;
using MELROREN.Model;
using MELROREN.Tutorial;
using UnityEngine.iOS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What a campaign battle's end reports: the server records the battle won or lost with the
    /// deck, and leaving a win asks for the notification permission where the game wants it.
    /// </summary>
    public sealed class CampaignResultTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps each test's save folder apart from every other run's.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "campaign-result-tests-" + Guid.NewGuid().ToString("N"));

        public CampaignResultTests()
        {
            EngineLoop.Reset();
            RootController.Delete();
            GameServer.Reset();
            // Pointing persistent data here after the resets means anything the game saves lands
            // in the temporary folder that Dispose deletes.
            Application.persistentDataPath = _folder;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            GameServer.Reset();
            // Checked first because Directory.Delete throws when the folder is absent.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void TheServerRecordsCampaignBattlesWonAndLostAndLeavingAWinFromTheThirdCheckpointAsksForNotifications()
        {
            TestGame.SaveBattleTutorialsFinished(TutorialController.FirstOfficialBattleTutorialKey, TutorialController.BossBattleTutorialKey,
                TutorialController.AbilitiesTutorialKey);
            TutorialTests.StartUntil(Constants.SCENE_MAIN);
            GameSparksControllerForever forever = RootController.Instance.GameSparksControllerForever;
            Assert.True(EngineLoop.RunUntil(() => forever.HasInitializedConnection, 1.0f));
            // Registering gives the server a player to record battles for; the callback is
            // ignored, and a tenth of a second lets the answer arrive.
            forever.Authenticator.Register("Ann", "ann", "secret", r => { });
            EngineLoop.RunSeconds(0.1f);
            var checkpoint = RootController.Instance.CampaignController.GetCheckpoint(0, 2);
            // The deck is sorted by name so it can be compared with the reported deck's keys
            // whatever their order.
            string[] deck = RootController.Instance.Player.ActiveBattleDeck.Select(card => card.Name).OrderBy(name => name).ToArray();

            TutorialTests.LoadUntil(Constants.SCENE_BATTLE, TutorialTests.CheckpointBattle(checkpoint));
            var battle = UnityEngine.Object.FindObjectOfType<BattleControllerCheckpoint>();
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 5.0f));
            battle.PlayerGivesUp();
            Assert.True(EngineLoop.RunUntil(() => CampaignEvents.Battles.Count == 1, 1.0f));
            CampaignBattle lost = CampaignEvents.Battles[0];
            Assert.False(lost.Won);
            // The checkpoint was looked up with the zero-based indices 0 and 2, and the report
            // gives it as territory 1, checkpoint 3.
            Assert.Equal(1, lost.Territory);
            Assert.Equal(3, lost.Checkpoint);
            Assert.Equal(deck, lost.Deck.Keys.OrderBy(name => name).ToArray());

            // A seasoned player with upgraded cards beats the boss.
            while (RootController.Instance.Player.Level < 8)
            {
                // Adding 1000 XP at a time until level 8 reaches that level however much XP each
                // level needs.
                RootController.Instance.Player.AddXP(1000);
            }
            foreach (var card in RootController.Instance.Player.ActiveBattleDeck)
            {
                // A hundred copies from the shop each, then levelling each card up to its
                // MaxLevel, gives the deck its strongest cards.
                RootController.Instance.Player.AddCard(card.Name, CardFoundSource.Shop, 100);
                for (int level = card.Level; level < card.MaxLevel; level++)
                {
                    card.LevelUp();
                }
            }
            TutorialTests.LoadUntil(Constants.SCENE_BATTLE, TutorialTests.CheckpointBattle(checkpoint));
            battle = UnityEngine.Object.FindObjectOfType<BattleControllerCheckpoint>();
            // Up to 400 seconds of play are allowed for the won battle to end.
            Assert.True(TutorialTests.PlayUntil(() => battle.IsEnded, 400.0f));
            Assert.True(EngineLoop.RunUntil(() => CampaignEvents.Battles.Count == 2, 1.0f));
            Assert.True(CampaignEvents.Battles[1].Won);
            Assert.True(EngineLoop.RunUntil(() => battle.GetComponentInChildren<VictoryScreenPresenter>() != null, 5.0f));
            // No notification type is enabled before the victory screen's continue is pressed;
            // after the press, alerts, badges and sounds all are.
            Assert.Equal(NotificationType.None, NotificationServices.enabledNotificationTypes);
            TestGame.Press(battle.GetComponentInChildren<VictoryScreenPresenter>(), "OnContinueButtonClicked");
            Assert.Equal(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound, NotificationServices.enabledNotificationTypes);
            // Returning to Main is complete once it is the only loaded scene.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 30.0f));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
