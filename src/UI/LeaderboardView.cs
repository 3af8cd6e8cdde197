/*
 * Shows a leaderboard tab by fetching up to entryCount rows and filling pooled presenter rows
 * under content. One frame later it scrolls to the current user's row. UpdateLeaderboard is the
 * single decision point: enabling, ShowContent(true), NotifyLeaderboardChanged and tournament
 * changes all route through it. It either starts a fetch or clears the rows, depending on
 * ShouldPresentLeaderboard. A fetch first waits for GS.Available, and
 * _isFetchingCurrentLeaderboard allows only one at a time. Subclasses change the show-or-clear
 * decision and react through OnEntriesSet and OnEntriesCleared.
 */
using System.Collections;
using Invoker;
using IXBERO;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.UI.TabSystem;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks;

namespace MELROREN.UI
{
    public class LeaderboardView : TabContentView
    {
        /// <summary>
        /// Both flags go unchanged to GetLeaderboardData as request options.
        /// </summary>
        [SerializeField] private bool aroundMe;
        [SerializeField] private bool friendsOnly;
        [SerializeField] private GameObject entryPresenterPrefab;
        /// <summary>
        /// Number of rows requested per fetch; inside SetEntries a local of the same name hides
        /// this field.
        /// </summary>
        [SerializeField] private int entryCount = 100;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private Transform content;

        private GameSparksControllerForever _gs;
        private GameSparksAuthenticator _auth;
        private bool _isFetchingCurrentLeaderboard;
        /// <summary>
        /// Board index of the signed-in user's row from the last SetEntries, or -1 when absent;
        /// only the scroll step reads it.
        /// </summary>
        private int _lastPlayerIndex = -1;
        
        private readonly Pool<LeaderboardEntryPresenter> _entriesPool;

        public LeaderboardView()
        {
            // The pool is given InstantiateEntry, which creates each new row already parented
            // under content.
            _entriesPool = new Pool<LeaderboardEntryPresenter>(InstantiateEntry);
        }
        
        /// <summary>
        /// Looked up from RootController on first access and cached; Authenticator resolves itself
        /// through this property the same way.
        /// </summary>
        protected GameSparksControllerForever GameSparksController
        {
            get
            {
                if (_gs == null)
                {
                    _gs = RootController.Instance.GameSparksControllerForever;
                }
                return _gs;
            }
        }

        protected GameSparksAuthenticator Authenticator
        {
            get
            {
                if (_auth == null)
                {
                    _auth = GameSparksController.Authenticator;
                }
                return _auth;
            }
        }

        /// <summary>
        /// OnEntriesSet runs after every fetch result that reaches the view, success or failure;
        /// OnEntriesCleared runs after rows are cleared because ShouldPresentLeaderboard said no.
        /// </summary>
        protected virtual void OnEntriesSet() { }
        protected virtual void OnEntriesCleared() { }
        
        /// <summary>
        /// Decides whether the current leaderboard should be presented.
        /// </summary>
        /// <returns>True to show the leaderboard, false to hide it.</returns>
        protected virtual bool ShouldPresentLeaderboard()
        {
            return IsShown;
        }

        /// <summary>
        /// Fetches immediately on enable; the subscription lets tournament changes refresh the
        /// board and is undone in OnDisable.
        /// </summary>
        protected virtual void OnEnable()
        {
            UpdateLeaderboard();
            RootController.Instance.GameSparksControllerGame.TournamentController.TournamentChangedEvent += OnTournamentChanged;
        }

        protected virtual void OnDisable()
        {
            // Disabling stops a fetch coroutine still waiting for GameSparks; OnEnable starts one again.
            _isFetchingCurrentLeaderboard = false;
            RootController.Instance.GameSparksControllerGame.TournamentController.TournamentChangedEvent -= OnTournamentChanged;
        }

        public override void ShowContent(bool show)
        {
            base.ShowContent(show);
            if (show)
            {
                UpdateLeaderboard();
            }
        }

        public void NotifyLeaderboardChanged()
        {
            if (IsShown)
            {
                UpdateLeaderboard();
            }
        }

        protected void PresentCurrentLeaderboard()
        {
            // The flag stays set until the fetch callback runs or the view is disabled. Calls made
            // while it is set are dropped, not queued.
            if (!_isFetchingCurrentLeaderboard)
            {
                _isFetchingCurrentLeaderboard = true;
                StartCoroutine(PresentCurrentLeaderboardCo());
            }
        }

        IEnumerator PresentCurrentLeaderboardCo()
        {
            // Polls every 0.1 seconds with no timeout, so the coroutine lives until GS.Available
            // is true or the view is disabled.
            while (!GS.Available)
            {
                yield return new WaitForSeconds(0.1f);
            }

            GetLeaderboard();
        }
        
        private void GetLeaderboard()
        {
            GameSparksController.LeaderboardsController.GetLeaderboardData(
                entryCount,
                0,
                aroundMe,
                friendsOnly,
                result =>
                {
                    // Cleared before the destroyed-or-inactive check so a later enable can start a
                    // new fetch even when this result is discarded.
                    _isFetchingCurrentLeaderboard = false;
                    // Unity's == reports a destroyed component as null; the callback can arrive
                    // after the view is gone or disabled.
                    if (this == null || !isActiveAndEnabled) return;
                    // On failure the previous rows stay on screen, but OnEntriesSet and the scroll
                    // step still run.
                    if (result.Success)
                    {
                        SetEntries(result.Leaderboard);
                    }
                    OnEntriesSet();
                    // The scroll is deferred one frame, after the rows have been activated and
                    // reordered.
                    StartCoroutine(ActionRoutine.InvokeActionNextFrame(() =>
                    {
                        // Only the shown rows count, as the layout ignores hidden pooled rows.
                        // Absent or first player scrolls to the top (1). Index 25 of 101 rows
                        // gives 1 - 25/100 = 0.75.
                        var normalizedPos = _lastPlayerIndex <= 0 ? 1 : 1f - _lastPlayerIndex / (content.GetComponentsInChildren<LeaderboardEntryPresenter>().Length - 1f);
                        scrollRect.verticalNormalizedPosition = normalizedPos;
                    }));
                }
            );
        }

        private void SetEntries(LeaderboardsController.Leaderboard board)
        {
            // A null board counts as zero rows: every presenter ends up hidden and
            // _lastPlayerIndex stays -1, so the scroll goes to the top.
            var entryCount = board == null ? 0 : board.Count;
            var isLoggedIn = Authenticator.IsLoggedIn;
            // Guests see the localized ALDEFEN_MENU_YOU text instead of an account name.
            var displayName = isLoggedIn ? Authenticator.DisplayName : Localization.Key("ALDEFEN_MENU_YOU").Translate();
            // Reset for each board; e.g. a 3-row board with the user at index 2 leaves 2, and a
            // board without the user leaves -1.
            _lastPlayerIndex = -1;
            // All presenters are returned before reuse; each one taken is reactivated and moved
            // last, so sibling order matches board order.
            _entriesPool.ReturnAll();
            for (var i = 0; i < entryCount; i++)
            {
                var entry = board.Entries[i];
                var selected = entry.UserId == Authenticator.UserId;
                if (selected)
                {
                    _lastPlayerIndex = i;
                }
                var view = _entriesPool.Take();
                var go = view.gameObject;
                go.SetActive(true);
                go.transform.SetAsLastSibling();
                view.Selected = selected;
                view.PrimaryScore = (int) entry.Primary;
                // A guest's own row shows "?" instead of a rank; every other row shows its
                // localized integer rank.
                view.Rank = view.Selected && !isLoggedIn ? "?" : Localization.Integer(entry.Rank).Translate();
                view.PlayerName = view.Selected ? displayName : entry.DisplayName;
                view.LoggedIn = isLoggedIn;
                // The user's own row shows the local active battle deck rather than the deck
                // carried in the entry.
                view.Deck = entry.UserId == Authenticator.UserId ? RootController.Instance.Player.ActiveBattleDeck : entry.Deck;
            }
            // Presenters still left in Available, such as extras from a longer earlier board, are
            // hidden so no stale rows remain.
            foreach (var view in _entriesPool.Available)
            {
                view.gameObject.SetActive(false);
            }
        }

        private LeaderboardEntryPresenter InstantiateEntry()
        {
            var go = Instantiate(entryPresenterPrefab);
            // Passing false keeps the prefab's local position and scale under content instead of
            // preserving its world placement.
            go.transform.SetParent(content, false);
            return go.GetComponent<LeaderboardEntryPresenter>();
        }

        protected void ClearEntries()
        {
            // Every row is returned and deactivated, so nothing from the last board stays visible.
            _entriesPool.ReturnAll(item => item.gameObject.SetActive(false));
        }

        protected void UpdateLeaderboard()
        {
            if (ShouldPresentLeaderboard())
            {
                PresentCurrentLeaderboard();
            }
            else
            {
                ClearEntries();
                OnEntriesCleared();
            }
        }

        /// <summary>
        /// Handled through NotifyLeaderboardChanged, so a hidden tab ignores the change until it is
        /// shown again.
        /// </summary>
        private void OnTournamentChanged()
        {
            NotifyLeaderboardChanged();
        }
    }
}
