/*
 * Drives the card collection screen: a fixed set of battle-deck slot presenters, followed by
 * pooled presenters for the player's cards and for cards still to be found, grouped into one
 * section per battleground. FillCardCollection rebuilds all of it from Player data. It reruns when
 * the sort order, the player's cards or the selected deck change, and is deferred while the
 * collection is hidden. The view's state (browsing, card menu open, choosing a deck slot, slot
 * animation playing) is derived from three fields rather than stored. Using a card runs UseCard,
 * which hides the collection behind a preview card and scrolls up, then CardClicked on a deck
 * slot, which puts the card in the deck and triggers the slot animation, then
 * UpdatePresentersAfterSwitch; CancelSwitch backs out. When the view is shown, a coroutine can
 * scroll to and animate each newly added card in rarity order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MELROREN.Utilities;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.Controller;
using MELROREN.ExtensionMethods;
using MELROREN.Tutorial;
using MELROREN.Audio;


namespace MELROREN.UI
{
	public class CardCollectionViewController : ViewController
	{
		[SerializeField] private ScrollRect cardsList;
		[SerializeField] private CanvasGroup collectionGroup;
		[SerializeField] private CanvasGroup headerGroup;
		[SerializeField] private CollectionCardPresenter cardPrefab;
		[SerializeField] private CardCollectionSection collectionSection;
		/// <summary>
		/// One section per territory, indexed by UnlockTerritory minus one; FillCardCollection logs
		/// an error when this length differs from the campaign's territory count.
		/// </summary>
		[SerializeField] private CardCollectionSection[] battlegroundSections;
		/// <summary>
		/// Deck presenters 0 to 3 are parented here and the rest to bottomBattleDeckRow (see
		/// EnsureBattleDeckPresenters).
		/// </summary>
		[SerializeField] private Transform topBattleDeckRow;
		[SerializeField] private Transform bottomBattleDeckRow;
		[SerializeField] private SortOrderController sortOrderController;
		[SerializeField] private DeckSelectionController deckSelectionController;
		/// <summary>
		/// Holds the preview card; its Animator receives the ToSlotN triggers, and its anchored
		/// position and rotation are restored after each switch.
		/// </summary>
		[SerializeField] private GameObject previewCardParent;
		[SerializeField] private ScrollToPosition scrollToPositionComponent;
		/// <summary>
		/// Active from the start of ShowNewCards until StopShowingNewCards.
		/// </summary>
		[SerializeField] private GameObject clickCatcher;

		/// <summary>
		/// Fired by UseCard after the upward scroll starts; CancelledUsingCardEvent is fired by
		/// CancelSwitch.
		/// </summary>
		public event Action StartedUsingCardEvent;
		public event Action CancelledUsingCardEvent;

		/// <summary>
		/// Never stored; CurrentState derives it from _usedCard, _battleDeckCardToSwitchOut and
		/// _selectedCardPresenter.
		/// </summary>
		public enum CollectionViewState
		{
			Browsing,
			CardMenuOpen,
			SwitchingIntoBattledeck,
			SwitchSlotAnimationPlaying
		}

		/// <summary>
		/// One presenter per deck slot, created once and reused; list index i is the slot whose
		/// animator trigger is ToSlot{i}.
		/// </summary>
		private readonly List<CollectionCardPresenter> _battleDeckPresenters = new List<CollectionCardPresenter>();
		/// <summary>
		/// Presenters for the collection and battleground sections; each rebuild returns all of
		/// them and takes as many as it needs.
		/// </summary>
		private IXBERO.Pool<CollectionCardPresenter> _collectionPresenters;
		private CollectionCardPresenter _previewCard;
		private Animator _previewCardAnimator;
		private Vector2 _originalPreviewCardPosition;

		/// <summary>
		/// Card being placed into the deck; a non-null value marks the two switching states.
		/// </summary>
		private Model.PlayerCard _usedCard;
		private CollectionCardPresenter _selectedCardPresenter;
		/// <summary>
		/// Kept apart from the presenter because pooled presenters are reassigned on every rebuild;
		/// TryReselectCard uses the name to reopen the menu on whichever presenter now shows that
		/// card.
		/// </summary>
		private string _selectedCardName;
		private CollectionCardPresenter _battleDeckCardToSwitchOut;
		/// <summary>
		/// A null predicate places no restriction.
		/// </summary>
		private Predicate<PlayerCard> _clickAllowedPredicate;
		private Predicate<PlayerCard> _infoButtonShownPredicate;
		private Predicate<PlayerCard> _useButtonShownPredicate;

		private bool _collectionVisible = true;
		/// <summary>
		/// Starts true, so the first ShowCardCollection(true) rebuilds the lists.
		/// </summary>
		private bool _hasPendingCollectionChanges = true;
		/// <summary>
		/// While true, FillCardCollection skips FillDeck, so the deck keeps the slot order the
		/// switch left instead of being resorted; a sort order choice or a deck change clears it.
		/// </summary>
		private bool _deckSortingIsDirty;
		/// <summary>
		/// Flipped when the same sort order is chosen again; OwnedCardComparer negates its result
		/// while this is set.
		/// </summary>
		private bool _sortingReversed;

		private IEnumerator _showingNewCardsRoutine;
		private IEnumerator _newCardAnimationRoutine;
		/// <summary>
		/// Set by _onScrollFinished when the centering scroll for the current new card ends;
		/// ShowNewCard polls it every frame.
		/// </summary>
		private bool _iterateNewCards;

		private Action _onScrollFinished;


		public override string ViewName {
			get {
				return "CardCollectionView";
			}
		}

		public SortCriterium SelectedProperty {
			get {
				return sortOrderController.CurrentSortOrder;
			}
		}

		public ScrollToPosition ScrollToPosition {
            get {
                return scrollToPositionComponent;
            }
        }

        public ScrollRect ScrollRect {
            get {
                return cardsList;
            }
        }

        public SortOrderController SortOrderController {
            get {
                return sortOrderController;
            }
        }

        public DeckSelectionController DeckSelectionController {
            get {
                return deckSelectionController;
            }
        }
        
        private BattleDeck PlayerBattleDeck {
		    get {
		        return Player.ActiveBattleDeck;
            }
        }

		/// <summary>
		/// A used card takes priority over an open menu. _usedCard with no slot chosen yet is
		/// SwitchingIntoBattledeck, and with a slot chosen it is SwitchSlotAnimationPlaying.
		/// Otherwise an open menu gives CardMenuOpen, and nothing gives Browsing.
		/// </summary>
		private CollectionViewState CurrentState {
			get {
				if (_usedCard != null) {
					if (_battleDeckCardToSwitchOut != null) {
						return CollectionViewState.SwitchSlotAnimationPlaying;
					}
					else {
						return CollectionViewState.SwitchingIntoBattledeck;
					}
				}

				if (_selectedCardPresenter != null) {
					return CollectionViewState.CardMenuOpen;
				}

				return CollectionViewState.Browsing;
			}
		}

		/// <summary>
		/// Read from RootController on every access.
		/// </summary>
		private Player Player => RootController.Instance.Player;

		protected override void Awake()
		{
			base.Awake();

			// The preview card is a separate prefab instance under previewCardParent; the parent's
			// anchored position is recorded so UpdatePresentersAfterSwitch can move it back after
			// the slot animation.
			_previewCard = Instantiate(cardPrefab);
			_previewCard.transform.SetParent(previewCardParent.transform, false);
			_previewCardAnimator = previewCardParent.GetComponent<Animator>();
			_originalPreviewCardPosition = (previewCardParent.transform as RectTransform).anchoredPosition;

			// CreateCardPresenter is handed to the pool as its factory.
			_collectionPresenters = new IXBERO.Pool<CollectionCardPresenter>(CreateCardPresenter);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Each subscription is removed again in OnDisable and in OnDestroy.
			sortOrderController.SortOrderSelectedEvent += OnSortOrderSelected;
            Player.CardsChangedEvent += OnPlayerCardsChanged;
            Player.DeckSelectedEvent += OnSelectedDeckChanged;
        }

		protected override void Start()
		{
			base.Start();

			UpdateSectionTexts();

			FillCardCollection();
			// Clears all predicates, so no card's clicks or buttons are restricted by them.
			SetInteractionAllowedPredicate(null, null, null);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			sortOrderController.SortOrderSelectedEvent -= OnSortOrderSelected;
            Player.CardsChangedEvent -= OnPlayerCardsChanged;
            Player.DeckSelectedEvent -= OnSelectedDeckChanged;
        }

		protected override void OnDestroy()
		{
			base.OnDestroy();

			sortOrderController.SortOrderSelectedEvent -= OnSortOrderSelected;
            Player.CardsChangedEvent -= OnPlayerCardsChanged;
            Player.DeckSelectedEvent -= OnSelectedDeckChanged;
        }

		protected override void OnShown()
		{
			base.OnShown();
            TutorialController tutorial = RootController.Instance.TutorialController;
			// New cards are animated only when the deck tutorial and the new-cards tutorial are
			// done, and either the upgrade tutorial is done or no card can be upgraded; otherwise
			// the cards are marked seen with no animation.
			if (tutorial.HasFinishedTutorial("DeckViewTutorial") &&
				tutorial.HasFinishedTutorial("NewCardsInDeckTutorial") &&
				(tutorial.HasFinishedTutorial("UpgradeCardsTutorial") ||
				Player.GetUpgradableCards().Count == 0)) {
				StartShowingNewCards();
			}
			else {
				Player.SetNewlyAddedCardsSeen();
			}
		}
		
		protected override void OnHidden()
		{
			base.OnHidden();
			// Leaving the view finishes or cancels a pending switch and stops the new-card
			// sequence.
			ForceResetView();
		}
		
		public void CardClicked(CollectionCardPresenter clickedCard)
		{
			// While choosing a deck slot, the switch is cancelled if the player clicks the card
			// being used, if either card is not owned, if the used card is already in the deck, or
			// if the clicked presenter is not a deck slot.
			if (CurrentState == CollectionViewState.SwitchingIntoBattledeck) {
				if (_usedCard == clickedCard.Card || !PlayerOwnsCard(_usedCard) || !PlayerOwnsCard(clickedCard.Card)) {
					CancelSwitch();
					return;
				}

				if (IsCardInBattleDeck(_usedCard)) {
					Debug.LogErrorFormat("_battleDeck already contains {0}, how can you be trying to add it?", _usedCard.Name);
					CancelSwitch();
					return;
				}

				if (!_battleDeckPresenters.Contains(clickedCard)) {
					CancelSwitch();
					return;
				}

				// Refills now keep the new card in the slot it was dropped into until the sort
				// order or the deck changes.
				_deckSortingIsDirty = true;
				_battleDeckCardToSwitchOut = clickedCard;
				Player.PutCardInBattleDeck(_usedCard, _battleDeckCardToSwitchOut.Card);

				StartCardSwitchAnimation();

				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);
			}
			else if (CurrentState != CollectionViewState.SwitchSlotAnimationPlaying) {
				// Browsing or menu open; clicks are ignored while the slot animation plays. A card
				// can be selected if it is owned or findable in an unlocked territory, and only if
				// the click predicate allows it.
				bool available = PlayerOwnsCard(clickedCard.Card) || CanCardBeFound(clickedCard.Card.Properties);
				if (available) {
					if (_clickAllowedPredicate == null || _clickAllowedPredicate(clickedCard.Card)) {
						SelectCard(clickedCard);
					}
				}
			}
		}

		/// <summary>
		/// Needs an open card menu; CheckState throws InvalidOperationException otherwise. The menu
		/// closes before CardInfoView opens, and the use-button predicate is passed on to that
		/// view.
		/// </summary>
		public void OpenCardPopup(CollectionCardPresenter clickedCard)
		{
			CheckState(CollectionViewState.CardMenuOpen);
			CloseCardMenu();
			var controller = NavigationController.Instance.Show("CardInfoView") as CardInfoViewController;
			controller.Init(clickedCard.Card);
			controller.SetUseButtonAllowedPredicate(_useButtonShownPredicate);
		}

		/// <summary>
		/// Same state requirement as OpenCardPopup; the card is taken from the presenter before its
		/// menu closes.
		/// </summary>
		public void CardUseClicked(CollectionCardPresenter clickedCard)
		{
			CheckState(CollectionViewState.CardMenuOpen);
			UseCard(clickedCard.Card);
			CloseCardMenu();
		}

		public void CancelUseCard()
		{
			CancelSwitch();
		}

		/// <summary>
		/// Completes a switch after the slot animation. The switched-out slot presenter now shows
		/// the used card with its menu open, the lists are rebuilt (the deck is skipped while
		/// sorting is dirty), the switch fields are cleared, and the preview parent's position and
		/// rotation are reset.
		/// </summary>
		public void UpdatePresentersAfterSwitch()
		{
			InitCard(_usedCard, _battleDeckCardToSwitchOut);
			OpenCardMenu(_battleDeckCardToSwitchOut);

			FillCardCollection();
			
			_usedCard = null;
			_battleDeckCardToSwitchOut = null;

			(previewCardParent.transform as RectTransform).anchoredPosition = _originalPreviewCardPosition;
			previewCardParent.transform.localEulerAngles = Vector3.zero;
			_previewCardAnimator.Stop();
            DeckSelectionController.SetButtonsEnabled(true);
        }

        /// <summary>
        /// A card already in the active deck is logged and ignored. _usedCard must be set before
        /// ScrollUpForUsingCard, because TurnOnPreview fills the preview card from it.
        /// </summary>
        public void UseCard(PlayerCard card) {
		    if (PlayerBattleDeck.Contains(card)) {
		        Debug.LogErrorFormat("{0} is already added to the player's battle deck.", card.Name);
		        return;
            }
			_usedCard = card;
            DeckSelectionController.SetButtonsEnabled(false);

            ScrollUpForUsingCard();
			EventTools.Fire(StartedUsingCardEvent);
		}

		/// <summary>
		/// Stops only the current card's animation and clears its handle, which lets the
		/// ShowNewCards loop move on to the next card on its next frame.
		/// </summary>
		public void OnShowNewCardsClicked()
		{
			if (_newCardAnimationRoutine != null) {
				StopCoroutine(_newCardAnimationRoutine);
			}
			ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;
			_newCardAnimationRoutine = null;
		}

		public Vector3 GetCardPosition(PlayerCard card)
		{
			var presenter = GetPresenter(card);
			if (presenter == null) {
				Debug.LogErrorFormat("Couldn't find presenter for {0}.", card.Name);
				return Vector3.zero;
			}
			var rect = GetCardPresenterRect(presenter);
			// Top-left corner of the presenter's world rect, or Vector3.zero when no presenter
			// shows the card.
			return new Vector3(rect.xMin, rect.yMax);
		}

		public RectTransform GetCardSize(PlayerCard card)
		{
			var presenter = GetPresenter(card);
			if (presenter != null) {
				return presenter.GetComponent<RectTransform>();
			}
			// Falls back to the prefab's RectTransform when no presenter shows the card.
			return cardPrefab.GetComponent<RectTransform>();
		}

		public void ScrollToCard(PlayerCard card)
		{
			var presenter = GetPresenter(card);
			if (presenter == null) {
				Debug.LogErrorFormat("Couldn't find presenter for {0}.", card.Name);
				return;
			}
            // Scrolling is re-enabled because preview mode turns the ScrollRect off.
            ScrollRect.enabled = true;
            var rect = GetCardPresenterRect(presenter);
			scrollToPositionComponent.ScrollToRect(rect);
		}

		public void ScrollToCardCentered(PlayerCard card)
		{
			var presenter = GetPresenter(card);
			if (presenter == null) {
				Debug.LogErrorFormat("Couldn't find presenter for {0}.", card.Name);
				return;
			}
            ScrollRect.enabled = true;
            var rect = GetCardPresenterRect(presenter);
			scrollToPositionComponent.ScrollToCenterRect(rect);
		}

		public void ScrollToDeck(float durationSeconds = -1)
		{
            ScrollRect.enabled = true;
            scrollToPositionComponent.CancelScrollRoutine();
			// Any running scroll is cancelled first, then the view scrolls to Vector2.up, the same
			// target ScrollUpForUsingCard uses.
			scrollToPositionComponent.ScrollTo(Vector2.up, durationSeconds);
		}

		/// <summary>
		/// Selection by card: closes any open menu and opens this card's menu, without the toggle
		/// and scroll of the presenter overload.
		/// </summary>
		public void SelectCard(PlayerCard card)
		{
			if (_selectedCardPresenter != null) {
				_selectedCardPresenter.CloseMenu();
			}

			var presenter = GetPresenter(card);
			if (presenter != null) {
				OpenCardMenu(presenter);
			}
		}

		/// <summary>
		/// New predicates are applied at once to every deck and pooled presenter's click handler;
		/// the info and use predicates take effect the next time a menu opens.
		/// </summary>
		public void SetInteractionAllowedPredicate(Predicate<PlayerCard> clickAllowed, Predicate<PlayerCard> infoButtonShownPredicate, Predicate<PlayerCard> useButtonShownPredicate)
		{
			_clickAllowedPredicate = clickAllowed;
			_infoButtonShownPredicate = infoButtonShownPredicate;
			_useButtonShownPredicate = useButtonShownPredicate;

			foreach (var presenter in _battleDeckPresenters) {
				ApplyClickAllowedPredicate(presenter);
			}

			foreach (var presenter in _collectionPresenters) {
				ApplyClickAllowedPredicate(presenter);
			}
		}

		/// <summary>
		/// The cards are marked seen when the sequence starts, not when it ends.
		/// </summary>
		private void StartShowingNewCards()
		{
			StopShowingNewCards();
			StartCoroutine(_showingNewCardsRoutine = ShowNewCards(Player.NewlyAddedCards));
			Player.SetNewlyAddedCardsSeen();
		}

		/// <summary>
		/// Can be called with nothing running: null handles are skipped, and removing a handler
		/// that is not subscribed has no effect.
		/// </summary>
		private void StopShowingNewCards()
		{
			if (_showingNewCardsRoutine != null) {
				StopCoroutine(_showingNewCardsRoutine);
			}
			if (_newCardAnimationRoutine != null) {
				StopCoroutine(_newCardAnimationRoutine);
			}
			clickCatcher.SetActive(false);
			ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;
			_showingNewCardsRoutine = null;
		}

		/// <summary>
		/// Sorts the given list in place, lowest rarity value first. It then runs one ShowNewCard
		/// at a time, waiting each frame until that routine clears _newCardAnimationRoutine, with
		/// the click catcher on throughout.
		/// </summary>
		private IEnumerator ShowNewCards(IList<PlayerCard> newCards)
		{
			clickCatcher.SetActive(true);
			((List<PlayerCard>)newCards).Sort(CardRarityComparer);
			// A single shared delegate, so StopShowingNewCards and OnShowNewCardsClicked remove
			// the same instance that ShowNewCard adds.
			_onScrollFinished = () => _iterateNewCards = true;
			for (int i = 0; i < newCards.Count; i++) {
				StartCoroutine(_newCardAnimationRoutine = ShowNewCard(newCards[i]));
				while (_newCardAnimationRoutine != null) {
					yield return null;
				}
			}
			StopShowingNewCards();
		}

		/// <summary>
		/// Subscribes, centers the card, and waits for the scroll-finished event to set
		/// _iterateNewCards. It then plays the presenter's new-card animation; clearing
		/// _newCardAnimationRoutine at the end releases the outer loop.
		/// </summary>
		private IEnumerator ShowNewCard(PlayerCard card)
		{
			// Reset first, so a flag left over from the previous card cannot skip this card's
			// wait.
			_iterateNewCards = false;
			ScrollToPosition.ScrollAnimationFinishedEvent += _onScrollFinished;
			ScrollToCardCentered(card);
			while (!_iterateNewCards) {
				yield return null;
			}
			ScrollToPosition.ScrollAnimationFinishedEvent -= _onScrollFinished;

			var presenter = GetPresenter(card);
			if (presenter != null)
            {
				yield return presenter.PlayNewCardAnimation();
			}
			_newCardAnimationRoutine = null;
		}

		private Rect GetCardPresenterRect(CollectionCardPresenter presenter)
		{
			return ((RectTransform)presenter.transform).GetWorldRect();
		}

		/// <summary>
		/// Hides the collection behind the preview card and scrolls up; the deck starts wiggling
		/// only once that scroll finishes.
		/// </summary>
		private void ScrollUpForUsingCard()
		{
			TurnOnPreview();
			scrollToPositionComponent.ScrollAnimationFinishedEvent += SwitchToUseModeOnScrollFinished;
			scrollToPositionComponent.ScrollTo(Vector2.up);
		}

		private void SwitchToUseModeOnScrollFinished()
		{
			SetBattleDeckWiggling(true);
			// One-shot handler that removes itself.
			scrollToPositionComponent.ScrollAnimationFinishedEvent -= SwitchToUseModeOnScrollFinished;
		}

		private void SetBattleDeckWiggling(bool enable)
		{
			foreach (var battledeckCard in _battleDeckPresenters)
			{
				battledeckCard.ToggleWiggle(enable);
			}
		}

	    /// <summary>
	    /// If a slot was already chosen, the switch is finished first so that slot shows the card
	    /// put into the deck; CancelSwitch then restores the view.
	    /// </summary>
	    private void ForceResetView() {
	        if (_usedCard != null) {
	            if (_battleDeckCardToSwitchOut != null)
	            {
	                UpdatePresentersAfterSwitch();
	            }

	            CancelSwitch();
	        }
	        
	        StopShowingNewCards();
        }

		/// <summary>
		/// The used card is captured before _usedCard is cleared, so its menu can be reopened and
		/// scrolled to afterwards. TurnOffPreview also applies any collection changes deferred
		/// while the collection was hidden.
		/// </summary>
		private void CancelSwitch()
		{
		    PlayerCard cardToReselect = _usedCard;
			_usedCard = null;
			if (_selectedCardPresenter != null) {
				CloseCardMenu();
			}
			TurnOffPreview();
			scrollToPositionComponent.ScrollAnimationFinishedEvent -= SwitchToUseModeOnScrollFinished;
			SetBattleDeckWiggling(false);
			EventTools.Fire(CancelledUsingCardEvent);
		    if (cardToReselect != null) {
		        SelectAndScrollToCard(cardToReselect);
		    }
            DeckSelectionController.SetButtonsEnabled(true);
        }

		/// <summary>
		/// Does nothing when no presenter shows the card.
		/// </summary>
		public void SelectAndScrollToCard(PlayerCard card) {
		    CollectionCardPresenter presenter = GetPresenter(card);
		    if (presenter != null)
		    {
		        OpenCardMenu(presenter);
		        ScrollToCard(card);
		    }
		}

		/// <summary>
		/// The one-time setup runs only while the preview is inactive, so a repeated call neither
		/// re-inits the card nor slides the tab bar out again.
		/// </summary>
		private void TurnOnPreview()
		{
			ShowCardCollection(false);
			ScrollRect.enabled = false;
			if (!previewCardParent.activeSelf) {
				previewCardParent.SetActive(true);
				InitCard(_usedCard, _previewCard);
				_previewCard.SetSelected(true);
				TabBarController.Instance.SlideOut();
			}
		}

		/// <summary>
		/// Cancels any scroll in progress and shows the collection again; the tab bar slides back
		/// in only if the preview was active.
		/// </summary>
		public void TurnOffPreview()
		{
			scrollToPositionComponent.CancelScrollRoutine();
			ShowCardCollection(true);
			ScrollRect.enabled = true;
			if (previewCardParent.activeSelf) {
				previewCardParent.SetActive(false);
				TabBarController.Instance.SlideIn();
			}
		}

		/// <summary>
		/// Clicking the card that is already selected closes its menu and stops there. Any other
		/// card closes the old menu, opens its own and is scrolled into view.
		/// </summary>
		private void SelectCard(CollectionCardPresenter presenter)
		{
			if (_selectedCardPresenter == presenter) {
				CloseCardMenu();
				return;
			}

			if (_selectedCardPresenter != null) {
				CloseCardMenu();
			}

			if (presenter != null) {
				OpenCardMenu(presenter);
			}

			scrollToPositionComponent.ScrollTo(presenter.transform as RectTransform);
		}

		private void StartCardSwitchAnimation()
		{
			// The slot's list index names the animator trigger: a card switched into slot 5 fires
			// "ToSlot5".
			int switchIndex = _battleDeckPresenters.IndexOf(_battleDeckCardToSwitchOut);
			_previewCardAnimator.SetTrigger($"ToSlot{switchIndex}");
			SetBattleDeckWiggling(false);
		}

		private void CheckState(CollectionViewState expectedState)
		{
			if (CurrentState != expectedState) {
				throw new InvalidOperationException("Invalid state : " + CurrentState.ToString());
			}
		}

		private void ApplyClickAllowedPredicate(CollectionCardPresenter presenter)
		{
			// Disables the click handler for cards the predicate rejects; a null predicate enables
			// all of them.
			presenter.CardClickHandler.interactable = _clickAllowedPredicate == null || _clickAllowedPredicate(presenter.Card);
		}

		/// <summary>
		/// Use is offered only if the card is owned, not already in the active deck, and allowed by
		/// the use predicate. The upgrade button replaces the info button when the card can level
		/// up, and both are hidden when the info predicate rejects the card.
		/// </summary>
		private void OpenCardMenu(CollectionCardPresenter presenter)
		{
			if (presenter == null) {
				return;
			}
			_selectedCardPresenter = presenter;
			_selectedCardName = presenter.Card.Name;
			bool upgradeAllowed = presenter.Card.CanLevelUp();
			
			bool infoShown = _infoButtonShownPredicate == null || _infoButtonShownPredicate(presenter.Card);

			bool useShown = _useButtonShownPredicate == null || _useButtonShownPredicate(presenter.Card);
			bool useAllowed = !PlayerBattleDeck.Contains(presenter.Card) && PlayerOwnsCard(presenter.Card) && useShown;
			
			_selectedCardPresenter.OpenMenu(useAllowed, 
				!upgradeAllowed && infoShown, 
				upgradeAllowed && infoShown);
		}

		private void CloseCardMenu()
		{
			// Expects an open menu: _selectedCardPresenter is used without a null check.
			_selectedCardPresenter.CloseMenu();
			_selectedCardPresenter = null;
			_selectedCardName = null;
		}

		/// <summary>
		/// Matches by card name, checking deck slots first and then the pool, so a card shown in
		/// both resolves to its deck slot; logs an error and returns null when neither has it.
		/// </summary>
		private CollectionCardPresenter GetPresenter(PlayerCard card)
		{
			var presenter = _battleDeckPresenters.Find(x => x.Card.Name == card.Name);
			if (presenter != null) {
				return presenter;
			}
			presenter = _collectionPresenters.Find(x => x.Card.Name == card.Name);
			if (presenter == null) {
				Debug.LogErrorFormat("The card of name {0} was not found in the collection!", card.Name);
			}
			return presenter;
		}

		/// <summary>
		/// Choosing the current order again flips the direction, and choosing a different one
		/// resets it: Health then Health gives reversed, then Damage gives normal. Both cases clear
		/// deck dirtiness, so the deck is resorted as well.
		/// </summary>
		private void OnSortOrderSelected(SortCriterium oldOrder, SortCriterium newOrder)
		{
			_deckSortingIsDirty = false;
			if (oldOrder == newOrder) {
				_sortingReversed = !_sortingReversed;
			}
			else {
				_sortingReversed = false;
			}

			FillCardCollection();
		}

		private void OnPlayerCardsChanged()
		{
			// Changes that arrive while the collection is hidden or during the slot animation are
			// deferred and applied by ShowCardCollection(true).
			if (_collectionVisible && CurrentState != CollectionViewState.SwitchSlotAnimationPlaying) {
				FillCardCollection();
			}
			else {
				_hasPendingCollectionChanges = true;
			}
		}

		private void OnSelectedDeckChanged()
		{
			_deckSortingIsDirty = false;
			// The selection name is dropped so the rebuild for the new deck does not reopen a
			// menu.
			_selectedCardName = null;
			if (_collectionVisible && CurrentState != CollectionViewState.SwitchSlotAnimationPlaying) {
				FillCardCollection();
			}
			else {
				_hasPendingCollectionChanges = true;
			}
		}

		private void InitCard(PlayerCard card, CollectionCardPresenter cardPresenter)
		{
			// A null card or presenter leaves the presenter untouched. Availability is set from
			// three flags: owned, findable in an unlocked territory, and findable by the next
			// territory. The DPS icon shows only while sorting by damage per second, and every
			// init closes the menu, which TryReselectCard may reopen.
			if (card != null && cardPresenter != null) {
				cardPresenter.Init(this);
				cardPresenter.SetCard(card);
				cardPresenter.SetAvailable(PlayerOwnsCard(card), CanCardBeFound(card.Properties), CanCardBeFoundInNextTerritory(card.Properties));
				cardPresenter.ToggleDpsIcon(SelectedProperty == SortCriterium.DamagePerSecond);
				cardPresenter.CloseMenu();
			}
		}

		private void EnsureBattleDeckPresenters()
		{
			// The slot presenters are built on the first fill only; later calls find the list
			// populated.
			if (_battleDeckPresenters.Count == 0) {
				for (int i = 0; i < Constants.NumCardsPerDeck; i++) {
					var go = Instantiate(cardPrefab.gameObject);
					// Slots 0 to 3 go in the top row and the rest in the bottom row.
					go.transform.SetParent(i < 4 ? topBattleDeckRow : bottomBattleDeckRow, false);
					_battleDeckPresenters.Add(go.GetComponent<CollectionCardPresenter>());
				}
			}
		}

		private void UpdateSectionTexts()
		{
			collectionSection.SetTitle(IXBERO.Localization.Localization.Key("card_collection"));
			for (int i = 0; i < battlegroundSections.Length; i++) {
				// Battleground names are numbered from 1, so section i gets name i + 1.
				battlegroundSections[i].SetTitle(CalrofenLocalizations.GetBattlegroundName(i + 1));
			}
		}

		/// <summary>
		/// Used for Health, Damage and EnergyCost.
		/// </summary>
		private int CompareInts(int a, int b)
		{
			return a - b;
		}

		private int CompareFloats(float a, float b)
		{
			if (a < b) {
				return -1;
			}
			else if (a > b) {
				return 1;
			}
			return 0;
		}

		private int DefaultCardComparer(CardProperties lhsProps, CardProperties rhsProps)
		{
			// Earlier unlock territory first, then by BaseKey. Territories 1 and 3 give -2, so the
			// territory-1 card sorts first.
			var cardDifference = lhsProps.UnlockTerritory - rhsProps.UnlockTerritory;
			if (cardDifference != 0) {
				return cardDifference;
			}
			return lhsProps.BaseKey.CompareTo(rhsProps.BaseKey);
		}

		private int CardRarityComparer(PlayerCard lhs, PlayerCard rhs)
		{
			// Ascending by the rarity's integer value.
			return (int)lhs.Rarity - (int)rhs.Rarity;
		}

		/// <summary>
		/// Health, damage and DPS sort from high to low because rhs is passed first; energy cost,
		/// deploy time and attack time sort from low to high. Ties and unlisted criteria fall back
		/// to DefaultCardComparer, and reversal negates both paths. Health 100 against 80 gives
		/// CompareInts(80, 100) = -20, so the 100 card comes first; reversed, it gives 20.
		/// </summary>
		private int OwnedCardComparer(PlayerCard lhs, PlayerCard rhs)
		{
			int difference = 0;
			switch (SelectedProperty) {
				case SortCriterium.Health:
					difference = CompareInts(rhs.Health, lhs.Health);
					break;
				case SortCriterium.Damage:
					difference = CompareInts(rhs.Attack, lhs.Attack);
					break;
				case SortCriterium.DamagePerSecond: {
					difference = CompareFloats(rhs.DamagePerSecond, lhs.DamagePerSecond);
				}
					break;
				case SortCriterium.EnergyCost:
					difference = CompareInts(lhs.EnergyCost, rhs.EnergyCost);
					break;
				case SortCriterium.DeployTime:
					difference = CompareFloats(lhs.DeploymentDurationInSeconds, rhs.DeploymentDurationInSeconds);
					break;
				case SortCriterium.AttackTime:
					difference = CompareFloats(lhs.AttackCooldownDurationInSeconds, rhs.AttackCooldownDurationInSeconds);
					break;
				default:
					break;
			}

			var sortingReversedModifier = _sortingReversed ? -1 : 1;
			if (difference != 0) {
				return difference * sortingReversedModifier;
			}
			return DefaultCardComparer(lhs.Properties, rhs.Properties) * sortingReversedModifier;
		}

		/// <summary>
		/// Hides the groups by alpha and interactable and toggles the deck selection object;
		/// becoming visible applies a deferred rebuild.
		/// </summary>
		private void ShowCardCollection(bool show) {
			_collectionVisible = show;
			headerGroup.alpha = show ? 1 : 0;
			headerGroup.interactable = show;
			collectionGroup.alpha = show ? 1 : 0;
			collectionGroup.interactable = show;
			deckSelectionController.gameObject.SetActive(show);

			if (_collectionVisible && _hasPendingCollectionChanges) {
				_hasPendingCollectionChanges = false;
				FillCardCollection();
			}
		}

		/// <summary>
		/// Rebuild order: the deck slots (unless sorting is dirty), then every pooled presenter is
		/// returned and retaken for the lists, and any left over are hidden at the end.
		/// </summary>
		private void FillCardCollection()
		{
			if (!_deckSortingIsDirty) {
				FillDeck();
			}

			_collectionPresenters.ReturnAll();
			var foundCardCollection = new List<PlayerCard>(Player.FoundCardCollection);
            var notFoundActiveDeckCards = new List<PlayerCard>(Player.FoundUnchosenCardCollectionInActiveDeck);

			// The collection section lists Player's FoundUnchosenCardCollectionInActiveDeck,
			// sorted with the same comparer as the deck.
			notFoundActiveDeckCards.Sort(OwnedCardComparer);
            FillList(notFoundActiveDeckCards.ConvertAll(x => x.Name), collectionSection);

            var campaignProperties = new CampaignProperties();
            
			var allCards = CardProperties.AllCardProperties;
			var foundCardsByBattleground = new List<List<CardProperties>>();

			if (campaignProperties.TerritoryCount != battlegroundSections.Length) {
				Debug.LogErrorFormat("The number of territories ({0}) doesn't match the number of linked battleground parents ({1}).", campaignProperties.TerritoryCount, battlegroundSections.Length);
			}

			for (int i = 0; i < campaignProperties.TerritoryCount; i++) {
				foundCardsByBattleground.Add(new List<CardProperties>());
			}

			// Battleground sections list only cards that have not been found, bucketed by their
			// 1-based UnlockTerritory, so UnlockTerritory 3 goes to bucket 2. Cards beyond the
			// territory count are logged and left out.
			for (int i = 0; i < allCards.Count; i++) {
				var cardProperties = allCards[i];
				if (foundCardCollection.Contains(card => card.Name == cardProperties.BaseKey)) {
					continue;
				}
				if (cardProperties.UnlockTerritory - 1 < foundCardsByBattleground.Count) {
					foundCardsByBattleground[cardProperties.UnlockTerritory - 1].Add(cardProperties);
				}
				else {
					Debug.LogErrorFormat("'{0}' has an UnlockTerritory property of {1}, which is larged than the number of territories ({2}).", cardProperties.BaseKey, cardProperties.UnlockTerritory, campaignProperties.TerritoryCount);
				}
			}

			// Buckets or sections beyond the shorter of the two counts are not filled.
			for (int i = 0; i < foundCardsByBattleground.Count && i < battlegroundSections.Length; i++) {
				foundCardsByBattleground[i].Sort((lhs, rhs) => DefaultCardComparer(lhs, rhs));
				FillList(foundCardsByBattleground[i].ConvertAll(x => x.BaseKey), battlegroundSections[i]);
			}

			// Presenters not taken during this rebuild stay in the pool and are hidden.
			foreach (var presenter in _collectionPresenters.Available) {
				presenter.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Sorts a copy of the active deck with OwnedCardComparer and assigns it slot by slot; the
		/// deck must hold at least NumCardsPerDeck cards for the indexing to succeed.
		/// </summary>
		private void FillDeck()
		{
			EnsureBattleDeckPresenters();
			var battleDeck = new List<PlayerCard>(PlayerBattleDeck);

			battleDeck.Sort(OwnedCardComparer);
			for (int i = 0; i < Constants.NumCardsPerDeck; i++) {
				var battleDeckCard = battleDeck[i];
				var presenter = _battleDeckPresenters[i];
				InitCard(battleDeckCard, presenter);
				TryReselectCard(presenter);
			}
		}

		private void FillList(IList<string> cardNames, CardCollectionSection cardsParent)
		{
			// An empty list hides the section and takes no presenters.
			if (cardNames.Count == 0) {
				cardsParent.SetVisible(false);
				return;	
			}
			cardsParent.SetVisible(true);

			var foundCardCollection = Player.FoundCardCollection;
            var notFoundCardCollection = Player.NotFoundCardCollection;

			// Each name takes a pooled presenter named after the card; the card is looked up in
			// the found collection first, then in the not-found collection.
			for (int i = 0; i < cardNames.Count; i++) {
				CollectionCardPresenter presenter = _collectionPresenters.Take();
				presenter.gameObject.SetActive(true);
				var cardName = cardNames[i];
				presenter.gameObject.name = cardName;
				var card = foundCardCollection.Find(c => c.Name == cardName);
				if (card == null) {
					card = notFoundCardCollection.Find(playerCard => playerCard.Name == cardName);
				}
				cardsParent.AddCard(presenter.gameObject);

				InitCard(card, presenter);
				ApplyClickAllowedPredicate(presenter);
				TryReselectCard(presenter);
			}
		}

		private void TryReselectCard(CollectionCardPresenter presenter)
		{
			// Reopens the menu on whichever presenter now shows the previously selected card.
			if (_selectedCardName != null && presenter != null && _selectedCardName == presenter.Card.Name) {
				OpenCardMenu(presenter);
			}
		}

		private bool PlayerOwnsCard(PlayerCard card)
		{
			return Player.FoundCardCollection.Contains(x => x.Name == card.Name);
		}

		/// <summary>
		/// With highest unlocked territory 2, a card with UnlockTerritory 3 fails here but passes
		/// CanCardBeFoundInNextTerritory, since 3 &lt;= 2 + 1.
		/// </summary>
		private bool CanCardBeFound(CardProperties cardProperties)
		{
			CampaignController campaignController = RootController.Instance.CampaignController;
			TerritoryData highestUnlockedTerritoryData = campaignController.GetHighestUnlockedTerritory();

			return cardProperties.UnlockTerritory <= highestUnlockedTerritoryData.Number;
		}

		private bool CanCardBeFoundInNextTerritory(CardProperties cardProperties)
		{
			CampaignController campaignController = RootController.Instance.CampaignController;
			TerritoryData highestUnlockedTerritoryData = campaignController.GetHighestUnlockedTerritory();

			return cardProperties.UnlockTerritory <= highestUnlockedTerritoryData.Number + 1;
		}
		
		/// <summary>
		/// Matches by name against the active deck.
		/// </summary>
		private bool IsCardInBattleDeck(PlayerCard card)
		{
			return Player.ActiveBattleDeck.Contains(x => x.Name == card.Name);
		}

		/// <summary>
		/// Factory handed to the presenter pool in Awake.
		/// </summary>
		private CollectionCardPresenter CreateCardPresenter()
		{
			return Instantiate(cardPrefab);
		}
	}
}
