/*
 * Runs the main tab bar: it maps view names to five tab buttons, opens views on click and
 * highlights the tab of the most visible page. It also refreshes badges as player, shop, card-pack
 * and tournament state changes. SlideOut and SlideIn trigger animator states and disable or
 * re-enable the bar's buttons. OnWillHideEvent fires at once when sliding out; OnDidShowEvent
 * fires ShowAnimationDuration after a slide-in unless a slide-out interrupts it. Model events are
 * subscribed in Start and removed in OnDestroy, while pager events follow OnEnable and OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using IXBERO.UI;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.GameSparks;
using MELROREN.IAP;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public sealed class TabBarController : UIBehaviourSingleton<TabBarController>
    {
        [SerializeField] private NavigationController navigationController;
        [SerializeField] private TabBarButton storeButton;
        [SerializeField] private TabBarButton cardsButton;
        [SerializeField] private TabBarButton campaignButton;
        [SerializeField] private TabBarButton aldefenButton;
        [SerializeField] private TabBarButton pvpButton;
        [SerializeField] private HorizontalOrVerticalLayoutGroup buttons;
        [SerializeField] private CanvasGroup canvasGroup;
        TabBarButton _activeButton;
        private Animator animator;

        /// <summary>
        /// Keys are view names, matched against names passed to NavigationController.Show and the
        /// MostVisibleView name.
        /// </summary>
        private Dictionary<string, TabBarButton> _viewToButton;
        private Dictionary<TabBarButton, string> _buttonToView;

        private const float ShowAnimationDuration = 0.25f; // length of SlideIn animation

        /// <summary>
        /// Set true at the start of SlideIn, whereas _barIsFullyShown turns true only after the
        /// delay. SlideOut clears both at once and stops a delay still running.
        /// </summary>
        private bool _barIsShowingOrSlidingIn = true;
        private bool _barIsFullyShown = true;
        private Coroutine _shownEventRoutine;
        
        public event Action OnWillHideEvent;
        public event Action OnDidShowEvent;

        private void FireOnWillHideEvent()
        {
            if (OnWillHideEvent != null)
            {
                OnWillHideEvent();
            }
        }
    
        private void FireOnDidShowEvent()
        {
            if (OnDidShowEvent != null)
            {
                OnDidShowEvent();
            }
        }
        
        public bool IsFullyShown { get { return _barIsFullyShown; } }
        public CanvasGroup CanvasGroup { get { return canvasGroup; } }

        protected override void Awake()
        {
            base.Awake();
            animator = GetComponent<Animator>();

            // Set up mapping between view names and their corresponding buttons.
            _viewToButton = new Dictionary<string, TabBarButton>();
            _viewToButton["CampaignView"] = campaignButton;
            _viewToButton["CardCollectionView"] = cardsButton;
            _viewToButton["PvpView"] = pvpButton;
            _viewToButton["SocialView"] = aldefenButton;
            _viewToButton["ShopView"] = storeButton;
            _buttonToView = new Dictionary<TabBarButton, string>();
            foreach (string viewName in _viewToButton.Keys)
            {
                // Reverse map; it relies on the five buttons being distinct, or a later view name
                // would overwrite an earlier one.
                _buttonToView[_viewToButton[viewName]] = viewName;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Badges are computed once before subscribing, so they are right before any change
            // event arrives.
            OnPlayerCardsChanged();
            UpdateTournamentBadge();

            RootController.Instance.Player.CardsChangedEvent += OnPlayerCardsChanged;
            RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.PendingRewardsChangedEvent += UpdateTournamentBadge;

            NavigationController.Instance.ViewShownEvent += OnViewShown;
            RootController.Instance.ShopController.CardShopItemsChangedEvent += OnShopCardsChanged;
            RootController.Instance.ShopController.CardsSeenByPlayerChangedEvent += OnCardsSeenByPlayerChanged;
            RootController.Instance.CardPackController.VictoryPackAvailableChangedEvent += OnVictoryPackAvailableChanged;
            RootController.Instance.CardPackController.FreePackAvailableChangedEvent += OnFreePackAvailableChanged;
        }

        protected override void OnDestroy()
        {
            RootController.Instance.CardPackController.FreePackAvailableChangedEvent -= OnFreePackAvailableChanged;
            RootController.Instance.CardPackController.VictoryPackAvailableChangedEvent -= OnVictoryPackAvailableChanged;
            RootController.Instance.ShopController.CardsSeenByPlayerChangedEvent -= OnCardsSeenByPlayerChanged;
            RootController.Instance.ShopController.CardShopItemsChangedEvent -= OnShopCardsChanged;
            RootController.Instance.Player.CardsChangedEvent -= OnPlayerCardsChanged;
            RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.PendingRewardsChangedEvent -= UpdateTournamentBadge;
            // NavigationController may already be gone during teardown, so its handler is removed
            // only while it is available.
            if (NavigationController.IsAvailable)
            {
                NavigationController.Instance.ViewShownEvent -= OnViewShown;
            }
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            navigationController.PagerPositionChangedEvent += OnPagerPositionChanged;

            // Refreshes the shop badge each time the bar is enabled.
            UpdateShopButtonBadge();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            navigationController.PagerPositionChangedEvent -= OnPagerPositionChanged;
        }

        public void OnButtonClicked(TabBarButton button)
        {
            // The button must be one of the five mapped buttons; an unmapped one throws
            // KeyNotFoundException.
            navigationController.Show(_buttonToView[button]);
        }

        public void ShowView(string viewName)
        {
            navigationController.Show(viewName);
        }

        public void SlideOut()
        {
            // Guarded so repeated calls trigger the animation and OnWillHideEvent only once; e.g.
            // SlideIn at 0 s then SlideOut at 0.1 s stops the delay, so OnDidShowEvent never
            // fires.
            if (_barIsShowingOrSlidingIn)
            {
                _barIsShowingOrSlidingIn = false;
                _barIsFullyShown = false;
                if (_shownEventRoutine != null)
                {
                    StopCoroutine(_shownEventRoutine);
                }
                ToggleNavigationButtons(false);
                animator.SetTrigger("SlideOut");
                FireOnWillHideEvent();
            }
        }

        public void SlideIn()
        {
            if (!_barIsShowingOrSlidingIn)
            {
                _barIsShowingOrSlidingIn = true;
                ToggleNavigationButtons(true);
                animator.SetTrigger("SlideIn");
                // The handle is kept so SlideOut can stop the delay before it sets
                // _barIsFullyShown.
                _shownEventRoutine = StartCoroutine(CoFireShownEventAfterDelay(ShowAnimationDuration));
            }
        }

        IEnumerator CoFireShownEventAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            _barIsFullyShown = true;
            FireOnDidShowEvent();
        }

        void ToggleNavigationButtons(bool isActive)
        {
            foreach (var button in NavigationButtons)
            {
                button.ToggleButton(isActive);
            }
        }

        private IEnumerable<TabBarButton> NavigationButtons
        {
            get
            {
                // Yields nothing when the layout group is unassigned.
                if (buttons == null ) yield break;
                Transform parent = buttons.transform;
                if (parent == null) yield break;
                var size = parent.childCount;
                for (int i = 0; i < size; i++)
                {
                    Transform child = parent.GetChild(i);
                    var layoutElement = child.GetComponent<LayoutElement>();
                    // Children that ignore layout are skipped, as are those without a mapped
                    // TabBarButton; the rest are yielded in sibling order.
                    if (layoutElement != null && layoutElement.ignoreLayout)
                    {
                        continue;
                    }
                    var button = child.GetComponent<TabBarButton>();
                    if (button != null && _buttonToView.ContainsKey(button))
                    {
                        yield return button;
                    }
                }
            }
        }

        public IEnumerable<string> NavigationButtonViewNames
        {
            get
            {
                foreach (var button in NavigationButtons)
                {
                    yield return _buttonToView[button];
                }
            }
        }
        
        void SetButtonActive(TabBarButton button)
        {
            // Turns off the previous highlight before turning on the new one; a null button just
            // clears the highlight.
            if (_activeButton != null)
            {
                _activeButton.SetButtonActive(false);
            }
            _activeButton = button;
            if (_activeButton != null)
            {
                _activeButton.SetButtonActive(true);
            }
        }

        private void OnViewShown(ViewController view)
        {
            // Opening the card collection recomputes the card badge.
            if (view.name == "CardCollectionView")
            {
                OnPlayerCardsChanged();
            }
        }

        public void UpdateCardButtonBadge(bool enabled)
        {
            // Badge count is upgradable found cards plus newly added cards; e.g. 2 upgradable and
            // 3 new show 5. With enabled false the badge hides, but its text is still updated.
            int cardsLevelUp = 0;
            Player player = RootController.Instance.Player;
            foreach (PlayerCard playerCard in player.FoundCardCollection)
            {
                if(playerCard.CanLevelUp())
                    cardsLevelUp++;
            }
       
            cardsLevelUp += player.NewlyAddedCards.Count;

            cardsButton.SetBadge(cardsLevelUp > 0 && enabled, Localization.Integer(cardsLevelUp));
        }

        public void UpdateShopButtonBadge()
        {
            ShopController shopController = RootController.Instance.ShopController;
            CardPackRootController cardPackController = RootController.Instance.CardPackController;

            bool showLegendaryBadge = shopController.IsStateInLegendaryDay
                                      && !shopController.LegendaryCardsSeenByPlayer;

            // The legendary badge wins: while it shows, the plain exclamation badge is off even if
            // a free or victory pack is available.
            bool showExclamationBadge = !showLegendaryBadge && (cardPackController.FreePackAvailable || cardPackController.VictoriesPackAvailable);

            storeButton.SetSpecialExclamationBadge(showLegendaryBadge);
            storeButton.SetExclamationBadge(showExclamationBadge);
        }
        
        public void UpdateTournamentBadge()
        {
            pvpButton.SetExclamationBadge(RootController.Instance.GameSparksControllerGame.TournamentController.RewardsController.HasPendingRewards);
        }

        void OnPlayerCardsChanged()
        {
            UpdateCardButtonBadge(enabled: true);
        }

        private void OnPagerPositionChanged(float oldPosition, float newPosition)
        {
            TabBarButton button;
            // Pages with no mapped tab leave the previous highlight in place.
            if (_viewToButton.TryGetValue(navigationController.MostVisibleView.name, out button))
            {
                SetButtonActive(button);
            }
        }

        private void OnShopCardsChanged()
        {
            UpdateShopButtonBadge();
        }

        private void OnCardsSeenByPlayerChanged()
        {
            UpdateShopButtonBadge();
        }
        
        private void OnVictoryPackAvailableChanged()
        {
            UpdateShopButtonBadge();
        }
        
        private void OnFreePackAvailableChanged()
        {
            UpdateShopButtonBadge();
        }
    }
}
