/*
 * Shows one card's details above a horizontal strip with one presenter for every level from the
 * card's current level to its maximum. Each presenter is flipped according to its distance from
 * the scroll centre. The level under the centre decides which level-dependent stats are shown, and
 * Update eases the strip onto that level whenever no drag runs, raising CardAtLevelShownEvent when
 * it arrives. Upgrading spends coins, levels the card and fades out the presenter of the level
 * left behind. _presenterLevelOffset and _invisibleLevels map levels to presenters and limit which
 * levels can be reached; OnShowing resets them, so Init must follow each showing.
 */
namespace MELROREN.UI
{
	using IXBERO.Localization;
	using IXBERO.UI;
	using MELROREN.Audio;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using IXBERO.AlertSystem;
	using UnityEngine;
	using MELROREN.Controller;
	using MELROREN.Model;
	using CardProperties = MELROREN.Properties.CardProperties;

	public class CardInfoViewController : ViewController
	{
		public delegate void CardAtLevelShownEventHandler(CardAtLevelPresenter card, CardProperties properties, int level);
		public event CardAtLevelShownEventHandler CardAtLevelShownEvent;
		/// <summary>
		/// Raises CardAtLevelShownEvent only when it has subscribers; UpdateStickingToLevel calls
		/// it once the strip settles on a level.
		/// </summary>
		public void FireCardAtLevelShownEvent(CardAtLevelPresenter card, CardProperties properties, int level)
		{
			if (CardAtLevelShownEvent != null)
				CardAtLevelShownEvent(card, properties, level);
		}

		[SerializeField]
		private Text title = null;

		[SerializeField]
		private Text description = null;

		[SerializeField]
		private Text rarityLabel = null;

		[SerializeField]
		private GameObject upgradeButtonRoot = null;

		[SerializeField]
		private Button upgradeButton = null;

		[SerializeField]
		private GameObject redUpgradeButton = null;

		[SerializeField]
		private Button useButton = null;

		[SerializeField]
		private GameObject buttonsParent = null;

		[SerializeField]
		private Text upgradeValueLabel = null;

		[SerializeField]
		private Text playerXpLabel = null;

		[Space(0x08)]
		[SerializeField]
		private CardPropertyPresenter damagePerSecondElement = null;

		[SerializeField]
		private CardPropertyPresenter hitSpeedElement = null;

		[SerializeField]
		private CardPropertyPresenter deployTimeElement = null;

		[Space(0x08)]
		[SerializeField]
		private Canvas canvas = null;

		[SerializeField]
		private ScrollRect cardsScrollView = null;

		[SerializeField]
		private RectTransform cardsScrollViewContent = null;

		[SerializeField]
		private RectTransform cardsScrollViewport = null;

		[SerializeField]
		private CardAtLevelPresenter cardAtLevelPrefab = null;

		[SerializeField]
		private float cardRotationWidth = 0.25f;

		[SerializeField]
		private float cardIdleWidth = 0.25f;

		[SerializeField]
		private float scrollStickStrength = 10f;

		[SerializeField]
		private float scrollSensitivity = 1.0f;

		[Space(0x08)]
		[SerializeField]
		private AudioPlayer.Clip cardSwipeSound = AudioPlayer.Clip.CardMoved;

		private PlayerCard _card;
		private int _showingLevel;

		/// <summary>
		/// One presenter per level, starting at _presenterLevelOffset, indexed through
		/// PresenterIndex.
		/// </summary>
		private CardAtLevelPresenter[] _cardAtLevelPresenters = new CardAtLevelPresenter[0];
		private bool _scrollStickingAwake = true;

		/// <summary>
		/// Optional extra condition for enabling the use button; null allows use.
		/// </summary>
		private System.Predicate<PlayerCard> _useButtonShownPredicate;

		private bool _dragging = false;
		/// <summary>
		/// Cleared by the use and compare buttons so the tab bar stays hidden when leaving for
		/// those views.
		/// </summary>
		private bool _showTabBarOnHide = true;
		private bool _autoScrolling = false;
		private int _stickToLevel = 0;

		/// <summary>
		/// Indicates the level at which the presenters begin.
		/// </summary>
		private int _presenterLevelOffset = 0;

		/// <summary>
		/// The number of presenters which are started
		/// at the beginning which should not be shown.
		/// </summary>
		private int _invisibleLevels = 0;

		public override string ViewName { get { return "CardInfoView"; } }

		public GameObject UpgradeButton { get { return upgradeButtonRoot; } }

		public CardAtLevelPresenter CurrentPresenter
		{
			get { return _cardAtLevelPresenters[PresenterIndex(ShowingLevel)]; }
		}

		public PlayerCard Card { get { return _card; } }

		public int ShowingLevel { get { return _showingLevel; } }

		/// <summary>
		/// Indicates the first level that gets shown.
		/// Lower levels do not get shown.
		/// </summary>
		private int FirstVisibleLevel
		{
			// E.g. presenters built at level 3 with two upgrades since give 3 + 2 = 5; levels 3
			// and 4 remain in the array but can no longer be selected.
			get { return _presenterLevelOffset + _invisibleLevels; }
		}

		/// <summary>
		/// Narrows the viewport to one presenter's width, but only if presenters already exist,
		/// which requires Init to have run before Start.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			if (_cardAtLevelPresenters.Length > 0)
			{
				var presenterTransform = _cardAtLevelPresenters[0].transform as RectTransform;
				if (presenterTransform != null)
				{
					var presenterWidth = presenterTransform.rect.width;
					cardsScrollViewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, presenterWidth);
				}
			}
		}

		/// <summary>
		/// Resets level and scroll state, hides the tab bar and subscribes to currency changes;
		/// OnHiding removes the same handler.
		/// </summary>
		protected override void OnShowing()
		{
			base.OnShowing();
			_showingLevel = 0;
			_stickToLevel = 0;
			_presenterLevelOffset = 0;
			_invisibleLevels = 0;
			_cardAtLevelPresenters = new CardAtLevelPresenter[0];
			_scrollStickingAwake = true;
			_dragging = false;
			_autoScrolling = false;
			TabBarController.Instance.SlideOut();
			RootController.Instance.Player.CurrenciesChangedEvent += OnCurrenciesChanged;
		}

		protected override void OnHiding()
		{
			base.OnHiding();
			_scrollStickingAwake = false;
			// The tab bar returns on hide unless the use or compare button cleared the flag, and
			// the flag is reset for the next hide.
			if (_showTabBarOnHide)
			{
				TabBarController.Instance.SlideIn();
			}
			_showTabBarOnHide = true;

			RootController.Instance.Player.CurrenciesChangedEvent -= OnCurrenciesChanged;
		}

		protected virtual void Update()
		{
			if (!_dragging && _scrollStickingAwake)
			{
				UpdateStickingToLevel();
			}
		}


		/// <summary>
		/// ShowStatsForLevel runs before FillCardsScrollView, so its clamp sees the offsets reset
		/// by OnShowing; FillCardsScrollView then sets the offset to the card's level.
		/// </summary>
		public void Init(PlayerCard card)
		{
			_card = card;
			UpdateLevelIndependentStats();
			ShowStatsForLevel(card.Level);
			FillCardsScrollView();
		}

		/// <summary>
		/// Clamps into FirstVisibleLevel..MaxLevel, refreshes stats and plays the swipe sound only
		/// when the level changes, and wakes the snap only when its target changes.
		/// </summary>
		public void ShowStatsForLevel(int level)
		{
			// Clamp level
			if (level < FirstVisibleLevel)
			{
				level = FirstVisibleLevel;
			}
			else if (level > _card.MaxLevel)
			{
				level = _card.MaxLevel;
			}

			if (_showingLevel != level)
			{
				_showingLevel = level;

				AudioPlayer.Instance.Play(cardSwipeSound);

				UpdateLevelDependentStats();
			}

			if (_stickToLevel != level)
			{
				_stickToLevel = level;
				
				_scrollStickingAwake = true;
			}
		}

		/// <summary>
		/// Indicates the index in the presenter array
		/// for the given level. Does not clamp the result.
		/// </summary>
		private int PresenterIndex(int level)
		{
			// E.g. with offset 3, level 5 maps to presenter 2.
			return level - _presenterLevelOffset;
		}

		private bool CanUseCard()
		{
			var player = RootController.Instance.Player;
			// Usable only when the card is among the found, unchosen cards of the active deck.
			return player.FoundUnchosenCardCollectionInActiveDeck.Contains(_card);
		}

		private bool MayUseCard()
		{
			return _useButtonShownPredicate == null || _useButtonShownPredicate(_card);
		}

		private void UpdateStickingToLevel()
		{
			var horizontalNormalizedPosition = cardsScrollView.horizontalNormalizedPosition;
			var normalizedSnappedPosition = horizontalNormalizedPosition * (_cardAtLevelPresenters.Length - 1);
			// Works in presenter units, e.g. with 11 presenters the target for index 4 is 4 / 10 =
			// 0.4, approached by the same exponential easing as in the compare view.
			var index = PresenterIndex(_stickToLevel);
			if (Mathf.Abs(normalizedSnappedPosition - index) > 0.001f)
			{
				var realPosition = index / (float)(_cardAtLevelPresenters.Length - 1);
				cardsScrollView.horizontalNormalizedPosition = ((horizontalNormalizedPosition - realPosition) * Mathf.Pow(scrollStickStrength, -Time.deltaTime)) + realPosition;
			}
			else
			{
				// Arrival stops the animation and reports the shown level's presenter; the length
				// check avoids indexing an empty array.
				_scrollStickingAwake = false;

				if (_cardAtLevelPresenters.Length > 0)
				{
					FireCardAtLevelShownEvent(_cardAtLevelPresenters[PresenterIndex(ShowingLevel)], _card.Properties, ShowingLevel);
				}
			}
		}

		private void FillCardsScrollView()
		{
			// Removes the presenters of any earlier card.
			foreach (RectTransform child in cardsScrollViewContent)
			{
				Destroy(child.gameObject);
			}

			CardProperties cardProps = _card.Properties;
			var minLevel = _card.Level;
			var maxLevel = cardProps.MaxLevel;
			// E.g. level 3 with maximum 13 gives 11 presenters, level L at index L - 3, and only
			// the current level is coloured.
			var scrolls = maxLevel - minLevel + 1;
			_cardAtLevelPresenters = new CardAtLevelPresenter[scrolls];
			for (int level = minLevel; level <= maxLevel; ++level)
			{
				var presenter = Instantiate(cardAtLevelPrefab);
				presenter.transform.SetParent(cardsScrollViewContent, false);
				presenter.name = cardAtLevelPrefab.name + " lvl " + level;
				presenter.SetCard(cardProps, level, cardsScrollViewport.rect.width);
				presenter.SetColored(level == minLevel);
				_cardAtLevelPresenters[level - minLevel] = presenter;
			}

			// The strip starts at the card's own level at the left end; OnScrollChanged applies
			// the rotations immediately.
			_showingLevel = minLevel;
			_presenterLevelOffset = minLevel;
			cardsScrollView.horizontalNormalizedPosition = 0.0f;
			OnScrollChanged(cardsScrollView.normalizedPosition);
		}

		private void UpdateLevelDependentStats()
		{
			if (_card == null)
			{
				return;
			}
			var properties = _card.Properties;
			// Values follow the browsed level; damage per second is attack at that level over the
			// attack time, e.g. 120 over 1.5 s shows 80.0.
			var queriedLevel = _showingLevel;
			var attackSpeed = properties.AttackSpeedInSeconds;
			var attack = properties.GetAttackAtLevel(queriedLevel);
			SetCardProperty(damagePerSecondElement, Localization.Key("damage_per_second"), Localization.Float(attack / attackSpeed, 1));
			SetCardProperty(deployTimeElement, Localization.Key("deploy_time"), Localization.Float(properties.GetDeployTimeAtLevel(queriedLevel), 1));
			// XP bounty and upgrade cost refer to the card's next real upgrade, whatever level is
			// being browsed.
			var xpBounty = properties.GetXPGainAtLevel(_card.Level + 1);
			playerXpLabel.SetOriginalText(Localization.Format("{0} {1}", Localization.ToLower(Localization.Key("earn")), Localization.Integer(xpBounty)));
			upgradeValueLabel.SetOriginalText(Localization.Integer(_card.UpgradeCostCoins), updateLocalization: false);

			UpdateUpgradeButton();

			// Use is only possible while the card's actual level is shown.
			useButton.interactable = queriedLevel == _card.Level && CanUseCard() && MayUseCard();
		}

		private void UpdateLevelIndependentStats()
		{
			if (_card == null)
			{
				return;
			}

			var properties = _card.Properties;
			title.SetOriginalText(CalrofenLocalizations.GetCardName(properties));
			description.SetOriginalText(CalrofenLocalizations.GetCardDescription(properties));
			// Hides the description when its localized text is empty.
			description.gameObject.SetActive(description.text != string.Empty);
			
			var color = GlobalUIColors.GetRarityColor(properties.Rarity);
			rarityLabel.SetOriginalText(
						Localization.Format("{0}: {1}",
						Localization.Key("card_rarity"),
						Localization.Colored(color, CalrofenLocalizations.GetRarity(properties.Rarity))));

			var attackSpeed = properties.AttackSpeedInSeconds;
			// Attack time does not depend on level here, so it is set once per card.
			SetCardProperty(hitSpeedElement, Localization.Key("attack_time"), Localization.Float(attackSpeed, 1));
		}

		private void SetCardProperty(CardPropertyPresenter presenter, Localization.RawString name, Localization.RawString value)
		{
			presenter.Init(name, value);
		}

		private void OnCurrenciesChanged()
		{
			UpdateUpgradeButton();
		}

		/// <summary>
		/// The expression reduces to cardMayLevelUp &amp;&amp; playerHasEnoughCoins, so the button
		/// works only on the card's own level with enough coins; when coins are short the red
		/// button shows instead. OnCurrenciesChanged reruns this while the view is open.
		/// </summary>
		private void UpdateUpgradeButton()
		{
			var showingCurrentLevel = _showingLevel == _card.Level;
			var cardMayLevelUp = showingCurrentLevel && _card.CanLevelUp();
			var playerHasEnoughCoins = RootController.Instance.Player.Coins >= _card.UpgradeCostCoins;
			upgradeButton.interactable = cardMayLevelUp && !(!playerHasEnoughCoins && cardMayLevelUp);
			redUpgradeButton.SetActive(!playerHasEnoughCoins && cardMayLevelUp);
		}

		public void SetUseButtonAllowedPredicate(System.Predicate<PlayerCard> useButtonShownPredicate)
		{
			_useButtonShownPredicate = useButtonShownPredicate;
		}

		public void OnUseClicked()
		{
			// Opens the collection view with this card, keeping the tab bar hidden on the way out.
			_showTabBarOnHide = false;
			var cardCollection = NavigationController.Instance.Show("CardCollectionView") as CardCollectionViewController;
			if (cardCollection != null)
			{
				cardCollection.UseCard(_card);
			}
		}

		public void OnCompareClicked()
		{
			_showTabBarOnHide = false;
			var cardCompare = NavigationController.Instance.Show("CardCompareView") as CardCompareViewController;
			if (cardCompare != null)
			{
				// Opens the compare view scrolled to the card nearest in energy cost.
				cardCompare.Init(_card, true);
			}
		}

		public void OnUpgradeClicked()
		{
			var card = _card;
			if (!card.CanLevelUp())
			{
				return;
			}
			var player = RootController.Instance.Player;
			// Pays, levels up and grants the new level's XP, which is the bounty the XP label
			// showed. Then the new level's presenter is coloured, the old one is uncoloured and
			// faded over one second, and _invisibleLevels grows so the old level can no longer be
			// selected. Without enough coins, an alert offers more coins for the cost.
			if (player.Coins >= card.UpgradeCostCoins)
			{
				player.SpendCoins(card.UpgradeCostCoins);
				card.LevelUp();
				player.AddXP(card.Properties.GetXPGainAtLevel(card.Level));

				var newPresenter = _cardAtLevelPresenters[PresenterIndex(card.Level)];
				newPresenter.SetColored(true);
				var invisiblePresenter = _cardAtLevelPresenters[PresenterIndex(card.Level - 1)];
				invisiblePresenter.SetColored(false);

				// the first card level is now invisible
				_invisibleLevels++;

				invisiblePresenter.FadeOut(1.0f, null);

				ShowStatsForLevel(_card.Level);
				// Keeps scroll events during the snap to the new level from picking levels on the
				// way.
				_autoScrolling = true;
			}
			else
			{
				AlertController.Instance.Show<BuyMoreCoinsAlert>(alert => alert.SetData(_card.UpgradeCostCoins), null);
			}
		}

		public void OnCloseClicked()
		{
			// Returns to the last pager tab; OnHiding then brings the tab bar back.
			NavigationController.Instance.Show(NavigationController.LastPagerTab);
		}

		public void OnScrollChanged(Vector2 scrollvec)
		{
			// Flip angle from distance d in presenters: with both widths 0.25, d up to 0.25 stays
			// at 0°, d 0.375 gives 90°, and d from 0.5 gives a full 180°, signed by side.
			float scrollRectNormalized = scrollvec.x * (_cardAtLevelPresenters.Length - 1);
			for (int i = 0; i < _cardAtLevelPresenters.Length; i++)
			{
				float scrollNormalized = i - scrollRectNormalized;
				float angle = Mathf.Clamp01((Mathf.Abs(scrollNormalized) - cardIdleWidth) / cardRotationWidth) * 180f * Mathf.Sign(scrollNormalized);
				angle = Mathf.Clamp(angle, -180, 180);
				_cardAtLevelPresenters[i].SetRotation(angle);
			}
			if (!_autoScrolling)
			{
				// Adding the offset turns a presenter index into a level, e.g. offset 3 and 11
				// presenters at position 0.32 give 3.2 + 3, level 6; ShowStatsForLevel clamps
				// anything below the first visible level.
				var level = Mathf.RoundToInt(scrollRectNormalized + _presenterLevelOffset);
				ShowStatsForLevel(level);
			}
		}

		public void OnBeginDrag(BaseEventData data)
		{
			// Dragging takes over from snapping and button scrolls, so the level follows the
			// scroll live.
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

			// Pointer pixels over the content width in screen pixels give a normalized step,
			// negated so the strip moves with the pointer.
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

			// Snaps to the level last picked during the drag.
			_dragging = false;
			_scrollStickingAwake = true;
		}

		public void ScrollLeft()
		{
			// Steps one level up, stopping at the card's maximum; _autoScrolling holds the target
			// while the snap runs.
			var targetLevel = ShowingLevel + 1;
			if (targetLevel > _card.MaxLevel)
			{
				return;
			}

			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForLevel(targetLevel);
		}

		public void ScrollRight()
		{
			var targetLevel = ShowingLevel - 1;
			// Steps one level down, never below the first visible level, so levels already
			// upgraded past stay out of reach.
			if (targetLevel < FirstVisibleLevel)
			{
				return;
			}

			_scrollStickingAwake = false;
			_autoScrolling = true;
			ShowStatsForLevel(targetLevel);
		}
	}
}
