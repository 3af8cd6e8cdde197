/*
 * Sets up the battle scene when it loads. It picks one of four serialized battle controllers based
 * on the incoming scene data and tutorial state, resets and activates it, and announces the choice
 * through OnBattleControllerSelectedEvent. The battle is not started in OnSceneLoaded: it waits
 * for the loader's next SceneLoadedEvent, after which StartBattle chooses between running the
 * tutorial battle, launching a tutorial or starting the normal countdown. _checkpoint carries the
 * checkpoint from setup to that later decision.
 */
using System;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Tutorial;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class BattleSceneEntryPoint : SceneEntryPoint
    {
        public event Action<BattleControllerBase> OnBattleControllerSelectedEvent;

        public BattleControllerBase CurrentBattleController { get { return _baseBattleController; } }
        [SerializeField]
        BattleControllerCheckpoint _regularBattleController;
        [SerializeField]
        BattleControllerTutorial _tutorialBattleController;
        [SerializeField]
        BattleControllerPvp _pvpBattleController;
        /// <summary>
        /// The tournament controller is also a BattleControllerPvp; the IsTournamentBattle flag
        /// decides which of the two instances is used.
        /// </summary>
        [SerializeField]
        BattleControllerPvp _tournamentBattleController;

        BattleControllerBase _baseBattleController;

        private const string ArgOpponentType = "OpponentType";
        private const string ArgCheckpointId = "CheckpointId";

        private CheckpointData _checkpoint;

        private enum OpponentType
        {
            Checkpoint,
            Unknown
        }

        /// <summary>
        /// Branch order matters: BattleSceneData wins over a pending battle tutorial, and a pending
        /// tutorial wins over PvP data. If no branch matches, no controller is selected on this
        /// load.
        /// </summary>
        public override void OnSceneLoaded(ISceneData data)
        {
            // Cleared on each load so the boss-tutorial check in StartBattle never sees a previous
            // battle's checkpoint. It stays null for tutorial and PvP battles.
            _checkpoint = null;
            var tutorialController = MELROREN.Controller.RootController.Instance.TutorialController;
            if (data is BattleSceneData)
            {
                var battleData = (BattleSceneData)data;
                SelectBattleController(_regularBattleController);
                _regularBattleController.SetupBattle(battleData);
                _checkpoint = battleData.Checkpoint;
            }
            else if (tutorialController.ShouldStartBattleTutorial())
            {
                var battleTutorial = tutorialController.StartNextBattleTutorial();

                SelectBattleController(_tutorialBattleController);
                _tutorialBattleController.SetupBattle(battleTutorial);
            }
            else if (data is PvpBattleSceneData)
            {
                var isTournament = ((PvpBattleSceneData)data).IsTournamentBattle;
                var controller = isTournament ? _tournamentBattleController : _pvpBattleController;

                SelectBattleController(controller);
                controller.SetupBattle((PvpBattleSceneData)data);
            }

            //Battle starts after scene is faded in
            Loader.SceneLoadedEvent += OnLoaderFadeOutCompleted;
        }

        private void OnLoaderFadeOutCompleted(string scene)
        {
            // Unsubscribes first so the handler runs only once, on the first load event after this
            // scene's setup.
            Loader.SceneLoadedEvent -= OnLoaderFadeOutCompleted;
            StartBattle();
        }

        private void SelectBattleController(BattleControllerBase controller)
        {            
            _baseBattleController = controller;
            // Reset runs before activation and before listeners are notified, so subscribers see
            // the controller in its reset state.
            _baseBattleController.Reset();

            _baseBattleController.gameObject.SetActive(true);
            EventTools.Fire(OnBattleControllerSelectedEvent, _baseBattleController);
        }

        private void StartBattle()
        {
            var tutorialController = RootController.Instance.TutorialController;
            // Only the final branch calls StartBattleAfterCountdown. The first-official and boss
            // tutorial branches do not call it here.
            if (_baseBattleController == _tutorialBattleController)
            {
                _tutorialBattleController.StartBattle();
            }
            else if (tutorialController.ShouldStartFirstOfficialBattleTutorial())
            {
                tutorialController.StartFirstOfficialBattleTutorial();
            }
            else if (tutorialController.ShouldStartBossBattleTutorial(_checkpoint))
            {
                tutorialController.StartBossBattleTutorial();
            }
            else
            {
                _baseBattleController.StartBattleAfterCountdown();
                tutorialController.StartAbilitiesTutorial();
            }
        }
    }
}
