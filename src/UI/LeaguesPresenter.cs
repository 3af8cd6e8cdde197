/*
 * Builds the scrollable ladder of league rows, with the highest league at the top, and drives the
 * reward sequence when a league is finished. Two material copies made in Awake are shared by every
 * row for its checked and unchecked look. FillLeaguesList reuses rows, binds each to a league in
 * reverse order and scrolls to the current league one frame later. FinishLeague stops that pending
 * scroll, then chains scrolling, awarding and flipping for the finished league and the next one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Invoker;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.GameSparks;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public class LeaguesPresenter : MonoBehaviour
	{
		[SerializeField] private RectTransform leagueList;

		[SerializeField] private LeaguePresenter leaguePrefab;

		[SerializeField] private Material grayscaleMaterial;
		
		[SerializeField] private ScrollToPosition scroller;

		[SerializeField] private Transform diamondHudPosition;

		[SerializeField] private RectTransform flyingCurrenciesTransform;

		[SerializeField] private Transform screenCenterPosition;

		[SerializeField] private float scrollToRewardsMaxDuration;

		[SerializeField] private float scrollToNextLeagueMaxDuration;

		[SerializeField] private float flipDelay;

		private Material _checkedMaterial;
		private Material _uncheckedMaterial;

		private Tournament _tournament;
		private List<LeaguePresenter> _leaguePresenters = new List<LeaguePresenter>();
		private TournamentController _tournamentController;

		private IEnumerator _scrollToLeagueRoutine;

		private TournamentController TournamentController
		{
			get
			{
				if (_tournamentController == null)
				{
					_tournamentController = RootController.Instance.GameSparksControllerGame.TournamentController;
				}
				return _tournamentController;
			}
		}

		private void Awake()
		{
			// Copies are made so that toggling the grayscale keyword leaves the shared asset
			// alone; they must exist before FillLeaguesList passes them to new rows.
			_checkedMaterial = new Material(grayscaleMaterial);
			_checkedMaterial.EnableKeyword(Constants.MatGrayscaleKeyword);

			_uncheckedMaterial = new Material(grayscaleMaterial);
			_uncheckedMaterial.DisableKeyword(Constants.MatGrayscaleKeyword);
		}

		public void SetData(Tournament tournament)
		{
			_tournament = tournament;

			FillLeaguesList();
		}

		/// <summary>
		/// Destroys every row under the list and forgets the tournament, so the next SetData builds
		/// rows from scratch.
		/// </summary>
		public void Reset()
		{
			_tournament = null;
			leagueList.transform.DestroyChildren();
			_leaguePresenters.Clear();
		}

		/// <summary>
		/// Rows are stored top-down, so the league index maps in reverse: with 5 leagues, index 4
		/// is row 0 and index 0 is row 4. Indices outside the list give null; one above the highest
		/// league maps to -1.
		/// </summary>
		private LeaguePresenter GetPresenter(int leagueIndex)
		{
			// Since we render the maxiumum league at the top we need to call the
			// right item in the list
			int index = _tournament.Leagues.Count - leagueIndex - 1;
			if (index < 0 || index >= _leaguePresenters.Count)
			{
				return null;
			}
			return _leaguePresenters[index];
		}

		private LeaguePresenter GetPresenter(League league)
		{
			return GetPresenter(league.Index);
		}

		private void FillLeaguesList()
		{
			List<League> leagues = _tournament.Leagues;
			// Holds the last valid index, not the count, which is why the loops below use > and
			// <=.
			int leaguesCount = leagues.Count - 1;

			// Remove excess league presenters
			for (int i = _leaguePresenters.Count - 1; i > leaguesCount; i--)
			{
				Destroy(_leaguePresenters[i].gameObject);
				_leaguePresenters.RemoveAt(i);
			}

			// Add new reward presenters
			int leaguePresentersCount = _leaguePresenters.Count;

			// Computed once and handed to every row; when false, no row shows as checked or
			// selected.
			bool loggedInAndEntered = (RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn && _tournament.Entered);

			LeaguePresenter leagueToScrollTo = null;
			for (int i = 0; i <= leaguesCount; i++)
			{
				if (i >= leaguePresentersCount)
				{
					LeaguePresenter newPresenter = Instantiate(leaguePrefab);
					_leaguePresenters.Add(newPresenter);
					newPresenter.transform.SetParent(leagueList, false);
					newPresenter.SetAnimationData(diamondHudPosition, flyingCurrenciesTransform, screenCenterPosition, _checkedMaterial, _uncheckedMaterial);
				}

				_leaguePresenters[i].SetData(leagues[leaguesCount - i], loggedInAndEntered);
				// The scroll target is the row of the highest awarded league; if no row matches,
				// the last row, which holds the lowest league, is used.
				if (leaguesCount - i == TournamentController.RewardsController.HighestAwardedLeague || (i == leaguesCount && leagueToScrollTo == null))
				{
					leagueToScrollTo = _leaguePresenters[i];
				}
			}

			// Scroll to the most recently awarded league. Wait for an additional frame because we need Canvas to be updated. Otherwise we'll
			// be scrolling to the wrong offset. Bummer.
			if (loggedInAndEntered)
			{
				// The routine is kept so FinishLeague can stop it before it runs.
				StartCoroutine(_scrollToLeagueRoutine = ActionRoutine.InvokeActionNextFrame(() =>
				{
					scroller.ScrollToCenter(leagueToScrollTo.transform as RectTransform);
					_scrollToLeagueRoutine = null;
				}));
			}
			else
			{
				// Without login or entry, the list jumps with zero duration to normalized (0, 1),
				// the top of a ScrollRect, where the highest league sits.
				scroller.ScrollTo(Vector2.up, 0.0f);
			}
		}

		/// <summary>
		/// Scrolls to the finished league, awards its diamonds and card packs, and flips it without
		/// particles in parallel. If a higher league exists, it starts scrolling to that league,
		/// waits flipDelay, flips it with particles and then waits for that scroll to end.
		/// </summary>
		public IEnumerator FinishLeague(int leagueIndex)
		{
			LeaguePresenter presenter = GetPresenter(leagueIndex);
			LeaguePresenter nextPresenter = GetPresenter(leagueIndex + 1);

			// Stop from scrolling to the most recently awarded league as it's not most recent anymore
			if (_scrollToLeagueRoutine != null)
			{
				StopCoroutine(_scrollToLeagueRoutine);
			}

			yield return ScrollToLeague(presenter, scrollToRewardsMaxDuration);
			yield return presenter.AwardDiamonds();
			yield return presenter.AwardCardPacks();

			StartCoroutine(presenter.FlipAndUpdate(false));

			if (nextPresenter != null)
			{
				var scrollRoutine = StartCoroutine(ScrollToLeague(nextPresenter, scrollToNextLeagueMaxDuration));

				// Make sure cards fly before we start scrolling to the maxed league
				yield return new WaitForSeconds(flipDelay);
				yield return nextPresenter.FlipAndUpdate(true);

				yield return scrollRoutine;
			}
		}

		public IEnumerator ScrollToLeague(LeaguePresenter presenter, float maxDuration)
		{
			// User scrolling is not allowed to cancel this scroll; the previous setting is
			// restored after the wait.
			bool oldValue = scroller.CancelOnUserScroll;
			scroller.CancelOnUserScroll = false;

			Vector2 target = scroller.Clamp(scroller.GetCenterTarget(presenter.transform as RectTransform));
			Vector2 current = scroller.GetComponent<ScrollRect>().normalizedPosition;

			// Duration eases by the cube of the distance: dy = |target - current| - 1 and duration
			// = (dy³ + 1) · maxDuration. A distance of 0 gives 0, 0.5 gives 0.875 · max, and 1
			// gives max.
			float dy = Mathf.Abs(target.y - current.y) - 1f;
			// Cubic easing in function
			float duration = (dy * dy * dy + 1f) * maxDuration;

			scroller.ScrollTo(target, duration);
			yield return new WaitForSeconds(duration);

			// Reset the value
			scroller.CancelOnUserScroll = oldValue;
		}
	}
}
