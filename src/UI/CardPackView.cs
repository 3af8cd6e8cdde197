/*
 * Runs the card-pack opening screen. OpenPack sorts the pack's effects into cards, then coins,
 * then diamonds, stacks one 3D card per effect inside the pack and starts the pack's enter
 * animation, after which the first effect is drawn automatically. Each later pack click goes
 * through ShowNextCard: it advances _atEffectIndex, sends the previous card away, spawns a new
 * card for the next effect and fades the stats panel out and back in. The fader's completion
 * handlers refill titles, level and progress for the current index and raise EffectShownEvent.
 * After the last effect a summary appears, and Continue plays the leave animation, resets the view
 * and runs the exit action once. OnShowing and OnHidden hide and restore the tab and profile bars
 * and attach and detach the fader handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public class CardPackView : ViewController
	{
		/// <summary>
		/// Raised from OnStatsFadedIn once the stats for an effect have finished fading in.
		/// </summary>
		public event Action<ICardPackEffect> EffectShownEvent;
		public event Action<CardPack> CardPackShowingEvent;

		/// <summary>
		/// Seconds between a card being drawn and its stats starting to fade in;
		/// SkipCurrentAnimation cuts this wait short.
		/// </summary>
		private const float _statEnterDelay = 0.5f;
		[SerializeField]
		private GameObject cardPrefab;
		[SerializeField]
		private Transform cardParent;
		[SerializeField]
		private CardPackViewCloseAnimation closeAnimation;
		[SerializeField]
		private GameObject cardPackCardPrefab;
		[SerializeField]
		private Transform cardPackCardParent;
		[SerializeField]
		private PackSummaryPresenter summaryPresenter;
		[SerializeField]
		private CanvasGroupFader statsGroupFader;
		[SerializeField]
		private PackPresenter packPresenter;
		[SerializeField]
		private CardRaysPresenter backgroundRays;
		[Space(8f), SerializeField]
		private Text cardAmount;
		[SerializeField]
		private GameObject cardAmountRoot;
		[SerializeField]
		private Text title;
		[SerializeField]
		private Text subTitle;
		[SerializeField]
		private PackViewProgressBarAnimator progress;
		[SerializeField]
		private Text level;
		[SerializeField]
		private Text upgradeToLevel;
		[Space(8f), SerializeField]
		private Image background;
		[SerializeField]
		private SpriteArray territoryBackgrounds;

		public override string ViewName { get { return "CardPackView"; } }
		/// <summary>
		/// True while the shown card is still playing its entrance; a pack click then finishes that
		/// entrance and the stats fade before it advances.
		/// </summary>
		private bool IsDrawingCard { get { return _currentCard != null && _currentCard.presenter.IsInEnteringState; } }

		/// <summary>
		/// Run at most once by PerformActionAfterExit, which clears it afterwards.
		/// </summary>
		private Action _actionAfterExit;
		/// <summary>
		/// Sorted copy of the pack's effects, indexed by _atEffectIndex.
		/// </summary>
		private List<ICardPackEffect> _effects;
		/// <summary>
		/// The face-down cards still in the pack, in the same order as _effects, so RemoveFirst
		/// always takes the card of the effect being drawn.
		/// </summary>
		private LinkedList<GameObject> _cardsInPack = new LinkedList<GameObject>();
		private CardReference _currentCard;
		/// <summary>
		/// The previous card while its leave animation runs under _leavingRoutine.
		/// </summary>
		private CardReference _leavingCard;
		/// <summary>
		/// Set in OnShowing and cleared when the pack's enter animation ends; clicks before that
		/// only skip the pack animation.
		/// </summary>
		private bool _enteringView = true;
		private Coroutine _leavingRoutine;
		/// <summary>
		/// Pending stats delay, kept so a skip can stop it; it is null again once the delay has
		/// run.
		/// </summary>
		private IEnumerator _statsFadeInDelayRoutine;
		/// <summary>
		/// -1 before the first draw; ShowNextCard increments first, so the first card is index 0,
		/// and any index at or past _effects.Count means the summary.
		/// </summary>
		private int _atEffectIndex = -1;
		/// <summary>
		/// Stops CoLeaveView from being started twice while the exit runs.
		/// </summary>
		private bool _leavingView = false;
		private bool _isShowingSummary = false;

		/// <summary>
		/// Destroys the shown card and every card still in the pack, gives the bars back, and
		/// detaches the fader handlers so the next OnShowing does not attach them a second time.
		/// </summary>
		protected override void OnHidden()
		{
			base.OnHidden();
			if (_currentCard != null && _currentCard.root != null)
			{
				Destroy(_currentCard.root);
			}
			_currentCard = null;
			while (_cardsInPack.Count > 0)
			{
				RemoveCardFromPack();
			}

			if (TabBarController.IsAvailable)
				TabBarController.Instance.SlideIn();

			if (ProfileBarPresenter.IsAvailable)
				ProfileBarPresenter.Instance.SlideIn();

			statsGroupFader.FadeInCompletedEvent -= OnStatsFadedIn;
			statsGroupFader.FadeOutCompletedEvent -= OnStatsFadedOut;

			RatingRequestAlert.AttemptToShowPopup();
		}

		protected override void OnShowing()
		{
			base.OnShowing();

			if (TabBarController.IsAvailable)
				TabBarController.Instance.SlideOut();

			if (ProfileBarPresenter.IsAvailable)
				ProfileBarPresenter.Instance.SlideOut();

			statsGroupFader.FadeInCompletedEvent += OnStatsFadedIn;
			statsGroupFader.FadeOutCompletedEvent += OnStatsFadedOut;

			// The stats panel starts hidden, so the first fade-in has something to reveal.
			statsGroupFader.SetFadeImmediately(false);
			closeAnimation.Reset();
			_enteringView = true;
		}

		public void OpenPack(CardPack pack)
		{
			_atEffectIndex = -1;
			_effects = new List<ICardPackEffect>(pack.Effects);
			#region sort
			var sortOrder = new List<EffectTypes>
			{
				MELROREN.CardPacks.EffectTypes.Card, MELROREN.CardPacks.EffectTypes.Coins, MELROREN.CardPacks.EffectTypes.Diamonds
			};

			// Orders effects by their position in sortOrder; for example a diamond effect (2)
			// against a card effect (0) gives 2, so the card comes first. A type missing from the
			// list gets -1 and sorts ahead of cards, and effects of the same type may not keep
			// pack order, since List.Sort is not stable.
			_effects.Sort((lhs, rhs) =>
			{
				return sortOrder.IndexOf(lhs.Type) - sortOrder.IndexOf(rhs.Type);
			});
			#endregion

			packPresenter.SetPack(pack);
			FillPack();
			UpdateCardsLeft();
			// Fills the hidden stats panel for the first effect ahead of time; with no effects it
			// changes nothing.
			SetStatsForEffect(0);
			SetBackgroundNumber(pack.AssociatedBattlegroundNumber);

			StartCoroutine(CoEnterView());


			EventTools.Fire(CardPackShowingEvent, pack);
		}

		public void SetActionAfterExit(Action action)
		{
			_actionAfterExit = action;
		}

		/// <summary>
		/// A click during a card's entrance skips it and then still advances; during the pack's
		/// entrance it only skips that animation.
		/// </summary>
		public void OnPackClicked()
		{
			if (IsDrawingCard)
			{
				SkipCurrentAnimation();
			}

			if (_enteringView)
			{
				packPresenter.SkipEnterAnimation();
			}
			else
			{
				ShowNextCard();
			}
		}

		public void OnContinueClicked()
		{
			// Ignored until the summary is on screen and once leaving has begun.
			if (!_isShowingSummary || _leavingView)
				return;

			StartCoroutine(CoLeaveView());
		}

		private void FillPack()
		{
			for (int effectsCount = _effects.Count, i = 0; i < effectsCount; i++)
			{
				GameObject instance = Instantiate(cardPackCardPrefab);
				instance.transform.SetParent(cardPackCardParent, false);
				// Spreads the cards over local z strictly between 0 and 1; with 3 effects they sit
				// at 0.25, 0.5 and 0.75.
				instance.transform.localPosition = Vector3.forward * ((i + 1) / (float)(effectsCount + 1));
				ConfigureCardPresenter(_effects[i], instance);
				_cardsInPack.AddLast(instance);
			}
		}

		private void ConfigureCardPresenter(ICardPackEffect effect, GameObject instance)
		{
			// Currency effects get no data, Card effects are cast to CardEffect, and any other
			// type leaves the presenter as it came from the prefab.
			var presenter = instance.GetComponent<Generic3DCardPresenter>();

			if (effect.Type == EffectTypes.Diamonds || effect.Type == EffectTypes.Coins)
				presenter.SetCurrency(null);
			else if (effect.Type == EffectTypes.Card)
				presenter.SetCard(new CardProperties(((CardEffect)effect).Name), null);
		}

		/// <summary>
		/// Does nothing when the pack is already empty.
		/// </summary>
		private void RemoveCardFromPack()
		{
			if (_cardsInPack.Count > 0)
			{
				Destroy(_cardsInPack.First.Value);
				_cardsInPack.RemoveFirst();
			}
		}

		private void ShowNextCard(bool isUserClick = true)
		{
			// The index is raised even while the summary is showing; UpdateCardsLeft clamps the
			// count, and the summary checks below stop any further drawing.
			++_atEffectIndex;
			bool showingSummary = _atEffectIndex >= _effects.Count;

			UpdateCardsLeft();

			if (_currentCard != null)
			{
				// A card still leaving from an earlier click has its routine stopped and is
				// destroyed without animation, so at most one card is ever leaving.
				if (_leavingCard != null && _leavingCard.root != null)
				{
					StopCoroutine(_leavingRoutine);
					StartCoroutine(_leavingCard.presenter.CoLeaveAndDestroy(skipAnimation: true));
					_leavingCard = null;
				}

				_leavingRoutine = StartCoroutine(_currentCard.presenter.CoLeaveAndDestroy());
				_leavingCard = _currentCard;
				_currentCard = null;

				statsGroupFader.FadeOut();
				backgroundRays.FadeOut();
			}

			// The first step past the last effect opens the summary; later steps only send away a
			// card.
			if (showingSummary && !_isShowingSummary)
			{
				ShowSummary();
				return;
			}

			if (_isShowingSummary)
				return;

			packPresenter.OnClicked(isUserClick);
			var effect = _effects[_atEffectIndex];
			// The ray effect is swapped inside the fade callback rather than at once.
			backgroundRays.FadeIn(() =>
			{
				backgroundRays.SetEffect(effect);
			});
			_statsFadeInDelayRoutine = CoEnterStats();
			StartCoroutine(_statsFadeInDelayRoutine);
			// Takes the drawn effect's card off the front of the pack stack.
			RemoveCardFromPack();

			GameObject instance = Instantiate(cardPrefab);
			var presenter = instance.GetComponent<PackCardPresenter>();
			_currentCard = new CardReference
			{
				root = instance,
				presenter = presenter,
				effect = effect
			};
			_currentCard.root.transform.SetParent(cardParent, false);
			_currentCard.presenter.SetData(effect);
		}

		private void ShowSummary()
		{
			_isShowingSummary = true;
			summaryPresenter.ShowSummary(_effects);
			cardAmountRoot.SetActive(false);
			StartCoroutine(packPresenter.CoLeave());
		}

		/// <summary>
		/// The stats fade in right away only if the delay is still pending; once CoEnterStats has
		/// run the field is null and nothing more happens.
		/// </summary>
		private void SkipCurrentAnimation()
		{
			_currentCard.presenter.SkipEnterAnimation();
			backgroundRays.SkipFadeInDelay();
			if (_statsFadeInDelayRoutine != null)
			{
				StopCoroutine(_statsFadeInDelayRoutine);
				FadeInNewStats();
			}
		}

		private void UpdateCardsLeft()
		{
			// With 5 effects, index 0 shows 4 left; at the summary, index 5 gives -1, clamped to
			// 0.
			int amount = Mathf.Max(0, _effects.Count - _atEffectIndex - 1);
			cardAmount.SetOriginalText(Localization.Integer(amount));
		}

		private void SetStatsForEffect(int effectIndex)
		{
			UpdateTitles(effectIndex);
			UpdateStats(effectIndex);
		}

		private void UpdateTitles(int effectIndex)
		{
			// Out-of-range indexes leave the previous titles in place.
			if (effectIndex < 0 || effectIndex >= _effects.Count)
			{
				return;
			}

			ICardPackEffect effect = _effects[effectIndex];
			if (effect.Type == EffectTypes.Card)
			{
				var cardEffect = effect as CardEffect;
				var cardProperties = new CardProperties(cardEffect.Name);

				// The title combines the amount with the card's name, and the subtitle shows the
				// rarity in that rarity's color.
				title.SetOriginalText(Localization.Format(Localization.Key("number_of_times_some_item"), Localization.Integer(cardEffect.Amount), CalrofenLocalizations.GetCardName(cardProperties)));
				subTitle.SetOriginalText(Localization.Colored(GlobalUIColors.GetRarityColor(cardProperties.Rarity), CalrofenLocalizations.GetRarity(cardProperties.Rarity)));
			}
			else if (effect.Type == EffectTypes.Coins)
			{
				title.SetOriginalText(Localization.Key("Coins"));
				subTitle.SetOriginalText(Localization.Format(Localization.Key("plus"), Localization.Integer(effect.Amount)));
			}
			else if (effect.Type == EffectTypes.Diamonds)
			{
				title.SetOriginalText(Localization.Key("shop.diamond_store"));
				subTitle.SetOriginalText(Localization.Format(Localization.Key("plus"), Localization.Integer(effect.Amount)));
			}
		}

		private void UpdateStats(int effectIndex)
		{
			if (effectIndex < 0 || effectIndex >= _effects.Count)
				return;

			ICardPackEffect effect = _effects[effectIndex];
			if (effect.Type == EffectTypes.Card)
			{
				var cardEffect = effect as CardEffect;
				SetOldCardProgress(cardEffect, false);
				SetCardLevel(cardEffect);
			}
			else
			{
				// Non-card effects hide the progress bar; the level texts are left untouched.
				progress.gameObject.SetActive(false);
			}
		}

		private void OnStatsFadedOut(CanvasGroupFader fader)
		{
			// Runs while the panel is hidden, so the new effect's texts change out of sight.
			SetStatsForEffect(_atEffectIndex);
		}

		private void OnStatsFadedIn(CanvasGroupFader fader)
		{
			if (_atEffectIndex < 0 || _atEffectIndex >= _effects.Count)
			{
				return;
			}

			var effect = _effects[_atEffectIndex];
			if (effect.Type == EffectTypes.Card)
			{
				// Now that the panel is visible, the bar animates from the old progress to the
				// current one.
				SetOldCardProgress(effect as CardEffect, true);
			}

			EventTools.Fire(EffectShownEvent, effect);
		}

		private void SetOldCardProgress(CardEffect effect, bool animateToCurrentProgress)
		{
			// Treats card.Progress as already including this effect's amount and subtracts it to
			// rebuild the earlier value: progress 12 with amount 5 starts at 7, while amount 15
			// gives -3, clamped to 0. With animateToCurrentProgress false the bar stays at that
			// starting value. At max level the bar's maximum is the start value, but at least 1.
			PlayerCard card = RootController.Instance.Player.GetCardByName(effect.Name);

			int fromProgress = (int)(card.Progress - effect.Amount);
			fromProgress = fromProgress < 0 ? 0 : fromProgress;
			int toProgress = animateToCurrentProgress ? (int)card.Progress : fromProgress;
			int maxProgress = card.ReachedMaxLevel ? Mathf.Max(1, fromProgress) : card.RequiredProgressForNextLevel;
			progress.SetProgress(fromProgress, toProgress, maxProgress, !card.ReachedMaxLevel);
			progress.gameObject.SetActive(true);
		}

		private void SetCardLevel(CardEffect effect)
		{
			PlayerCard card = RootController.Instance.Player.GetCardByName(effect.Name);
			level.SetOriginalText(Localization.Format("{0} {1}", Localization.Key("level"), Localization.Integer(card.Level)));

			// The upgrade label is shown only when the card can level up and names the level it
			// can reach.
			if (card.CanLevelUp())
			{
				upgradeToLevel.SetOriginalText(Localization.Format(Localization.Key("upgrade_to_level_x"), Localization.Integer(card.CanLevelUpTo())));
				upgradeToLevel.gameObject.SetActive(true);
			}
			else
			{
				upgradeToLevel.gameObject.SetActive(false);
			}
		}

		private IEnumerator CoEnterStats()
		{
			// The delay runs from ShowNextCard; after it the stored routine is cleared so
			// SkipCurrentAnimation will not stop it or fade in a second time.
			yield return new WaitForSeconds(_statEnterDelay);
			_statsFadeInDelayRoutine = null;
			FadeInNewStats();
		}

		private void FadeInNewStats()
		{
			SetStatsForEffect(_atEffectIndex);
			statsGroupFader.FadeIn();
		}

		private void PerformActionAfterExit()
		{
			if (_actionAfterExit != null)
			{
				_actionAfterExit();
				_actionAfterExit = null;
			}
		}

		#region animations

		private IEnumerator CoEnterView()
		{
			yield return packPresenter.CoEnter();
			_enteringView = false;
			// Draws the first card without a user click once the pack has finished entering.
			ShowNextCard(isUserClick: false);
		}

		private IEnumerator CoLeaveView()
		{
			_leavingView = true;
			Coroutine cardRoutine = null;

			// This effectively plays the close action for both the card and the pack simultaneously.
			if (_currentCard != null)
			{
				// Any card still shown is destroyed without animation, alongside the pack's leave
				// and the fade to black.
				cardRoutine = StartCoroutine(_currentCard.presenter.CoLeaveAndDestroy(skipAnimation: true));
			}
			Coroutine packRoutine = StartCoroutine(packPresenter.CoLeave());

			// Perform a fade animation.
			Coroutine viewFadeRoutine = StartCoroutine(closeAnimation.CoFadeToBlack());

			// Wait for all to finish.
			yield return _leavingRoutine; // Coroutine in the leave action
			yield return cardRoutine;
			yield return packRoutine;
			yield return viewFadeRoutine;

			// Reset view.
			ResetView();

			// Runs after ResetView, so the exit action sees the view back in its starting state.
			PerformActionAfterExit();
		}

		#endregion

		// Resets all values that may have been changed since this view was opened.
		private void ResetView()
		{
			packPresenter.gameObject.SetActive(true);
			cardAmountRoot.SetActive(true);
			summaryPresenter.HideSummary();
			_isShowingSummary = false;
			_leavingView = false;
		}

		private void SetBackgroundNumber(int number)
		{
			// Treats number as a 1-based territory number; a negative value falls back to the
			// highest unlocked territory, and 3 picks the sprite at index 2.
			if (number < 0)
			{
				number = RootController.Instance.CampaignController.GetHighestUnlockedTerritory().Number;
			}

			if (number > territoryBackgrounds.Length)
			{
				Debug.LogErrorFormat("The supplied index '{0}' doesn't fit within the array of backgrounds (length {1}).", number,
					territoryBackgrounds.Length);
				// A number past the array logs an error and keeps whatever background was set
				// before.
				return;
			}

			background.sprite = territoryBackgrounds[number - 1];
		}

		/// <summary>
		/// Ties together a spawned card's object, its presenter and the effect it shows.
		/// </summary>
		private class CardReference
		{
			public GameObject root;
			public PackCardPresenter presenter;
			public ICardPackEffect effect;
		}
	}
}
