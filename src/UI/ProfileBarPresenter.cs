/*
 * Keeps a singleton profile bar in step with the player's level, experience, coins and diamonds,
 * and with the online name and tournament trophies. It switches which child objects are shown
 * between two layouts. While enabled it listens for player stat changes, login and logout,
 * tournament changes and the end of both slide tweens, and it removes the same handlers on
 * disable. Sliding is a small state machine: _targetState holds where the bar should end up,
 * _isSliding tells whether a tween is running, and each finished tween either settles or starts
 * the opposite tween. A layout change slides the bar out, swaps the active elements while it is
 * hidden, then slides it back in.
 */
using System;
using System.Collections.Generic;
using Tweening;
using IXBERO.Localization;
using MELROREN.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public sealed class ProfileBarPresenter : IXBERO.UI.UIBehaviourSingleton<ProfileBarPresenter>
	{
		public enum Variant
		{
			Default,
			Tournament
		}

		public enum Element
		{
			Level,
			Coins,
			Diamonds,
			OnlineName,
			Trophies
		}

		public enum TargetState
		{
			SlidedIn,
			SlidedOut
		}

		/// <summary>
		/// Lists the elements each layout shows. SetVariant hides every serialized element not
		/// listed here, and a variant missing from this table would throw on lookup.
		/// </summary>
		private static readonly Dictionary<Variant, List<Element>> _variants = new Dictionary<Variant, List<Element>>
		{
			{Variant.Default, new List<Element>
				{
					Element.Level, Element.Coins, Element.Diamonds
				}
			},
			{Variant.Tournament, new List<Element>
				{
					Element.OnlineName, Element.Trophies, Element.Coins, Element.Diamonds
				}
			}
		};

		[Serializable]
		private class Elements : Utilities.SerializedDictionaryBase<Element, GameObject>
		{
		}

		[SerializeField]
		private Elements elements;


		[Header("Items")] [SerializeField] private Text levelField;

		[SerializeField] private Image levelProgressFill;

		[SerializeField] private Text onlineName;

		[SerializeField] private NumberChangeAnimator coinsAnimator;

		[SerializeField] private NumberChangeAnimator diamondsAnimator;

		[SerializeField] private NumberChangeAnimator trophiesAnimator;

		[SerializeField] private CanvasGroup canvasGroup;

		[SerializeField] [Header("Animations")]
		private Tweening.Tweener slideOutTweener;

		[SerializeField] private Tweening.Tweener slideInTweener;

		public event Action OnBarSlidedOutEvent;

		public event Action OnBarSlidedInEvent;

		private Variant _currentVariant;

		private Variant? _targetVariant;

		private TargetState _targetState;

		public Variant CurrentVariant
		{
			get { return _currentVariant; }
		}

		public CanvasGroup CanvasGroup
		{
			get { return canvasGroup; }
		}

		private bool _isSliding;

		/// <summary>
		/// When set, OnPlayerChanged leaves the coin counter alone, so a running AnimateCoins count
		/// is not replaced by the new total.
		/// </summary>
		public bool IgnoreCoinUpdates { get; set; }

		public bool IgnoreDiamondUpdates { get; set; }

		protected override void OnEnable()
		{
			base.OnEnable();

			// Re-applies the stored layout and refreshes all fields before subscribing, so the bar
			// is current even if values changed while it was disabled.
			SetVariant(_currentVariant);
			OnPlayerChanged();
			FillTournamentData();

			var player = RootController.Instance.Player;
			player.StatsChangedEvent += OnPlayerChanged;

			var forever = RootController.Instance.GameSparksControllerForever;
			var game = RootController.Instance.GameSparksControllerGame;

			forever.Authenticator.LoggedInEvent += OnLoggedIn;
			forever.Authenticator.LoggedOutEvent += OnLoggedOut;
			game.TournamentController.TournamentChangedEvent += FillTournamentData;

			slideOutTweener.FinishedPlaying += OnTweenerSlidedOut;
			slideInTweener.FinishedPlaying += OnTweenerSlidedIn;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			var player = RootController.Instance.Player;
			player.StatsChangedEvent -= OnPlayerChanged;

			var forever = RootController.Instance.GameSparksControllerForever;
			var game = RootController.Instance.GameSparksControllerGame;

			forever.Authenticator.LoggedInEvent -= OnLoggedIn;
			forever.Authenticator.LoggedOutEvent -= OnLoggedOut;
			game.TournamentController.TournamentChangedEvent -= FillTournamentData;

			slideOutTweener.FinishedPlaying -= OnTweenerSlidedOut;
			slideInTweener.FinishedPlaying -= OnTweenerSlidedIn;
		}

		public void SetVariant(Variant variant)
		{
			_currentVariant = variant;

			var activeElements = _variants[variant];
			foreach (var element in elements.Keys)
			{
				elements[element].SetActive(activeElements.Contains(element));
			}
		}

		public void OnHelpButtonClicked()
		{
			IXBERO.AlertSystem.AlertController.Instance.Show<IXBERO.AlertSystem.GenericAlert>(alert => { alert.LookLikeOkAlert("This is a placeholder alert for the help button popup.".Literal()); });
		}

		public void OnCoinsPlusButtonClicked()
		{
			ShopViewController.GotoCoinSection();
		}

		public void OnDiamondsPlusButtonClicked()
		{
			ShopViewController.GotoDiamondSection();
		}

		public void SlideOut()
		{
			// Determine if we already have an equal target state.
			if (!_isSliding && _targetState == TargetState.SlidedOut && _targetVariant == null)
			{
				return;
			}

			// The guard above returns early only when the bar is idle, already slid out and has no
			// pending layout. A pending layout still needs the slide-out callback to apply it.
			slideInTweener.StopIfNeeded();
			slideOutTweener.PlayIfNeeded();
			_targetState = TargetState.SlidedOut;
			_isSliding = true;
		}

		public void SlideIn()
		{
			// Determine if we already have an equal target state.
			if (!_isSliding && _targetState == TargetState.SlidedIn)
			{
				return;
			}

			// A slide-out that only hides the bar for a layout swap is cut short here: the tween
			// is stopped and reset, and the new layout is applied now rather than in
			// OnTweenerSlidedOut.
			if (slideOutTweener.IsPlaying && _targetVariant != null)
			{
				slideOutTweener.Stop();
				slideOutTweener.Reset(true);
				ApplyTargetVariant();
			}
			else
			{
				slideOutTweener.StopIfNeeded();
			}

			slideInTweener.PlayIfNeeded();
			_targetState = TargetState.SlidedIn;
			_isSliding = true;
		}

		public void AnimateCoins(long from, long to, float duration)
		{
			// SetNumberChange gets the delta and the start value; going from 100 to 250 passes 150
			// and 100.
			coinsAnimator.SetNumberChange(to - from, from);
			StartCoroutine(coinsAnimator.Animate(duration));
		}

		public void AnimateDiamonds(long from, long to, float duration)
		{
			diamondsAnimator.SetNumberChange(to - from, from);
			StartCoroutine(diamondsAnimator.Animate(duration));
		}

		public void AnimateToVariant(Variant variant)
		{
			// If we are already animating changing the variant, just change the target variant
			if (_targetVariant != null)
			{
				// While a layout change is pending, only its target is replaced, so the newest
				// request wins and the running slide-out applies it.
				_targetVariant = variant;
				return;
			}

			// If we have already that variant
			if (CurrentVariant == variant)
			{
				return;
			}

			_targetVariant = variant;
			SlideOut();
			// Overrides the SlidedOut target that SlideOut just set, so that OnTweenerSlidedOut
			// applies the layout and then slides the bar back in.
			_targetState = TargetState.SlidedIn;
			_isSliding = true;
		}

		public void ApplyTargetVariant()
		{
			// Clearing _targetVariant marks the layout change as done, which lets the early
			// returns in SlideOut and AnimateToVariant work again.
			if (_targetVariant != null)
			{
				SetVariant((Variant) _targetVariant);
				_targetVariant = null;
			}
		}

		private void OnTweenerSlidedOut(Tweening.Tweener tweener)
		{
			// The layout swaps while the bar is hidden, before listeners hear that it slid out.
			ApplyTargetVariant();

			Utilities.EventTools.Fire(OnBarSlidedOutEvent);

			// When we target different state restore back.
			if (_targetState == TargetState.SlidedIn)
			{
				// The target changed to slid in during the slide-out, as it does for a layout
				// change, so the bar goes straight back in. Sliding only ends when the target is
				// still slid out.
				SlideIn();
			}
			else if (_targetState == TargetState.SlidedOut)
			{
				_isSliding = false;
			}
		}

		private void OnTweenerSlidedIn(Tweening.Tweener tweener)
		{
			Utilities.EventTools.Fire(OnBarSlidedInEvent);

			// When we target different state restore back.
			if (_targetState == TargetState.SlidedOut)
			{
				// A slide-out request came during the slide-in, so the bar reverses; otherwise
				// sliding ends here.
				SlideOut();
			}
			else if (_targetState == TargetState.SlidedIn)
			{
				_isSliding = false;
			}
		}

		private void OnPlayerChanged()
		{
			var player = RootController.Instance.Player;

			// Update the level
			var playerProperties = player.PlayerProperties;
			levelField.SetOriginalText(Localization.Format("{0} {1} / {2}", "level".Key(), player.Level.Integer(), playerProperties.MaxLevel.Integer()));

			// Update the coins
			if (!IgnoreCoinUpdates)
			{
				coinsAnimator.SetNumber(player.Coins);
			}

			// Update the diamonds
			if (!IgnoreDiamondUpdates)
			{
				diamondsAnimator.SetNumber(player.Diamonds);
			}

			// Update the experiences
			float progress = (float) (player.Experience - player.XPForCurrentLevel) / (player.XPForNextLevel - player.XPForCurrentLevel);
			// Experience is mapped into the current level's span: 150 XP, with 100 needed for this
			// level and 200 for the next, gives 0.5. At the maximum level the bar is shown full,
			// and Clamp01 keeps the fill within 0 to 1.
			if (player.Level == playerProperties.MaxLevel)
			{
				progress = 1;
			}

			levelProgressFill.fillAmount = Mathf.Clamp01(progress);
		}

		private void OnLoggedOut()
		{
			FillTournamentData(false);
		}

		private void OnLoggedIn()
		{
			FillTournamentData(true);
		}

		private void FillTournamentData()
		{
			// Reads the current login state, so tournament changes take the same fill path as
			// login events.
			FillTournamentData(RootController.Instance.GameSparksControllerForever.Authenticator.IsLoggedIn);
		}

		private void FillTournamentData(bool isLoggedIn)
		{
			var forever = RootController.Instance.GameSparksControllerForever;
			var game = RootController.Instance.GameSparksControllerGame;

			if (isLoggedIn)
			{
				onlineName.SetOriginalText(forever.Authenticator.DisplayName.Literal(), true, true);

				var tournamentController = game.TournamentController;
				// Trophies are shown only for a tournament the player has entered. Otherwise the
				// animator is disabled and its field shows a dash.
				if (tournamentController.HasTournament && tournamentController.CurrentTournament.Entered)
				{
					trophiesAnimator.enabled = true;
					trophiesAnimator.SetNumber(tournamentController.CurrentTournament.Trophies);
				}
				else
				{
					trophiesAnimator.enabled = false;
					trophiesAnimator.CountUpField.SetOriginalText("-".Literal(), true, true);
				}
			}
			else
			{
				// When logged out, both the online name and the trophy count show a dash.
				onlineName.SetOriginalText("-".Literal(), true, true);

				trophiesAnimator.enabled = false;
				trophiesAnimator.CountUpField.SetOriginalText("-".Literal(), true, true);
			}
		}
	}
}
