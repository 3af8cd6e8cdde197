using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Server;
using IXBERO.AlertSystem;
using MELROREN;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.EndOfBattle;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.Tutorial;
using MELROREN.UI;
using MELROREN.UI.WorldMap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battles as the game runs them in the BattleView scene: the campaign's, from a tap on a
    /// checkpoint of the world map, and the tournament's, from the PvP loader, to their end screens.
    /// </summary>
    public class BattleSceneTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "battle-scene-tests-" + Guid.NewGuid().ToString("N"));

        public BattleSceneTests()
        {
            Application.persistentDataPath = _folder;
            // A player past the battle tutorials, the first official battle's and the map's: battles
            // start with the countdown and the map shows no tutorial.
            TestGame.SaveBattleTutorialsFinished(TutorialController.FirstOfficialBattleTutorialKey, TutorialController.AbilitiesTutorialKey,
                TutorialController.WorldViewTutorialKey);
            TestGame.SaveCurrentVersion();
            TestGame.StartMain();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            RootController.Delete();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        private static CampaignController Campaign
        {
            get { return RootController.Instance.CampaignController; }
        }

        /// <summary>Main's battle button, until the world map is up.</summary>
        private static MapPresenter OpenWorldMap()
        {
            TestGame.Press(UnityEngine.Object.FindObjectOfType<CampaignViewController>(), "OnBattleClicked");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_WORLDMAP).isLoaded && SceneManager.sceneCount == 1, 10));
            return UnityEngine.Object.FindObjectOfType<MapPresenter>();
        }

        /// <summary>A tap on the checkpoint's presenter on the world map.</summary>
        private static CheckpointAlert TapCheckpoint(MapPresenter map, CheckpointData checkpoint)
        {
            map.GetCheckpointPresenter(checkpoint).OnPointerClick(new PointerEventData(null));
            EngineLoop.RunSeconds(0.5f);
            return AlertController.Instance.GetAlert<CheckpointAlert>();
        }

        /// <summary>From the alert's battle button until the countdown has started the battle.</summary>
        private static BattleControllerCheckpoint StartBattle(CheckpointAlert alert)
        {
            TestGame.Press(alert, "OnBattleClicked");
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>() != null, 10));
            var battle = (BattleControllerCheckpoint)UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>().CurrentBattleController;
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 15));
            return battle;
        }

        /// <summary>
        /// The pause button, which pauses behind the pause alert, then the alert's restart or
        /// give-up, confirmed; true when the alert offered the restart.
        /// </summary>
        private static bool ConfirmFromPauseAlert(BattleControllerBase battle, bool restart)
        {
            TestGame.Press(battle, "PauseButton");
            EngineLoop.RunSeconds(0.5f);
            var pause = AlertController.Instance.GetAlert<BattlePauseAlert>();
            Assert.Equal(AlertStatus.Shown, pause.Status);
            Assert.True(battle.IsPaused);
            bool restartOffered = pause.transform.Find("restartButton").gameObject.activeSelf;
            if (restart)
                TestGame.Press(pause, "restartButton");
            else
                TestGame.Press(pause, "OnGiveUpButtonClick");
            EngineLoop.RunSeconds(0.5f);
            CloudSaveTests.Answer(AlertController.Instance.GetAlert<GenericAlert>(), "Yes");
            return restartOffered;
        }

        private static T Shown<T>(BattleControllerBase battle) where T : MonoBehaviour
        {
            return battle.GetComponentInChildren<T>();
        }

        [Fact]
        public void ATappedCheckpointShowsItsOpponentAndItsBattlePlaysUntilThePlayerGivesUpAndGoesBackToTheMap()
        {
            // A checkpoint not reached takes no tap; a reached one shows its opponent and rewards.
            var map = OpenWorldMap();
            Assert.Equal(AlertStatus.Hidden, TapCheckpoint(map, Campaign.GetCheckpoint(0, 1)).Status);
            var alert = TapCheckpoint(map, Campaign.GetCheckpoint(0, 0));
            Assert.Equal(AlertStatus.Shown, alert.Status);
            var texts = alert.GetComponentsInChildren<Text>(true).Select(text => text.text).ToList();
            Assert.Contains("Frozen Wastes", texts);
            Assert.Contains("+20", texts);
            Assert.Equal(8, alert.GetComponentsInChildren<UICardPresenter>().Length);
            // Next shows the next territory's current checkpoint once it is unlocked; previous
            // comes back.
            Button next = alert.GetComponentsInChildren<Button>(true).Single(b => b.name == "nextButton");
            Assert.False(next.interactable);
            Campaign.GetTerritory(1).Unlock();
            alert.Hide();
            alert = TapCheckpoint(map, Campaign.GetCheckpoint(0, 0));
            Assert.True(next.interactable);
            TestGame.Press(alert, "nextButton");
            Assert.Contains(alert.GetComponentsInChildren<Text>(true), text => text.text == "Battleground 2");
            Assert.False(next.interactable);
            TestGame.Press(alert, "previousButton");
            Assert.Contains(alert.GetComponentsInChildren<Text>(true), text => text.text == "Frozen Wastes");

            var battle = StartBattle(alert);
            var links = battle.GetComponent<BattleSceneLinks>();
            Assert.Same(Campaign.GetCheckpoint(0, 0), battle.CheckPoint);
            Assert.Equal("3:00", links.timing.text);
            Assert.Equal(0.3f, battle.Opponent.EnergyGainPerSecond);

            // A hand card dropped on a slot is played and paid for.
            var card = battle.Player.Hand[0];
            float energy = battle.Player.CurrentEnergy;
            BattleTests.DropOnSlot(links.handCardSlots[0].Card, links.playerTableCardSlots[0]);
            Assert.Same(card, battle.Player.Table[0].OriginalCard);
            Assert.Equal(energy - card.EnergyCost, battle.Player.CurrentEnergy, 3);
            Assert.True(EngineLoop.RunUntil(() => battle.Opponent.Table.Any(c => c != null), 30));
            Assert.Equal("2:", links.timing.text.Substring(0, 2));

            // A tap on a hand card shows what it is.
            links.handCardSlots[1].Card.OnPointerClick(new PointerEventData(null));
            EngineLoop.RunSeconds(0.5f);
            var info = AlertController.Instance.GetAlert<CardInfoAlert>();
            Assert.Equal(AlertStatus.Shown, info.Status);
            Assert.Same(battle.Player.Hand[1].Properties, info.Card.Card);
            TestGame.Press(info, "OnCloseClicked");

            // The speed button halves the battle clock, and the energy gained with it.
            TestGame.Press(battle, "SpeedButton");
            float elapsed = battle.SecondsElapsedInBattle;
            energy = battle.Player.CurrentEnergy;
            EngineLoop.RunSeconds(1);
            Assert.Equal(elapsed + 0.5f, battle.SecondsElapsedInBattle, 1);
            Assert.Equal(energy + 0.2f, battle.Player.CurrentEnergy, 1);

            // The pause button stops the battle behind its alert; giving up there, confirmed, shows
            // the defeat screen, then the map with the lost battle.
            Assert.True(ConfirmFromPauseAlert(battle, false));
            Assert.True(EngineLoop.RunUntil(() => Shown<DefeatScreenPresenter>(battle) != null, 5));
            // The battle clock stays where the battle ended.
            elapsed = battle.SecondsElapsedInBattle;
            EngineLoop.RunSeconds(1);
            Assert.Equal(elapsed, battle.SecondsElapsedInBattle);
            Assert.Equal(1, RootController.Instance.Player.BattlesLost);
            Assert.Equal(1, Campaign.GetCheckpoint(0, 0).TimesLost);
            TestGame.Press(Shown<DefeatScreenPresenter>(battle), "OnContinueButtonClicked");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("WorldMap").isLoaded && SceneManager.sceneCount == 1, 10));
            var entryPoint = UnityEngine.Object.FindObjectOfType<WorldMapSceneEntryPoint>();
            Assert.True(entryPoint.NavigatedFromLostBattle);
            Assert.Same(Campaign.GetCheckpoint(0, 0), entryPoint.LostBattleCheckpoint);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AWonBattleShowsTheVictoryScreenPaysItsCoinsAndTheGoodyOncePromisesAPackAndAdvancesTheTerritory()
        {
            var player = RootController.Instance.Player;
            var checkpoint = Campaign.GetCheckpoint(0, 0);
            checkpoint.EnableGoody();
            long coins = player.Coins;
            var battle = StartBattle(TapCheckpoint(OpenWorldMap(), checkpoint));
            var links = battle.GetComponent<BattleSceneLinks>();

            // Sent to the background, the battle pauses behind its pause alert and the screen may
            // sleep; closing the alert goes on.
            var wakeLock = UnityEngine.Object.FindObjectOfType<WakeLock>();
            Assert.True(wakeLock.IsLockEnabled);
            EngineLoop.ApplicationPause(true);
            EngineLoop.ApplicationPause(false);
            EngineLoop.RunSeconds(0.5f);
            Assert.True(battle.IsPaused);
            Assert.False(wakeLock.IsLockEnabled);
            TestGame.Press(AlertController.Instance.GetAlert<BattlePauseAlert>(), "OnCloseButtonClick");
            EngineLoop.RunSeconds(0.5f);
            Assert.False(battle.IsPaused);

            // Restarting from the pause alert, confirmed, loads the checkpoint's battle anew.
            Assert.True(ConfirmFromPauseAlert(battle, true));
            var first = battle;
            Assert.True(EngineLoop.RunUntil(() =>
            {
                var entryPoint = UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>();
                battle = entryPoint == null ? null : (BattleControllerCheckpoint)entryPoint.CurrentBattleController;
                return battle != null && battle != first && battle.IsStarted;
            }, 20));
            Assert.Same(checkpoint, battle.CheckPoint);
            links = battle.GetComponent<BattleSceneLinks>();

            BattleTests.WinAgainstAnOpponentOneHitFromDefeat(battle);
            Assert.True(EngineLoop.RunUntil(() => Shown<VictoryScreenPresenter>(battle) != null, 5));
            Assert.Equal(links.victoryBackgroundColor, links.background.color);

            // The coins shown are paid: the checkpoint's 20 and a tenth to three tenths of it from
            // the goody, which is gone now.
            var victory = Shown<VictoryScreenPresenter>(battle);
            long won = long.Parse(victory.transform.Find("Coins").GetComponent<Text>().text);
            Assert.InRange(won, 22, 26);
            Assert.Equal(coins + won, player.Coins);
            Assert.False(checkpoint.HasGoody);
            Assert.Equal(1, checkpoint.TimesWon);
            Assert.Equal(1, Campaign.GetTerritory(0).CurrentCheckpoint);
            Assert.Single(RootController.Instance.CardPackController.GetOccupiedSlots());
            Assert.Equal("Starting pack", victory.transform.Find("Reward").GetComponent<Text>().text);

            TestGame.Press(victory, "OnContinueButtonClicked");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 10));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheBossCheckpointShowsItsFirstVictoryCardItsBattleStartsAfterTheBossTutorialAndItsWinUnlocksTheNextTerritory()
        {
            Campaign.GetCheckpoint(0, 0).BattleEnded(true);
            Campaign.GetCheckpoint(0, 1).BattleEnded(true);
            var boss = Campaign.GetCheckpoint(0, 2);
            var alert = TapCheckpoint(OpenWorldMap(), boss);
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.Equal(boss.Properties.FirstVictoryRewardCard, alert.GetComponentInChildren<WorldmapCardPresenter>().Card.BaseKey);
            Assert.Contains(alert.transform.Find("bossReward").GetComponentsInChildren<Text>(), text => text.text == "x1");

            TestGame.Press(alert, "OnBattleClicked");
            TutorialTests.ReadAndTap<BossBattleTutorial>(TutorialController.BossBattleTutorialKey);
            var battle = (BattleControllerCheckpoint)UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>().CurrentBattleController;
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 15));
            Assert.Same(boss, battle.CheckPoint);
            // The player's side holds the active deck at the health of the player's level; the boss's
            // the cards campaign_1_3 lists at their levels, at the health of its XP level 3.
            Assert.True(new HashSet<PlayerCard>(RootController.Instance.Player.ActiveBattleDeck).SetEquals(Cards(battle.Player)));
            Assert.Equal(RootController.Instance.Player.MaxHealth, battle.Player.MaxHealth);
            Assert.Equal(
                new[] { "acolyte:2", "archer:2", "footman:2", "knight:1", "mystic:1", "scout:2", "shieldbearer:2", "wolf:2" },
                Cards(battle.Opponent).Select(card => card.ToString()).OrderBy(text => text));
            Assert.Equal(1140f, battle.Opponent.MaxHealth);

            // Won, the boss unlocks the next territory, sends this one back to its first checkpoint
            // and leaves a goody on a later one; the next start finds them so.
            BattleTests.WinAgainstAnOpponentOneHitFromDefeat(battle);
            Assert.True(EngineLoop.RunUntil(() => Shown<VictoryScreenPresenter>(battle) != null, 5));
            TestGame.StartMain();
            Assert.True(Campaign.GetTerritory(1).IsUnlocked);
            Assert.Equal(0, Campaign.GetTerritory(0).CurrentCheckpoint);
            Assert.NotEqual(0, Assert.Single(Campaign.GetTerritory(0).Checkpoints, c => c.HasGoody).CheckpointIndex);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>The cards of a side not yet played: its stack and its hand.</summary>
        private static IEnumerable<PlayerCard> Cards(BattlePlayer side)
        {
            return side.Stack.Concat(side.Hand).Where(card => card != null);
        }

        /// <summary>
        /// Until the PvP loader's battle has started: its match-found and versus screens are timed
        /// by the wall clock.
        /// </summary>
        private static BattleControllerPvp StartedPvpBattle()
        {
            BattleControllerPvp battle = null;
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            while ((battle == null || !battle.IsStarted) && DateTime.UtcNow < deadline)
            {
                EngineLoop.Frame();
                System.Threading.Thread.Sleep(5);
                var entryPoint = UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>();
                battle = entryPoint == null ? null : (BattleControllerPvp)entryPoint.CurrentBattleController;
            }
            Assert.True(battle.IsStarted);
            return battle;
        }

        [Fact]
        public void TournamentAndPvpBattlesStartedByThePvpLoaderPlayInTheBattleViewToTheirEndScreens()
        {
            GameServer.Reset();
            BattleTests.EnterTournament();
            var tournaments = RootController.Instance.GameSparksControllerGame.TournamentController;
            long trophies = tournaments.CurrentTournament.Trophies;

            // The PvP view's battle button: the loader finds a match, shows the versus (timed by
            // the wall clock), then the battle scene loads.
            new TournamentMatchmakingPresenter().GetMatchAndStartBattle();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("PvpLoadingScreen").isLoaded, 5));
            var battle = StartedPvpBattle();
            Assert.Equal("TournamentBattle", battle.name);
            var links = battle.GetComponent<BattleSceneLinks>();
            Assert.True(links.physicsRaycaster.enabled);
            Assert.Equal(Constants.PlayerHandSize, links.handCardSlots.Count(slot => slot.Card.gameObject.activeSelf));
            Assert.True(EngineLoop.RunUntil(() => links.opponentTableCardSlots.Any(slot => slot.Card.Card != null), 30));

            // The player does not play: the AI wins, the loss reaches the tournament and its
            // defeat screen offers another battle or stop.
            Assert.True(EngineLoop.RunUntil(() => Shown<TournamentDefeatScreenPresenter>(battle) != null, 400));
            var defeat = Shown<TournamentDefeatScreenPresenter>(battle);
            Assert.False(links.uiRoot.activeSelf);
            Assert.Equal(links.defeatBackgroundColor, links.background.color);
            Assert.Equal(((int)battle.Player.CurrentHealth).ToString(), links.playerHealth.GetComponentInChildren<Text>(true).text);
            Assert.True(defeat.transform.Find("StopButton").gameObject.activeSelf);
            Assert.True(tournaments.CurrentTournament.Trophies < trophies);
            TestGame.Press(defeat, "StopButton");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 10));
            EngineLoop.RunSeconds(1);
            Assert.Equal("PvpView", NavigationController.Instance.CurrentView.ViewName);

            // A PvP battle outside the tournament plays in the same view: it offers no restart, and
            // giving up ends on the PvP defeat screen, which goes on to the PvP scene.
            PvpLoader.LoadScene("BattleView", OnlinePlayer.CreateFromPlayer(RootController.Instance.Player), false, 0);
            battle = StartedPvpBattle();
            Assert.Equal("PvpBattle", battle.name);
            Assert.False(ConfirmFromPauseAlert(battle, false));
            Assert.True(EngineLoop.RunUntil(() => Shown<PvpDefeatScreenPresenter>(battle) != null, 5));
            Assert.Equal(1, RootController.Instance.Player.PvpBattlesLost);
            TestGame.Press(Shown<PvpDefeatScreenPresenter>(battle), "OnContinueButtonClicked");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_PVP).isLoaded && SceneManager.sceneCount == 1, 10));
            Assert.Empty(EngineLoop.Exceptions);
            GameServer.Reset();
        }
    }
}
