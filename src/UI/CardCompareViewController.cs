/*
 * Lets the player compare one card against the other cards they have found. A large copy of the
 * main card sits above a horizontal carousel of the other cards, sorted by energy cost. The card
 * nearest the scroll centre has its stats compared with the main card's. Scroll events pick the
 * compared card, and Update eases the scroll position onto the picked card whenever no drag is
 * running. The flags _dragging, _autoScrolling and _scrollStickingAwake decide whether dragging,
 * button scrolling or scroll events control the pick. Init must follow each showing, since
 * OnShowing empties the card list.
 */
namespace MELROREN.UI
{
	using System.Collections.Generic;
	using IXBERO.Localization;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using MELROREN.ExtensionMethods;
	using MELROREN.Audio;
	using MELROREN.Controller;
	using Model;

	public class CardCompareViewController : ViewController
	{
		[SerializeField]
		private Text title = null;

		[SerializeField]
		private RectTransform cardRoot = null;

		[SerializeField]
		private CardStatsPresenter cardStats = null;

		[SerializeField]
		private CardStatsPresenter compareStats = null;

		[SerializeField]
		private Button swapButton = null;

		[Space(0x08)]
		[SerializeField]
		private Canvas canvas = null;

		[SerializeField]
		private ScrollRect cardsScrollView = null;

		[SerializeField]
		private RectTransform cardsScrollViewContent = null;

		[SerializeField]
		private CardAtLevelPresenter cardAtLevelPrefab = null;

		[SerializeField]
		private float cardIdleWidth = 0.25f;

		[SerializeField]
		private float scrollStickStrength = 10f;

		[SerializeField]
		private float scrollSensitivity = 1.0f;

		[Space(0x08)]
		[SerializeField]
		private AudioPlayer.Clip cardSwipeSound = AudioPlayer.Clip.CardMoved;

		/// <summary>
		/// The main card, shown large and used as the baseline for every comparison.
		/// </summary>
		private PlayerCard _card;
		/// <summary>
		/// Slot in _cards, and in the presenter list at the same position, of the card whose stats
		/// are shown and which is drawn in colour.
		/// </summary>
		private int _showingCardIndex;
		
		/// <summary> Presenters for the cards to compare with. </summary>
		private readonly List<CardAtLevelPresenter> _cardComparePresenters = new List<CardAtLevelPresenter>();

		/// <summary>
		/// The found cards of the player that the current card
		/// can be compared with, sorted by energy cost.
		/// </summary>
		private List<PlayerCard> _cards = new List<PlayerCard>();

		private bool _dragging;

		private bool _scrollStickingAwake = true;
		/// <summary>
		/// Slot the snap animation in Update heads for.
		/// </summary>
		private int _stickToCardIndex;

		/// <summary>
		/// While set, scroll events do not change the pick, so a snap started by a button or on
		/// opening is not overridden by the positions it passes through; cleared when the snap
		/// arrives or a drag begins.
		/// </summary>
		private bool _autoScrolling;
		
		public override string ViewName { get { return "CardCompareView"; } }

		protected override void OnShowing()
		{
			base.OnShowing();
			_showingCardIndex = 0;
			_stickToCardIndex = 0;
			_cards.Clear();
			_scrollStickingAwake = true;
			_dragging = false;
			_autoScrolling = false;
		}

		protected override void OnHiding()
		{
			base.OnHiding();
			_scrollStickingAwake = false;
		}

		protected virtual void Update()
		{
			if (!_dragging && _scrollStickingAwake)
			{
				UpdateStickingToCard();
			}
		}


		/// <summary>
		/// Shows the main card and rebuilds the carousel; the swap button only works when the main
		/// card itself is among the player's found cards.
		/// </summary>
		public void Init(PlayerCard card, bool scrollToFirstMatch)
		{
			_card = card;
			ShowCard();
			FillCardsScrollView(scrollToFirstMatch);
			swapButton.interactable = RootController.Instance.Player.FoundCardCollection.Contains(_card);
		}

		private void ShowCard()
		{
			// Replaces any previous large card with a fresh presenter sized to cardRoot's width.
			cardRoot.DestroyChildren();
			var card = Instantiate(cardAtLevelPrefab);
			card.transform.SetParent(cardRoot, false);
			card.SetCard(_card.Properties, _card.Level, cardRoot.rect.width);
			title.SetOriginalText(CalrofenLocalizations.GetCardName(_card.Properties));
			cardStats.SetStats(_card);
		}

		/// <summary>
		/// Plays the swipe sound only when the shown slot changes and wakes the snap only when its
		/// target changes, so repeated scroll events at one slot stay silent.
		/// </summary>
		public void ShowStatsForCard(int cardIndex)
		{
			if (_cards == null)
			{
				return;
			}

			compareStats.SetStats(_cards[cardIndex]);
			compareStats.CompareStats(_card);

			if (_showingCardIndex != cardIndex)
			{
				_showingCardIndex = cardIndex;

				AudioPlayer.Instance.Play(cardSwipeSound);
			}

			if (_stickToCardIndex != cardIndex)
			{
				_stickToCardIndex = cardIndex;

				_scrollStickingAwake = true;
			}
		}
		
		private void UpdateStickingToCard()
		{
			float horizontalNormalizedPosition = cardsScrollView.horizontalNormalizedPosition;
			// Converts the 0..1 scroll position into slot units, e.g. with 5 presenters position
			// 0.5 is slot 2.
			float normalizedSnappedPosition = horizontalNormalizedPosition * (_cardComparePresenters.Count - 1);
			// Snapping stops within 0.001 slot of the target, which also ends any button-started
			// auto scroll.
			if (Mathf.Abs(normalizedSnappedPosition - _stickToCardIndex) > 0.001f)
			{
				float realPosition = _showingCardIndex / (float)(_cardComparePresenters.Count - 1);
				// Scales the offset from the snap target by scrollStickStrength^(-deltaTime) each
				// frame, so the strength, above one, is what the offset shrinks by each second.
				cardsScrollView.horizontalNormalizedPosition = ((horizontalNormalizedPosition - realPosition) * Mathf.Pow(scrollStickStrength, -Time.deltaTime)) + realPosition;
			}
			else
			{
				_scrollStickingAwake = false;
				_autoScrolling = false;
			}
		}

		/// <summary>
		/// Reuses presenters across calls: with 3 presenters and 5 cards, two are created and all
		/// five refilled; with 5 presenters and 3 cards, the last two are destroyed from the end,
		/// so card and presenter slots stay aligned.
		/// </summary>
		private void FillCardsScrollView(bool scrollToFirstMatch)
		{
			// Copies the found cards, orders them by energy cost and drops the main card from the
			// list.
			_cards = new List<PlayerCard>(RootController.Instance.Player.FoundCardCollection);
			_cards.Sort((lhs, rhs) => lhs.EnergyCost.CompareTo(rhs.EnergyCost));
			_cards.Remove(_card);

			// Create missing presenter
			for (var i = _cardComparePresenters.Count; i < _cards.Count; ++i)
			{
				var presenter = Instantiate(cardAtLevelPrefab);
				presenter.transform.SetParent(cardsScrollViewContent, false);
				_cardComparePresenters.Add(presenter);
			}

			// Initialize shared presenters
			for (var i = 0; i < _cards.Count; ++i)
			{
				var card = _cards[i];
				var presenter = _cardComparePresenters[i];
				presenter.SetCard(card.Properties, card.Level, cardRoot.rect.width);
			}

			// Destroy exceeding presenter
			for (var i = _cardComparePresenters.Count - 1; i >= _cards.Count; --i)
			{
				var presenter = _cardComparePresenters[i];
				Destroy(presenter.gameObject);
				_cardComparePresenters.Remove(presenter);
			}

			if (scrollToFirstMatch)
			{
				// Starts at the card whose cost is nearest at or below the main card's, and marks
				// the scroll as automatic so the snap there is not overridden.
				var index = FindNearestIndexForEnergy(_card.EnergyCost);
				_showingCardIndex = index;
				_stickToCardIndex = index;
				ShowStatsForCard(index);
				_autoScrolling = true;
			}

			// Applies scales and colours at once; when not auto scrolling this also picks the slot
			// under the current scroll position.
			OnScrollChanged(cardsScrollView.normalizedPosition);
		}

		/// <summary>
		/// Searches downwards from the given cost, e.g. cost 5 against costs [2, 3, 3, 6] misses 5
		/// and 4 and returns index 1; if nothing matches down to cost 1, or energy starts at zero
		/// or below, the -1 is clamped to slot 0.
		/// </summary>
		private int FindNearestIndexForEnergy(int energy)
		{
			var index = -1;
			while (index < 0 && energy > 0)
			{
				index = _cards.FindIndex(c => c.EnergyCost == energy);
				--energy;
			}
			return Mathf.Clamp(index, 0, _cards.Count - 1);
		}

		public void OnSwitchClicked()
		{
			// Makes the compared card the main card, which rebuilds the carousel without it, and compares
			// the card now in its place, as OnScrollChanged does not while a snap runs.
			Init(_cards[_showingCardIndex], false);
			ShowStatsForCard(_showingCardIndex);
		}

		public void OnCloseClicked()
		{
			// Returns to the info view for the main card, which after a swap is the card swapped
			// in.
			CardInfoViewController controller = NavigationController.Instance.Show("CardInfoView") as CardInfoViewController;
			controller.Init(_card);
		}

		public void OnScrollChanged(Vector2 scrollvec)
		{
			// Distance from the scroll centre in slots sets the scale: with cardIdleWidth 0.25 the
			// centred card gets 1.7 - 0.7 = 1.0, a card one slot away 1.7 - 0.75 = 0.95, and one
			// two slots away the minimum 0.7.
			float scrollRectNormalized = scrollvec.x * (_cardComparePresenters.Count - 1);
			for (int i = 0; i < _cardComparePresenters.Count; i++)
			{
				float scrollNormalized = i - scrollRectNormalized;
				float scale = 1.7f - Mathf.Clamp(Mathf.Abs(scrollNormalized) - cardIdleWidth, 0.7f, 1.0f);
				_cardComparePresenters[i].SetScale(scale);
				_cardComparePresenters[i].SetColored(i == _showingCardIndex);
			}
			if (!_autoScrolling)
			{
				// Rounds to the nearest slot, e.g. 5 cards at position 0.6 give 2.4 and pick slot
				// 2.
				var index = Mathf.Clamp(Mathf.RoundToInt(scrollRectNormalized), 0, _cards.Count - 1);
				ShowStatsForCard(index);
			}
		}

		public void OnBeginDrag(BaseEventData data)
		{
			// A drag takes over from any snap or button scroll, so scroll events pick the card
			// live.
			_dragging = true;
			_scrollStickingAwake = false;
			_autoScrolling = false;
		}

		public void OnDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null)
			{
				return;
			}

			// Divides the pointer's pixel delta by the content width in screen pixels to get a
			// normalized step; negating it makes the content move with the pointer.
			var delta = data.delta.x / (cardsScrollViewContent.rect.width * canvas.scaleFactor);
			cardsScrollView.horizontalNormalizedPosition += -delta * scrollSensitivity;
		}

		public void OnEndDrag(BaseEventData baseData)
		{
			var data = baseData as PointerEventData;
			if (data == null)
			{
				return;
			}

			// Restarts snapping towards the slot last picked by scroll events during the drag.
			_dragging = false;
			_scrollStickingAwake = true;
		}

		public void ScrollLeft()
		{
			// Steps to the next, higher-cost slot; ShowStatsForCard re-wakes the sticking flag
			// cleared here when the target changes, and _autoScrolling keeps the passing positions
			// from changing the pick.
			var targetIndex = _showingCardIndex + 1;
			if (targetIndex >= _cards.Count)
			{
				return;
			}

			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForCard(targetIndex);
		}

		public void ScrollRight()
		{
			// Steps to the previous, lower-cost slot, stopping at the first.
			var targetIndex = _showingCardIndex - 1;
			if (targetIndex < 0)
			{
				return;
			}

			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForCard(targetIndex);
		}
	}
}
