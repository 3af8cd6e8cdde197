using System;
using System.IO;
using System.Linq;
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
    /// The campaign battle as the game runs it: a tap on a checkpoint of the world map, its alert,
    /// the battle scene and its end screens.
    /// </summary>
    public class CampaignBattleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "campaign-battle-tests-" + Guid.NewGuid().ToString("N"));

        public CampaignBattleTests()
        {
            Application.persistentDataPath = _folder;
            // A player past the battle tutorials, the first official battle's and the map's: battles
            // start with the countdown and the map shows no tutorial.
            TestGame.SaveBattleTutorialsFinished(TutorialController.FirstOfficialBattleTutorialKey, TutorialController.AbilitiesTutorialKey,
                TutorialController.WorldViewTutorialKey);
            EngineLoop.Reset();
            RootController.Delete();
            Host.Scenes.Start();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 20.0f));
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

        /// <summary>A tap on the checkpoint's presenter on the world map.</summary>
        private static CheckpointAlert TapCheckpoint(CheckpointData checkpoint, bool reached)
        {
            var presenter = new GameObject("Checkpoint", typeof(RectTransform)).AddComponent<CheckpointPresenter>();
            presenter.SetCheckpointData(checkpoint, reached);
            presenter.OnPointerClick(new PointerEventData(null));
            EngineLoop.RunSeconds(0.5f);
            return AlertController.Instance.GetAlert<CheckpointAlert>();
        }

        /// <summary>From the alert's battle button until the countdown has started the battle.</summary>
        private static BattleControllerCheckpoint StartBattle(CheckpointAlert alert)
        {
            alert.OnBattleClicked();
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>() != null, 10));
            var battle = (BattleControllerCheckpoint)UnityEngine.Object.FindObjectOfType<BattleSceneEntryPoint>().CurrentBattleController;
            Assert.True(EngineLoop.RunUntil(() => battle.IsStarted, 15));
            return battle;
        }

        private static T Shown<T>(BattleControllerBase battle) where T : MonoBehaviour
        {
            return battle.GetComponentInChildren<T>();
        }

        [Fact]
        public void ATappedCheckpointShowsItsOpponentAndItsBattlePlaysUntilThePlayerGivesUpAndGoesBackToTheMap()
        {
            // A checkpoint not reached takes no tap; a reached one shows its opponent and rewards.
            Assert.Equal(AlertStatus.Hidden, TapCheckpoint(Campaign.GetCheckpoint(0, 1), false).Status);
            var alert = TapCheckpoint(Campaign.GetCheckpoint(0, 0), true);
            Assert.Equal(AlertStatus.Shown, alert.Status);
            var texts = alert.GetComponentsInChildren<Text>(true).Select(text => text.text).ToList();
            Assert.Contains("battleground_1", texts);
            Assert.Contains("+20", texts);
            Assert.Equal(8, alert.GetComponentsInChildren<UICardPresenter>().Length);
            // Next shows the next territory's current checkpoint once it is unlocked; previous
            // comes back.
            Button next = alert.GetComponentsInChildren<Button>(true).Single(b => b.name == "nextButton");
            Assert.False(next.interactable);
            Campaign.GetTerritory(1).Unlock();
            alert.Hide();
            alert = TapCheckpoint(Campaign.GetCheckpoint(0, 0), true);
            Assert.True(next.interactable);
            alert.FireNextClickedEvent();
            Assert.Contains(alert.GetComponentsInChildren<Text>(true), text => text.text == "battleground_2");
            Assert.False(next.interactable);
            alert.FirePreviousClickedEvent();
            Assert.Contains(alert.GetComponentsInChildren<Text>(true), text => text.text == "battleground_1");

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

            // Half speed, then the pause alert; the battle stands still behind it.
            links.speedButton.GetComponent<SpeedButton>().OnClicked();
            float elapsed = battle.SecondsElapsedInBattle;
            EngineLoop.RunSeconds(1);
            Assert.Equal(elapsed + 0.5f, battle.SecondsElapsedInBattle, 1);
            links.pauseButton.GetComponent<PauseButton>().OnClicked();
            EngineLoop.RunSeconds(0.5f);
            var pause = AlertController.Instance.GetAlert<BattlePauseAlert>();
            Assert.Equal(AlertStatus.Shown, pause.Status);
            Assert.True(battle.IsPaused);

            // Give up, confirmed: the defeat screen, then back to the map with the lost battle.
            pause.OnGiveUpButtonClick();
            EngineLoop.RunSeconds(0.5f);
            CloudSaveTests.Answer(AlertController.Instance.GetAlert<GenericAlert>(), "yes");
            Assert.True(EngineLoop.RunUntil(() => Shown<DefeatScreenPresenter>(battle) != null, 5));
            Assert.Equal(1, RootController.Instance.Player.BattlesLost);
            Assert.Equal(1, Campaign.GetCheckpoint(0, 0).TimesLost);
            Shown<DefeatScreenPresenter>(battle).OnContinueButtonClicked();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("WorldMap").isLoaded && SceneManager.sceneCount == 1, 10));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
