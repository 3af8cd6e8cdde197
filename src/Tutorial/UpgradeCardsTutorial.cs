/*
 * Runs a step-by-step tutorial on the card collection view that has the player upgrade one chosen
 * card and then explains what upgrades do. Each step is entered through GoToStep, and most steps
 * advance on a screen click via RunOnClick. The upgrade step instead waits on events from the card
 * info popup and on the card's level change. While that step runs, the deck view's scrolling, sort
 * buttons, deck buttons and card interaction are locked to the chosen card.
 * StopControllingScrollView undoes that lock, and it runs both after a successful upgrade and when
 * the tutorial ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELROREN.UI;
using MELROREN.Model;
using MELROREN.Controller;
using Invoker;
using IXBERO.Localization;
using MELROREN.Utilities;

using MELROREN.Track;

namespace MELROREN.Tutorial {
    public class UpgradeCardsTutorial : TutorialBase {
        /// <summary>
        /// Rotations and offsets for the card pointer: a card in the battle deck gets the pointer
        /// below it, and any other card gets it above.
        /// </summary>
        private const float CardPointerRotationAbove = 270.0f;
        private const float CardPointerRotationBelow = 90.0f;
        private const float UpgradeButtonPointerRotation = 310.0f;
        /// <summary>
        /// Current step. It only moves forward through GoToNextStep, so the order of the Step
        /// members is the order of the tutorial.
        /// </summary>
        private Step _step;
        /// <summary>
        /// Latches true on the first level change of the chosen card, so later level changes are
        /// not tracked again.
        /// </summary>
        private bool  _didUpgrade;
        private CardCollectionViewController _deckView;
        private PlayerCard                   _cardToUpgrade;
        /// <summary>
        /// Set once the card is chosen; it selects the scroll target, the pointer placement and
        /// where the instruction text appears.
        /// </summary>
        private bool                         _isInBattleDeck;

        private static readonly Vector2 CardPointerOffsetAbove = new Vector2(0.5f, 0.0f);
        private static readonly Vector2 CardPointerOffsetBelow = new Vector2(0.5f, -1f);
        private static readonly Vector2 UpgradeButtonPointerOffset = new Vector2(-0.2f, 0.6f);

        public UpgradeCardsTutorial(TutorialController controller) : base(controller) {}

        public override void OnTutorialStarted() {
            base.OnTutorialStarted();
            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialUpgradeStart);

            SetVariables();
            RegisterEventHandlers();
            // _step is TutorialEntry here, so this enters TellPlayerCardsCanBeUpgraded;
            // TutorialEntry itself has no case in GoToStep.
            GoToNextStep();
        }

        public override void OnTutorialEnded() {
            // Releases the deck view and drops the popup and card handlers before _deckView is
            // cleared, because StopControllingScrollView dereferences it.
            StopControllingScrollView();

            UnregisterEventHandlers();
            UnsetVariables();
            base.OnTutorialEnded();
        }

        private void SetVariables() {
            _step         = Step.TutorialEntry;
            _didUpgrade   = false;
            _deckView     = NavigationController.Instance.GetViewOfType<CardCollectionViewController>();
        }

        private void UnsetVariables() {
            _deckView = null;
        }

        private void RegisterEventHandlers() {
            _deckView.OnHiddenEvent += OnDeckViewHidden;
        }

        private void UnregisterEventHandlers() {
            _deckView.OnHiddenEvent -= OnDeckViewHidden;
        }

        private void GoToNextStep() {
            // Relies on the Step enum members having consecutive values, so adding 1 gives the
            // next declared step.
            GoToStep(_step + 1);
        }

        private enum Step {
            TutorialEntry,
            TellPlayerCardsCanBeUpgraded,
            UpgradeCard,
            TellPlayerUpgradesIncreaseAttackAndHealth,
            TellPlayerUpgradesCostCoins,
            TellPlayerUpgradesGiveXP,
            TutorialExit
        }

        private void GoToStep(Step nextStep) {
            _step = nextStep;
            switch(_step) {
                case Step.TellPlayerCardsCanBeUpgraded:
                    EnableScreenClick();
                    ShowCenterText(Localization.Key("tutorial_coins_upgrade"));
                    RunOnClick(GoToNextStep);
                    break;
                case Step.UpgradeCard:
                    // Picks the upgradable card with the highest damage per second; null means the
                    // player has nothing to upgrade, and the tutorial ends at once.
                    _cardToUpgrade = ChooseCardToUpgrade();
                    if(_cardToUpgrade == null) {
                        SetVariables();
                        EndTutorial(true, true);
                        Debug.LogWarning("Ending UpgradeCardsTutorial prematurely because I couldn't find a card to upgrade.");
                        break;
                    }
                    // Battle deck cards are reached by scrolling to the deck; other cards are
                    // reached by scrolling to the card itself.
                    _isInBattleDeck 	= RootController.Instance.Player.ActiveBattleDeck.Contains(_cardToUpgrade);
                    ShowUpgradeInstruction();
                    ScrollToCardToUpgrade();

                    CardInfoViewController cardInfoView = NavigationController.Instance.GetViewOfType<CardInfoViewController>();
                    // These handlers stay attached until StopControllingScrollView removes them,
                    // so closing the popup without upgrading leads back to the instruction.
                    cardInfoView.OnShowingEvent += OnCardPopupOpened;
                    cardInfoView.OnHidingEvent  += OnCardPopupClosed;
                    _cardToUpgrade.LevelChangedEvent += OnCardUpgraded;
                    break;
                case Step.TellPlayerUpgradesIncreaseAttackAndHealth:
                    ShowCenterText(Localization.Key("tutorial_upgrade_increased_stats"), pointer: false);
                    // Points at the upgraded card again while the stats text is shown; this also
                    // keeps scrolling and the view's buttons disabled until the next steps.
                    PointAtCard();
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TellPlayerUpgradesCostCoins:
                    // From here the player only reads texts and clicks through to TutorialExit.
                    HidePointers();
                    ShowCenterText(Localization.Key("tutorial_upgrade_cost_coins"), pointer: false);
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TellPlayerUpgradesGiveXP:
                    ShowCenterText(Localization.Key("tutorial_upgrade_xp"), pointer: false);
                    RunOnClick(GoToNextStep);
                    break;
                case Step.TutorialExit:
                    EndTutorial(true, true);
                    break;
            }
        }

        private void OnDeckViewHidden(ViewController viewController) {
            // We check here for the CardInfoView because in case of an upgrade we want to end the tutorial after the card popup is dismissed
            if(!(NavigationController.Instance.CurrentView is CardInfoViewController)) {
                EndTutorial(false, false);
            }
        }

        private void OnScrollFinished() {
            // Removes itself so the pointer and the interaction lock are applied once per scroll.
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            PointAtCard();
            DisableScreenClick();
            // Only the chosen card passes the first predicate; the other two predicates are fixed
            // to true and false.
            _deckView.SetInteractionAllowedPredicate(x => x == _cardToUpgrade, x => true, x => false);
        }

        private void OnCardPopupOpened(ViewController cardInfoView) {
            HidePointers();
            HideTexts(fadeAlso: false);
            // Waits one frame before reading the popup's upgrade button, so the pointer and text
            // are placed after the showing event has returned.
            Presenter.StartCoroutine(ActionRoutine.InvokeActionNextFrame(() => {
                RectTransform upgradeButton = NavigationController.Instance.GetViewOfType<CardInfoViewController>().UpgradeButton.GetComponent<RectTransform>();
                PointAt(upgradeButton, UpgradeButtonPointerOffset, UpgradeButtonPointerRotation);
                ShowCenterText(Localization.Key("tutorial_upgrade_apply_upgrade"), pointer: false);
            }));
        }

        private void OnCardUpgraded(PlayerCard card, int from, int to) {
            if(!_didUpgrade) {
                MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialUpgradeDone);
            }
            _didUpgrade = true;
            HidePointers();
            HideTexts(fadeAlso: true);
        }

        /// <summary>
        /// After an upgrade, control of the deck view is given back and the tutorial advances to
        /// TellPlayerUpgradesIncreaseAttackAndHealth. Otherwise the pointer and instruction are
        /// shown again, so the player can reopen the card.
        /// </summary>
        private void OnCardPopupClosed(ViewController cardInfoView) {
            if(_didUpgrade) {
                StopControllingScrollView();
                EnableScreenClick();
                GoToNextStep();
            } else {
                PointAtCard();
                ShowUpgradeInstruction();
            }
        }

        private PlayerCard ChooseCardToUpgrade() {
            IList<MELROREN.Model.PlayerCard> upgradableCards = RootController.Instance.Player.GetUpgradableCards();

            // Choose the upgradable card with the highest DPS
            float highestDPS = float.MinValue;
            int   highestIndex = -1;
            for(int i = 0, count = upgradableCards.Count; i < count; i++) {
                PlayerCard card = upgradableCards[i];
                if(highestDPS < card.DamagePerSecond) {
                    highestDPS = card.DamagePerSecond;
                    highestIndex = i;
                }
            }

            return (highestIndex == -1) ? null : upgradableCards[highestIndex];
        }

        private void ScrollToCardToUpgrade() {
            // Screen clicks stay enabled while the scroll animates; OnScrollFinished disables them
            // once the pointer is placed.
            EnableScreenClick();
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent += OnScrollFinished;
            if(_isInBattleDeck) {
                _deckView.ScrollToDeck();
            } else {
                _deckView.ScrollToCard(_cardToUpgrade);
            }
        }

        private void PointAtCard() {
            RectTransform cardSize = _deckView.GetCardSize(_cardToUpgrade);
            if(_isInBattleDeck) {
                PointAt(cardSize, CardPointerOffsetBelow, CardPointerRotationBelow);
            } else {
                PointAt(cardSize, CardPointerOffsetAbove, CardPointerRotationAbove);
            }
            // Freezes the scroll rect and the sort and deck selection buttons, so the pointed-at
            // card stays in place under the pointer.
            _deckView.ScrollRect.enabled = false;
            _deckView.SortOrderController.SetButtonsEnabled(false);
            _deckView.DeckSelectionController.SetButtonsEnabled(false);
        }

        private void StopControllingScrollView() {
            _deckView.ScrollToPosition.ScrollAnimationFinishedEvent -= OnScrollFinished;
            CardInfoViewController cardInfoView = NavigationController.Instance.GetViewOfType<CardInfoViewController>();
            cardInfoView.OnShowingEvent -= OnCardPopupOpened;
            cardInfoView.OnHidingEvent  -= OnCardPopupClosed;
            // The card is only set by the UpgradeCard step, so it can be null when the tutorial
            // ends earlier.
            if(_cardToUpgrade != null) {
                _cardToUpgrade.LevelChangedEvent -= OnCardUpgraded;
            }
            _deckView.ScrollRect.enabled = true;
            _deckView.SortOrderController.SetButtonsEnabled(true);
            _deckView.DeckSelectionController.SetButtonsEnabled(true);
            // Passing null for all three predicates removes the interaction lock set in
            // OnScrollFinished.
            _deckView.SetInteractionAllowedPredicate(null, null, null);
        }

        private void ShowUpgradeInstruction() {
            Localization.RawString text = Localization.Key("tutorial_upgrade_lets_go");
            // For a battle deck card, the text goes to the "belowDeck" position, which presumably
            // keeps the centre of the screen clear.
            if(_isInBattleDeck) {
                ShowTextBelowDeck(text);
            } else {
                ShowCenterText(text, pointer: false);
            }
        }

        private void ShowTextBelowDeck(Localization.RawString key) {
            ShowText(key, "belowDeck", pointer: false);
        }
    }
}
