/*
 * Runs the world map tutorial: two click-through texts, then guiding the player to the first
 * battleground and its battle button. The later steps advance on the map's territory selection
 * events instead of clicks. Selecting the first territory moves forward. Selecting the zoomed-out
 * index during the last step moves back one step. Three flags set per step decide how those events
 * and an upcoming scene load are handled. Any scene load ends the tutorial, and it counts as
 * completed only when the battle scene loads from the last step.
 */
using UnityEngine;
using MELROREN.Controller;
using Invoker;
using MELROREN.SceneLoading;
using IXBERO.Localization;

using MELROREN.Track;

namespace MELROREN.Tutorial {
    public class WorldMapTutorial : TutorialBase {
        private MapViewDirector _director;
        private bool _nextStepWhenZoomIn;
        private bool _prevStepWhenZoomOut;
        private bool _endTutorialWhenEnteringBattleScene;
        private Step _step;

        private const float FrozenWastesPointerRotation = 310.0f;
        private static readonly Vector2 FrozenWastesPointerOffset = new Vector2(-0.1f, 0.45f);

        /// <summary>
        /// Territory index the pointer and the zoom-in check target; the selection event reports
        /// ZoomOutIndex when the map returns to overview.
        /// </summary>
        private const int FrozenWastesIndex = 0;
        private const int ZoomOutIndex = -1;

        private enum Step {
            TutorialEntry,
            IntroduceTheBattlegroundsToThePlayer,
            ChallengePlayerToDefeatAllArenas,
            TellPlayerToGoToTheFirstBattleground,
            PointToFirstArena,
        }

        public WorldMapTutorial(TutorialController controller) : base(controller) {}

        public override void OnTutorialStarted() {
            base.OnTutorialStarted();
            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialWorldmapStart);

            SetVariables();
            RegisterEventHandlers();
            // Starts at the first real step; TutorialEntry has no case in GoToStep.
            GoToStep(Step.IntroduceTheBattlegroundsToThePlayer);
        }

        public override void OnTutorialEnded() {
            UnregisterEventHandlers();
            UnsetVariables();
            base.OnTutorialEnded();
        }

        private void SetVariables() {
            _director = Object.FindObjectOfType<MapViewDirector>();
            _nextStepWhenZoomIn = false;
            _prevStepWhenZoomOut = false;
            _endTutorialWhenEnteringBattleScene = false;
        }

        private void UnsetVariables() {
            _director = null;
        }

        private void RegisterEventHandlers() {
            Loader.InitializingEntryPointsEvent += OnSceneWillLoad;
            _director.MapPresenter.OnCameraChangedEvent += MapCameraChanged;
            _director.OnTerritorySelectedEvent += OnTerritoryChanged;
        }

        private void UnregisterEventHandlers() {
            // Removes handlers in the reverse order of registration, while _director is still set.
            _director.OnTerritorySelectedEvent -= OnTerritoryChanged;
            _director.MapPresenter.OnCameraChangedEvent -= MapCameraChanged;
            Loader.InitializingEntryPointsEvent -= OnSceneWillLoad;
        }


        private void GoToNextStep() {
            GoToStep(_step + 1);
        }

        private void GoToPrevStep() {
            // Only reached from PointToFirstArena, giving TellPlayerToGoToTheFirstBattleground.
            // That step resets the flags and navigates to the territory again.
            GoToStep(_step - 1);
        }

        private void GoToStep(Step nextStep) {
            _step = nextStep;
            switch(_step) {
                case Step.IntroduceTheBattlegroundsToThePlayer:
                    EnableScreenClick();
                    ShowCenterText(Localization.Key("tutorial_world_map_begin"));
                    RunOnClick(GoToNextStep);
                    break;
                case Step.ChallengePlayerToDefeatAllArenas:
                    ShowCenterText(Localization.Key("tutorial_world_map_goal"), pointer: false);
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TellPlayerToGoToTheFirstBattleground:
                    DisableScreenClick();
                    ShowCenterText(Localization.Key("tutorial_world_map_go_to_frozen_wastes"), pointer: false);
                    // Only a zoom-in on the first territory can advance from this step, since
                    // screen clicks are disabled.
                    _nextStepWhenZoomIn = true;
                    _prevStepWhenZoomOut = false;
                    _endTutorialWhenEnteringBattleScene = false;
                    _director.NavigateToTerritoryInOverviewMode(FrozenWastesIndex, new Vector2(0.0f, -0.25f));
                    // Places the pointer immediately; after this, each camera change moves it to
                    // follow the territory.
                    MapCameraChanged();
                    break;
                case Step.PointToFirstArena:
                    ShowCenterText(Localization.Key("tutorial_world_map_start_battle"), pointer: false);
                    PointAt("battleButtonWorldMap");
                    // Zooming back out now returns to the previous step, and entering a battle
                    // completes the tutorial.
                    _prevStepWhenZoomOut = true;
                    _endTutorialWhenEnteringBattleScene = true;
                    ShowAlertsInFrontOfTutorial();
                    break;
            }
        }

        #region Event handlers

        private void OnSceneWillLoad(string sceneName) {
            // The flag is cleared before EndTutorial, so a second load event cannot complete the
            // tutorial again. Any other scene load ends it as not completed.
            if(_endTutorialWhenEnteringBattleScene && sceneName == "BattleView") {
                _endTutorialWhenEnteringBattleScene = false;
                EndTutorial(true, true);
            } else {
                EndTutorial(false, true);
            }
        }

        private void OnTerritoryChanged(int battlegroundIndex) {
            // Each flag is cleared when used, so one selection event triggers one step change.
            if(_nextStepWhenZoomIn && battlegroundIndex == FrozenWastesIndex) {
                _nextStepWhenZoomIn = false;
                GoToNextStep();
            }
            else if(_prevStepWhenZoomOut && battlegroundIndex == ZoomOutIndex) {
                _prevStepWhenZoomOut = false;
                GoToPrevStep();
            }
        }

        #endregion

        private void PointAtFrozenWastes() {
            PointAtBattleground(FrozenWastesIndex, FrozenWastesPointerOffset, FrozenWastesPointerRotation);
        }

        private void PointAtBattleground(int battlegroundIndex, Vector2 pointerOffset, float pointerRotation) {
            PolygonCollider2D collider = _director.MapPresenter.GetTerritoryPresenter(battlegroundIndex).PolygonCollider;
            // Builds a rect from the collider's world bounds, using only x and y, and passes the
            // map camera so PointAt can place the pointer on it.
            var rect = Rect.MinMaxRect(collider.bounds.min.x, collider.bounds.min.y, collider.bounds.max.x, collider.bounds.max.y);
            PointAt(rect, _director.MapPresenter.MapCamera, pointerOffset, pointerRotation);
        }
        
        private void MapCameraChanged() {
            // Only the step that points at the territory tracks the camera; in the later step the
            // pointer targets the battle button instead.
            if(_step == Step.TellPlayerToGoToTheFirstBattleground) {
                PointAtFrozenWastes();
            }
        }
    }
}
