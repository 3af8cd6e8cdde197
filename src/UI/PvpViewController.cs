/*
 * Controls the PvP tournament tab. It checks a feature flag, fetches tournament data through the
 * TournamentController and reduces the result to one of six UI states; that state decides which
 * button, message, banner, league display and countdown are visible. RetrieveDataRoutine starts on
 * enable, on showing, after login registration, after a join attempt and on retry. While it runs,
 * the state reads as synchronizing, and when it ends it either refreshes the widgets or raises a
 * disabled overlay with a reason. The _isGivingRewards flag keeps league-reward animations and the
 * claimed-rewards alert from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks;
using IXBERO.Localization;
using IXBERO.UI;
using MELROREN.GameSparks;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;
using Localization = IXBERO.Localization.Localization;

namespace MELROREN.UI {
    public class PvpViewController : ViewController {
        /// <summary>
        /// Shown instead of View when the PvP feature flag is off; SetActiveView always toggles the
        /// two as opposites.
        /// </summary>
        [SerializeField] private GameObject disabledView;

        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private GameObject spinner;

        /// <summary>
        /// Overlay for connection and server failures, separate from disabledView. SetViewDisabled
        /// raises it, and only SetViewEnabled (from the retry button) clears it.
        /// </summary>
        [SerializeField] private GameObject disabledRoot;
        [SerializeField] private Text disabledReasonText;

        [SerializeField, Header("Tournaments")]
        private GameObject bannerTextJoined;

        [SerializeField]
        private GameObject bannerTextNotJoined;

        [SerializeField]
        private TMPro.TextMeshProUGUI bannerSubtitle;

        [SerializeField]
        private LeaguesPresenter leagues;

        [SerializeField]
        private GameObject timeLeftRoot;

        [SerializeField]
        private Text timeLeft;

        [SerializeField]
        private GameObject textWindowRoot;

        [SerializeField]
        private Text textWindow;

        [SerializeField]
        private GameObject loginButton;

        [SerializeField]
        private GameObject enterButton;

        [SerializeField]
        private GameObject battleButton;

        /// <summary>
        /// Longest time, in unscaled seconds, that RetrieveDataRoutine waits for the server
        /// connection to initialize before giving up with the internet-required message.
        /// </summary>
        [SerializeField]
        private float timeoutInSeconds = 10f;

        [SerializeField]
        private TournamentRewardPromisePresenter rewardPrefab;

        /// <summary>
        /// Seconds per unit, used by SetTimeLeft to split a duration into days, hours, minutes and
        /// seconds.
        /// </summary>
        private const int MinuteInSeconds = 60;
        private const int HourInSeconds = 3600;
        private const int DayInSeconds = 24 * 3600;

        /// <summary>
        /// Base keys handed to Localization.PluralKey together with a count, so each unit gets its
        /// singular or plural wording.
        /// </summary>
        private const string DaysKey = "days";
        private const string HoursKey = "hours";
        private const string MinutesKey = "minutes";
        private const string SecondsKey = "seconds";

        /// <summary>
        /// The precedence comes from the check order in DetermineState, not the enum order:
        /// NoConnection, ShouldLogin, SynchronizingWithServer, NoTournament, CanEnter, CanBattle.
        /// </summary>
        private enum UiState {
            SynchronizingWithServer = 0,
            NoConnection,
            ShouldLogin,
            NoTournament,
            CanEnter,
            CanBattle
        }

        /// <summary>
        /// Re-read from FeatureProperties on every OnShowing. It gates the profile-bar changes, the
        /// tournament-change subscription and the data refresh in the show and hide callbacks.
        /// </summary>
        private bool _isPvpTabEnabled;

        /// <summary>
        /// Set by UpdateData and cleared by EndDataRoutine; while it is non-null, DetermineState
        /// reports SynchronizingWithServer.
        /// </summary>
        private Coroutine _dataRoutine;
        /// <summary>
        /// Handle of the countdown coroutine; its null check keeps StartUpdatingTimeLeft from
        /// starting a second one.
        /// </summary>
        private Coroutine _timeLeftUpdateRoutine;
        private TournamentController _tournamentController;
        private GameSparksAuthenticator _auth;
        private Controller.GameSparksControllerForever _controller;
        /// <summary>
        /// Only assigned inside the wait block, so once true it stays true for this instance and
        /// later fetches skip the connection wait.
        /// </summary>
        private bool _hasInternet;
        private Action _optionalButtonAction;

        /// <summary>
        /// Shared guard for both reward paths. Every exit of a reward sequence must reset it,
        /// including a failed claim; otherwise later reward attempts return early.
        /// </summary>
        private bool _isGivingRewards;
        private TournamentMatchmakingPresenter _matchmakingPresenter;

        #region Properties

        public override string ViewName {
            get { return "PvpView"; }
        }

        public CanvasGroup CanvasGroup {
            get { return canvasGroup; }
        }

        private bool HasOpponents {
            get { return TournamentController.HasMatchAvailable; }
        }

        private bool HasTournament {
            get { return TournamentController.HasTournament; }
        }

        private bool HasEnteredTournament {
            get { return HasTournament && TournamentController.CurrentTournament.Entered; }
        }

        /// <summary>
        /// Zero without a tournament, otherwise EndTime minus DateTime.UtcNow. It turns negative
        /// after the end, e.g. an EndTime 90 seconds in the past gives -00:01:30.
        /// </summary>
        private TimeSpan TimeRemaining {
            get {
                if (!HasTournament) {
                    return TimeSpan.Zero;
                }

                return TournamentController.CurrentTournament.EndTime - DateTime.UtcNow;
            }
        }

        private bool IsRunningRoutine {
            get { return _dataRoutine != null; }
        }

        /// <summary>
        /// Cached from RootController on first use, like GSController and TournamentController
        /// below, so RootController must be ready before any of them is read.
        /// </summary>
        private GameSparksAuthenticator Authenticator {
            get {
                if (_auth == null) {
                    _auth = Controller.RootController.Instance.GameSparksControllerForever.Authenticator;
                }
                return _auth;
            }
        }

        private Controller.GameSparksControllerForever GSController {
            get {
                if (_controller == null) {
                    _controller = Controller.RootController.Instance.GameSparksControllerForever;
                }
                return _controller;
            }
        }

        private TournamentController TournamentController {
            get {
                if (_tournamentController == null) {
                    _tournamentController = Controller.RootController.Instance.GameSparksControllerGame.TournamentController;
                }
                return _tournamentController;
            }
        }

        /// <summary>
        /// Created on the first battle click and reused afterwards.
        /// </summary>
        private TournamentMatchmakingPresenter MatchmakingPresenter {
            get { return _matchmakingPresenter ?? (_matchmakingPresenter = new TournamentMatchmakingPresenter()); }
        }

        #endregion

        #region Monobehaviour Functions

        /// <summary>
        /// Starts a fetch immediately and fetches again whenever the authenticator raises
        /// RegisteredEvent; OnDisable and OnDestroy both detach that handler.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            UpdateData();
            Controller.RootController.Instance.GameSparksControllerForever.Authenticator.RegisteredEvent += UpdateData;
        }

        protected override void OnDisable() {
            base.OnDisable();
            Controller.RootController.Instance.GameSparksControllerForever.Authenticator.RegisteredEvent -= UpdateData;
        }

        /// <summary>
        /// TournamentChangedEvent is attached here and detached in OnHiding, so tournament changes
        /// only trigger reward claims while the view is showing or shown. The UpdateData call here
        /// restarts any fetch begun in OnEnable.
        /// </summary>
        protected override void OnShowing() {
            base.OnShowing();
            SetActiveView();

            if (_isPvpTabEnabled) {
                // Switches the profile bar only when navigation is actually heading to this view,
                // so a transition that merely passes through leaves the bar alone.
                UIBehaviourSingleton<NavigationController>.DoWith(nav => {
                    if (nav.TargetView == this) {
                        SetProfileBarVariant(ProfileBarPresenter.Variant.Tournament);
                    }
                }, null);
                Controller.RootController.Instance.GameSparksControllerGame.TournamentController.TournamentChangedEvent += GiveAvailableRewards;
                UpdateData();
            }
        }

        /// <summary>
        /// The fetch started in OnShowing may still be running here, in which case
        /// UpdateTournamentUi shows the checking-data message until EndDataRoutine refreshes again.
        /// </summary>
        protected override void OnShown() {
            base.OnShown();
            if (_isPvpTabEnabled) {
                SetProfileBarVariant(ProfileBarPresenter.Variant.Tournament);
                UpdateTournamentUi();
            }

            // Runs whether or not PvP is enabled; it only does work when RewardsController reports
            // pending rewards.
            GiveAvailableRewards();
        }

        protected override void OnHiding() {
            base.OnHiding();
            if (_isPvpTabEnabled) {
                SetProfileBarVariant(ProfileBarPresenter.Variant.Default);
            }
            Controller.RootController.Instance.GameSparksControllerGame.TournamentController.TournamentChangedEvent -= GiveAvailableRewards;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Controller.RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.PendingRewardsChangedEvent -= GiveAvailableRewards;
            Controller.RootController.Instance.GameSparksControllerForever.Authenticator.RegisteredEvent -= UpdateData;
        }

        #endregion

        public void OnLoginClicked() {
            IXBERO.AlertSystem.AlertController.Instance.Show<ALDEFENLoginAlert>();
        }

        public void OnEnterClicked() {
            EnterTournament();
        }

        public void OnBattleClicked() {
            MatchmakingPresenter.GetMatchAndStartBattle();
        }

        /// <summary>
        /// Clears the overlay first, because SetViewDisabled keeps its first reason for as long as
        /// the overlay stays up.
        /// </summary>
        public void OnRetryButtonClicked() {
            SetViewEnabled();
            UpdateData();
            UpdateTournamentUi();
        }

        private void SetActiveView() {
            _isPvpTabEnabled = new FeatureProperties().IsPvpEnabled;

            View.gameObject.SetActive(_isPvpTabEnabled);
            disabledView.SetActive(!_isPvpTabEnabled);
        }

        private void SetProfileBarVariant(ProfileBarPresenter.Variant variant) {
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => {
                bar.AnimateToVariant(variant);
            }, null);
        }

        /// <summary>
        /// Refreshes data and UI whenever the join alert is hidden, whatever the user chose there,
        /// so a successful join turns the enter button into the battle button.
        /// </summary>
        private void EnterTournament() {
            IXBERO.AlertSystem.AlertController.Instance.Show<JoinTournamentAlert>(alert => {
                alert.Initialize();
                alert.AddOnHiddenEvent(joinAlert => {
                    UpdateData();
                    UpdateTournamentUi();
                });
            });
        }

        private void ShowSpinner(bool show) {
            if (spinner.activeSelf != show) {
                spinner.SetActive(show);
            }
        }

        /// <summary>
        /// Animates league completion for each league from the highest already awarded up to
        /// untilLeague, or up to the tournament's current league when left at -1. Input on this
        /// view, the tab bar and the profile bar is blocked for the whole sequence. Example:
        /// highest awarded 2 and current league 5 awards and animates leagues 2, 3 and 4, then
        /// stops.
        /// </summary>
        private IEnumerator GiveLeagueRewards(int untilLeague = -1) {
            //Profile Bar should be closed and in invisible state so that animations don't overlap. That's why we activate the wait here
            if (_isGivingRewards || ViewStatus != ViewStatus.Shown) {
                yield break;
            }

            _isGivingRewards = true;
            canvasGroup.blocksRaycasts = false;
            UIBehaviourSingleton<TabBarController>.DoWith(bar => { bar.CanvasGroup.blocksRaycasts = false; }, null);
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => { bar.CanvasGroup.blocksRaycasts = false; }, null);
            yield return null;
            var tournament = TournamentController.CurrentTournament;
            var oldLeague = TournamentController.RewardsController.HighestAwardedLeague;
            var newLeague = untilLeague == -1 ? tournament.League : untilLeague;
            // Each league's rewards are started before its FinishLeague animation is awaited; the
            // post-increment passes the current league and then moves to the next one.
            while (oldLeague < newLeague) {
                TournamentController.RewardsController.StartAwardingLeagueRewards(oldLeague);
                yield return leagues.FinishLeague(oldLeague++);
            }
            UIBehaviourSingleton<ProfileBarPresenter>.DoWith(bar => { bar.CanvasGroup.blocksRaycasts = true; }, null);
            UIBehaviourSingleton<TabBarController>.DoWith(bar => { bar.CanvasGroup.blocksRaycasts = true; }, null);
            canvasGroup.blocksRaycasts = true;
            _isGivingRewards = false;
        }

        /// <summary>
        /// this == null is Unity's destroyed-object check, so a late event reaching a destroyed
        /// view does nothing. The flag is released when nothing is pending, when the claim fails,
        /// or when the rewards alert is hidden.
        /// </summary>
        private void GiveAvailableRewards() {
            if (_isGivingRewards || this == null) {
                return;
            }
            _isGivingRewards = true;

            if (TournamentController.RewardsController.HasPendingRewards) {
                TournamentController.RewardsController.ClaimRewards(result => {
                    if (result.Success == false) {
                        _isGivingRewards = false;
                        return;
                    }
                    //First start new server sync
                    Action synchronizeAction = () => {
                        IXBERO.AlertSystem.AlertController.Instance.Show<TournamentRewardsAlert>(alert => {
                            alert.SetData(TournamentController.RewardsController.StartAwardingTournamentRewards());
                            alert.AddOnHiddenEvent( hiddenAlert => {
                                _isGivingRewards = false;
                            });
                        });
                    };

                    Controller.RootController.Instance.GameSparksControllerGame.CloudSaveController.SynchronizeCloudSaveBeforeCallback(synchronizeAction);
                });
            } else {
                _isGivingRewards = false;
            }
        }

        /// <summary>
        /// Sums the coin and diamond amounts and appends card rewards to cards; other reward types
        /// are ignored. The card-pack list is cleared before each add, so it ends up holding only
        /// the last pack seen. Example: coin rewards of 50 and 25 give coins 75. Both lists must be
        /// non-null.
        /// </summary>
        private static void DetermineRewardData(Reward[] rewards, out int coins, out int diamonds, List<CardPackReward> cardpacks, List<CardReward> cards) {
            coins = 0;
            diamonds = 0;
            foreach (var reward in rewards) {
                switch (reward.RewardType) {
                    case RewardType.Coins:
                        coins += ((CoinReward)reward).Amount;
                        break;
                    case RewardType.Diamonds:
                        diamonds += ((DiamondReward)reward).Amount;
                        break;
                    case RewardType.CardPack:
                        cardpacks.Clear();
                        cardpacks.Add((CardPackReward)reward);
                        break;
                    case RewardType.Card:
                        cards.Add((CardReward)reward);
                        break;
                }
            }
        }

        /// <summary>
        /// The reason text is written only when the overlay turns on, so while it is already
        /// visible a later reason does not replace the first.
        /// </summary>
        private void SetViewDisabled(Localization.RawString reason) {
            if (!disabledRoot.activeSelf) {
                disabledRoot.SetActive(true);
                IXBERO.Localization.TextLocalizer.SetOriginalText(disabledReasonText, reason);
            }
        }

        private void SetViewEnabled() {
            if (disabledRoot.activeSelf) {
                disabledRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Derives the state once and drives every widget from it. Only NoConnection uses the
        /// disabled overlay instead of the text window. The banner and deck-power subtitle depend
        /// only on whether the tournament was entered, not on the state.
        /// </summary>
        private void UpdateTournamentUi() {
            var state = DetermineState();
            var showTextWindow = (state == UiState.SynchronizingWithServer || state == UiState.NoTournament || state == UiState.ShouldLogin);
            // True only for CanEnter and CanBattle, the two states in which a live tournament
            // exists.
            var showOpponents = !(state == UiState.SynchronizingWithServer || state == UiState.ShouldLogin || state == UiState.NoTournament || state == UiState.NoConnection);

            loginButton.SetActive(state == UiState.ShouldLogin);
            enterButton.SetActive(state == UiState.CanEnter);
            battleButton.SetActive(state == UiState.CanBattle);
            textWindowRoot.SetActive(showTextWindow);
            if (state == UiState.SynchronizingWithServer) {
                TextLocalizer.SetOriginalText(textWindow, Localization.Key("pvp_checking_data"));
            }
            else if (state == UiState.NoTournament) {
                TextLocalizer.SetOriginalText(textWindow, Localization.Key("no_active_tournament"));
            }
            else if (state == UiState.NoConnection) {
                SetViewDisabled(Localization.Key("pvp_server_unavailable"));
            }
            else if (state == UiState.ShouldLogin) {
                TextLocalizer.SetOriginalText(textWindow, Localization.Key("tournament_please_login"));
            }

            bannerTextJoined.SetActive(HasEnteredTournament);
            bannerTextNotJoined.SetActive(!HasEnteredTournament);
            if (HasEnteredTournament) {
                var tournamentProperties = new TournamentProperties();
                var deckpower = Controller.RootController.Instance.Player.ActiveDeckPower;
                // TournamentProperties maps the active deck power to the subtitle's localization
                // key.
                TextLocalizer.SetOriginalText(bannerSubtitle, Localization.Key(tournamentProperties.GetKeyForDeckPower(deckpower)));
            }
            if (HasTournament && showOpponents) {
                leagues.SetData(TournamentController.CurrentTournament);
                StartUpdatingTimeLeft();

                // check if league has changed and give rewards..
                if (HasEnteredTournament && TournamentController.RewardsController.HighestAwardedLeague != TournamentController.CurrentTournament.League) {
                    // GiveLeagueRewards returns at once while another reward sequence runs or the
                    // view is not fully shown, so starting it on every refresh does not stack
                    // animations.
                    StartCoroutine(GiveLeagueRewards());
                }
            }
            else {
                // Whenever there is no tournament or the state is not CanEnter or CanBattle, the
                // countdown stops and the league display resets.
                leagues.Reset();
                StopUpdatingTimeLeft();
            }
        }

        /// <summary>
        /// The checks run in a fixed priority: connectivity, login, running fetch, tournament
        /// existence and time left, entry. Example: logged in with the fetch finished and zero or
        /// negative time remaining gives NoTournament even though HasTournament is true.
        /// </summary>
        private UiState DetermineState() {
            if (!global::GameSparks.Core.GS.Available) {
                return UiState.NoConnection;
            }

            if (!Authenticator.IsLoggedIn) {
                return UiState.ShouldLogin;
            }

            if (IsRunningRoutine) {
                return UiState.SynchronizingWithServer;
            }

            if (!HasTournament || TimeRemaining.CompareTo(TimeSpan.Zero) <= 0) {
                return UiState.NoTournament;
            }

            if (!HasEnteredTournament) {
                return UiState.CanEnter;
            }

            return UiState.CanBattle;
        }

        private void ExecuteOptionalButtonAction() {
            if (_optionalButtonAction != null) {
                _optionalButtonAction.Invoke();
            }
        }

        /// <summary>
        /// Rounds to whole seconds (negative values become 0) and shows only the two largest units.
        /// Example: 93784 s is 1 day, 2 hours, 3 minutes, 4 seconds and shows as days 1 and hours
        /// 2; 3725 s shows hours 1 and minutes 2; 59 s shows minutes 0 and seconds 59.
        /// </summary>
        private void SetTimeLeft(TimeSpan timeSpan) {
            int rest = Mathf.Max(0, Mathf.RoundToInt((float)timeSpan.TotalSeconds));
            int days = rest / DayInSeconds;
            rest -= (days * DayInSeconds);
            int hours = rest / HourInSeconds;
            rest -= (hours * HourInSeconds);
            int minutes = rest / MinuteInSeconds;
            rest -= (minutes * MinuteInSeconds);

            string firstKey, secondKey;
            int firstKeyValue, secondKeyValue;

            // The units shift down once the larger one reaches zero, so anything under an hour
            // shows minutes and seconds.
            if (days > 0) {
                firstKey = DaysKey;
                firstKeyValue = days;
                secondKey = HoursKey;
                secondKeyValue = hours;
            } else if (hours > 0) {
                firstKey = HoursKey;
                firstKeyValue = hours;
                secondKey = MinutesKey;
                secondKeyValue = minutes;
            } else {
                firstKey = MinutesKey;
                firstKeyValue = minutes;
                secondKey = SecondsKey;
                secondKeyValue = rest;
            }

            // Each count is formatted through its own plural key before both are slotted into the
            // combined ends-in message.
            TextLocalizer.SetOriginalText(timeLeft,
                Localization.Format(Localization.Key("ends_in_days_hours_OR_hours_minutes_OR_minutes_seconds"),
                    Localization.Format(Localization.PluralKey(firstKey, firstKeyValue), Localization.Integer(firstKeyValue)),
                    Localization.Format(Localization.PluralKey(secondKey, secondKeyValue), Localization.Integer(secondKeyValue))));
        }

        /// <summary>
        /// Returns early while a countdown is already running, so repeated UI refreshes keep a
        /// single routine.
        /// </summary>
        private void StartUpdatingTimeLeft() {
            if (_timeLeftUpdateRoutine != null) {
                return;
            }
            _timeLeftUpdateRoutine = StartCoroutine(UpdateTimeLeft());
            timeLeftRoot.SetActive(true);
        }

        private void StopUpdatingTimeLeft() {
            timeLeftRoot.SetActive(false);
            if (_timeLeftUpdateRoutine != null) {
                StopCoroutine(_timeLeftUpdateRoutine);
                _timeLeftUpdateRoutine = null;
            }
        }

        /// <summary>
        /// Ticks once per second of scaled time. After the end it calls UpdateTournamentUi on each
        /// tick; with no time left, DetermineState can no longer return CanEnter or CanBattle, so
        /// StopUpdatingTimeLeft stops this routine.
        /// </summary>
        private IEnumerator UpdateTimeLeft() {
            while (true) {
                SetTimeLeft(TimeRemaining);
                if (TimeRemaining.CompareTo(TimeSpan.Zero) <= 0) {
                    UpdateTournamentUi();
                }
                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Restarts rather than queues: a running fetch is stopped, so only the newest one reaches
        /// EndDataRoutine.
        /// </summary>
        private void UpdateData() {
            if (_dataRoutine != null) {
                StopCoroutine(_dataRoutine);
                _dataRoutine = null;
            }
            _dataRoutine = StartCoroutine(RetrieveDataRoutine());
        }

        /// <summary>
        /// Every path ends in EndDataRoutine, which hides the spinner. When the user is not logged
        /// in it ends without a reason, so the UI refresh shows the login button.
        /// </summary>
        private IEnumerator RetrieveDataRoutine() {
            ShowSpinner(true);
            if (!Authenticator.IsLoggedIn) {
                EndDataRoutine();
                yield break;
            }

            // Polls each frame in unscaled time, so a zero timescale cannot stall the wait. It
            // stops once the connection is initialized or timeoutInSeconds has passed; with the
            // default of 10, it gives up 10 seconds after starting.
            if (!_hasInternet) {
                float startTime = Time.unscaledTime;
                float endTime = startTime + timeoutInSeconds;
                while ((GSController == null || !GSController.HasInitializedConnection) && Time.unscaledTime < endTime) {
                    yield return null;
                }
                _hasInternet = GSController != null && GSController.HasInitializedConnection;
                if (!_hasInternet) {
                    EndDataRoutine(Localization.Key("pvp_requires_internet"));
                    yield break;
                }
            }

            var callSuccess = false;
            var callDone = false;
            // The callback sets two flags that the loop below polls each frame, turning the
            // asynchronous fetch into a coroutine step; this wait has no time limit.
            TournamentController.FetchTournament(delegate(GameSparksControllerBase.Result result)
            {
                callSuccess = result.Success;
                callDone = true;
            });
            while (!callDone) {
                yield return null;
            }
            if (!callSuccess) {
                EndDataRoutine(Localization.Key("pvp_server_unavailable"));
                yield break;
            }

            EndDataRoutine();
        }

        /// <summary>
        /// _dataRoutine must be cleared before UpdateTournamentUi, or DetermineState would still
        /// report SynchronizingWithServer. A null key means success; any key raises the overlay and
        /// leaves the other widgets as they were.
        /// </summary>
        private void EndDataRoutine(Localization.RawString disableWithKey = null) {
            ShowSpinner(false);
            _dataRoutine = null;
            if (disableWithKey == null) {
                UpdateTournamentUi();
            } else {
                SetViewDisabled(disableWithKey);
            }
        }
    }
}
