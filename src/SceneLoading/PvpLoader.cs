/*
 * Loading screen for PvP battles that runs matchmaking alongside the scene load. Start begins a
 * spinner, match-found and versus animation while asking the tournament controller for a match;
 * the scene load starts only when that request answers. On success, the opponent is stored in the
 * scene data and the recorded PvP target loads, with activation held until the animation reaches
 * the versus screen and 2.5 seconds have passed. On failure, it loads the main scene with an error
 * message instead.
 */
using System;
using System.Collections;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.UI.PvP;
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class PvpLoader : Loader
    {
        private const string SCENE_LOADING = "PvpLoadingScreen";

        private const float EntryAnimationDuration = 1.5f;
        private const float MatchFoundAnimationDuration = 1.0f;

        private const float MinimumSpinnerDuration = 3.5f;
        private const float MinimumVersusDuration = 1.5f;

        private const float FadeDurationInSec = 0.7f;

        private static readonly int ExitTriggerHash = Animator.StringToHash("Exit");

        [SerializeField]
        private CanvasGroup uiGroup;

        [SerializeField]
        [Space]
        private GameObject versusRoot;

        [SerializeField]
        private GameObject spinnerRoot;

        [SerializeField]
        private GameObject matchFoundRoot;

        [Header("Versus")]
        [SerializeField]
        private PvpPlayerInfo player;

        [SerializeField]
        private PvpPlayerInfo opponent;

        [SerializeField]
        private Animator animator;

        private Coroutine _animationRoutine;

        private bool _matchAvailable;
        /// <summary>
        /// Set by CoDoAnimation once the versus entry has played, or directly when matchmaking
        /// fails so the redirect is not held back.
        /// </summary>
        private bool _allowSceneActivation;

        protected override bool AllowSceneActivation => base.AllowSceneActivation && _allowSceneActivation;

        protected override float MinWaitTime => 2.5f;

        public static void LoadScene(string scene, OnlinePlayer player, bool isTournamentBattle, int previousLeague)
        {
            PvpBattleSceneData data = new PvpBattleSceneData
                                      {
                                          Player = player,
                                          IsTournamentBattle = isTournamentBattle,
                                          PreviousLeague = previousLeague
                                      };
            LoadSceneWithScene(scene, data, SCENE_LOADING);
        }

        protected override void Awake()
        {
            base.Awake();

            animator.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the base Start, so no load begins until RetrieveMatch answers.
        /// </summary>
        protected override void Start()
        {
            TournamentController tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
            Player localPlayer = RootController.Instance.Player;

            _animationRoutine = StartCoroutine(CoDoAnimation());

            tournamentController.RetrieveMatch(localPlayer, result =>
            {
                if (!result.Success)
                {
                    ErrorTextSceneData data = new ErrorTextSceneData(Localization.Key("pvp_server_unavailable"));

                    StopCoroutine(_animationRoutine);
                    _allowSceneActivation = true;
                    // Redirects to the main scene with the error text in place of the battle
                    // target and data recorded by LoadScene.
                    StartSceneLoad("Main", data);
                }
                else
                {
                    _matchAvailable = true;

                    // SceneData is the PvpBattleSceneData built in LoadScene. The opponent is
                    // filled in within the same callback that sets _matchAvailable, before
                    // CoDoAnimation resumes and reads it.
                    PvpBattleSceneData data = (PvpBattleSceneData)SceneData;
                    data.Opponent = tournamentController.StartMatch();

                    StartSceneLoad();
                }
            });
        }

        protected override IEnumerator Fade(bool fadeIn)
        {
            if (!fadeIn)
            {
                // Fading out first waits for the whole animation routine, including the final
                // versus hold, then plays the versus exit animation if that screen is showing.
                yield return _animationRoutine;
                _animationRoutine = null;

                if (versusRoot.activeSelf)
                {
                    animator.SetTrigger(ExitTriggerHash);
                }
            }

            // A linear alpha ramp over 0.7 seconds of scaled time, reversed when fading out. The
            // clamp leaves alpha exactly at its end value on the last frame.
            float time = 0.0f;
            while (time < FadeDurationInSec)
            {
                time += Time.deltaTime;

                float progress = time / FadeDurationInSec;
                progress = Mathf.Clamp01(progress);
                if (!fadeIn)
                {
                    progress = 1.0f - progress;
                }

                uiGroup.alpha = progress;
                yield return null;
            }
        }

        /// <summary>
        /// Sets minimum on-screen times: the spinner shows for at least 3.5 seconds and until a
        /// match is available, then match found shows for 1 second. The versus screen then shows
        /// for 1.5 seconds before activation is allowed, plus 1.5 more before the routine ends, so
        /// it is visible for at least 3 seconds before the fade.
        /// </summary>
        private IEnumerator CoDoAnimation()
        {
            SetEnabledRoot(spinnerRoot);
            yield return StartCoroutine(WaitForSeconds(MinimumSpinnerDuration));

            while (!_matchAvailable)
            {
                yield return null;
            }

            SetEnabledRoot(matchFoundRoot);
            yield return StartCoroutine(WaitForSeconds(MatchFoundAnimationDuration));

            PvpBattleSceneData sceneData = (PvpBattleSceneData)SceneData;
            player.Init(sceneData.Player.Name, sceneData.Player.Trophies);
            opponent.Init(sceneData.Opponent.Name, sceneData.Opponent.Trophies);

            SetEnabledRoot(versusRoot);
            yield return StartCoroutine(WaitForSeconds(EntryAnimationDuration));

            _allowSceneActivation = true;

            yield return StartCoroutine(WaitForSeconds(MinimumVersusDuration));
        }

        /// <summary>
        /// Measures wall-clock time with DateTime, checked once per frame, so Time.timeScale has no
        /// effect on it.
        /// </summary>
        private IEnumerator WaitForSeconds(float seconds)
        {
            DateTime start = DateTime.UtcNow;
            while ((DateTime.UtcNow - start).TotalSeconds < seconds)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Shows only the given root and hides the other two.
        /// </summary>
        private void SetEnabledRoot(GameObject root)
        {
            versusRoot.SetActive(versusRoot == root);
            spinnerRoot.SetActive(spinnerRoot == root);
            matchFoundRoot.SetActive(matchFoundRoot == root);
        }
    }
}
