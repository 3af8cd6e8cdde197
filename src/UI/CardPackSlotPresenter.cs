/*
 * Drives a card-pack slot's appearance from a CardPackPromise by activating one of several state
 * objects and sending pack data to a CardPackSlotStatePresenter. Init, SetOtherIsUnlocking,
 * StartUnlocking and OnEnable all go through UpdateUI, which picks the state and starts or stops a
 * once-per-second timer coroutine while the pack unlocks. A promise the player has not yet seen
 * plays an intro, and an opened pack plays an outro that counts the coins and diamonds it added.
 * When the campaign view is not shown, both wait for it through a one-shot subscription to its
 * OnShownEvent. Clicks are passed on to the CardPackController.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MELROREN.CardPacks;
using MELROREN.Controller;
using IXBERO.UI;

#endregion

namespace MELROREN.UI
{
public class CardPackSlotPresenter : MonoBehaviour
{
    #region Editor fields

    [SerializeField]
    private CardPackController cardPackController;

    [SerializeField]
    private CardPackSlotStatePresenter StatePresenter;

    [SerializeField]
    private GameObject EmptyActivator;

    [SerializeField]
    private GameObject FilledActivator;

    [SerializeField]
    private GameObject UnlockingActivator;

    [SerializeField]
    private GameObject UnlockImmediatelyActivator;

    [SerializeField]
    private GameObject ReadyToOpenActivator;

    [SerializeField]
    private GameObject OutroAnimationActivator;

    #endregion

    #region Private fields

    /// <summary>
    /// When set, a locked, non-unlocking pack shows the unlock-immediately state instead of the
    /// filled state.
    /// </summary>
    private bool _otherIsUnlocking;
    private CardPackPromise _promise;
    /// <summary>
    /// Holds the running timer so UpdateUI does not start a second one and StopTimerRoutine can end
    /// it.
    /// </summary>
    private IEnumerator _timerRoutine;
    /// <summary>
    /// Kept from Opened until the outro starts, so the pack's effects can be counted even if the
    /// outro waits for the view.
    /// </summary>
    private CardPack _outroAnimationPack;
    /// <summary>
    /// The single activator that is currently active; SetCurrentState turns it off before
    /// activating the next one.
    /// </summary>
    private GameObject _currentActivator;

    #endregion

    #region MonoBehaviour

    public void Awake()
    {
        // The slot starts out showing the empty state before any promise is given.
        SetCurrentState(EmptyActivator);
    }

    #endregion

    #region Public methods

    public void Init(CardPackPromise promise)
    {
        _promise = promise;
        UpdateUI();
    }

    public void SetOtherIsUnlocking(bool unlocking)
    {
        _otherIsUnlocking = unlocking;
        UpdateUI();
    }

    /// <summary>
    /// This method keeps no state of its own; UpdateUI reads the promise's unlocking flag again.
    /// </summary>
    public void StartUnlocking()
    {
        UpdateUI();
    }

    public void OnEnable()
    {
        UpdateUI();
    }

    public void OnDisable()
    {
        // Clearing the timer reference lets OnEnable start a fresh timer, because disabling the
        // component ends its coroutines.
        StopTimerRoutine();
    }

    public void OnSlotClicked()
    {
        cardPackController.OnSlotClicked(this);
    }

    /// <summary>
    /// The promise is cleared at once so a later UpdateUI shows empty. If there is no promise or no
    /// navigation controller, the pack is stored but no outro plays.
    /// </summary>
    public void Opened(CardPack pack)
    {
        _outroAnimationPack = pack;

        if (_promise != null && UIBehaviourSingleton<NavigationController>.IsAvailable)
        {
            CampaignViewController campaign = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CampaignViewController>();

            if (campaign.ViewStatus == ViewStatus.Shown)
            {
                PlayOutroAnimation();
            }
            else
            {
                campaign.OnShownEvent += OnViewShown_PlayOutro;
            }

            _promise = null;
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The order of checks sets priority: no promise shows empty, then available shows ready, then
    /// unlocking shows the timer, then another slot unlocking, and otherwise filled. For example, a
    /// promise that is both available and unlocking shows ready.
    /// </summary>
    private void UpdateUI()
    {
        if (_promise == null)
        {
            SetCurrentState(EmptyActivator);
            StopTimerRoutine();
        }
        else if (_promise.IsAvailable)
        {
            SetCurrentState(ReadyToOpenActivator);
            StopTimerRoutine();
        }
        else if (_promise.IsUnlocking)
        {
            SetCurrentState(UnlockingActivator);

            if (_timerRoutine == null)
            {
                StartCoroutine(_timerRoutine = TimerRoutine());
            }
        }
        else if (_otherIsUnlocking)
        {
            SetCurrentState(UnlockImmediatelyActivator);
            StopTimerRoutine();
        }
        else
        {
            SetCurrentState(FilledActivator);
            StopTimerRoutine();
        }

        // Play showing off animation when promise isn't yet seen by player.
        if ((_promise != null) && (_promise.SeenByPlayer == false))
        {
            // Until the intro can be seen, the slot stays visually empty. If the campaign view is
            // hidden, UpdateUI runs again once the view is shown.
            if (UIBehaviourSingleton<NavigationController>.IsAvailable)
            {
                CampaignViewController campaign = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CampaignViewController>();

                if (campaign.ViewStatus == ViewStatus.Shown)
                {
                    PlayIntroAnimation();
                }
                else
                {
                    // Removing the handler before adding it keeps a single subscription when
                    // UpdateUI runs several times while the view is hidden.
                    campaign.OnShownEvent -= OnViewShown_UpdateUI;
                    campaign.OnShownEvent += OnViewShown_UpdateUI;
                    SetCurrentState(EmptyActivator);
                }
            }
            else
            {
                SetCurrentState(EmptyActivator);
            }
        }
    }

    private void OnViewShown_UpdateUI(ViewController viewController)
    {
        // Unsubscribing first makes the handler run once. The `this == null` check catches a
        // destroyed Unity object that the event still references.
        viewController.OnShownEvent -= OnViewShown_UpdateUI;

        if (this == null)
        {
            return;
        }

        UpdateUI();
    }

    private void OnViewShown_PlayOutro(ViewController viewController)
    {
        viewController.OnShownEvent -= OnViewShown_PlayOutro;

        if (this == null)
        {
            return;
        }

        PlayOutroAnimation();
    }

    /// <summary>
    /// The promise is marked as seen only after the intro finishes, and only if it has not been
    /// cleared meanwhile.
    /// </summary>
    private void PlayIntroAnimation()
    {
        StatePresenter.PlayIntro

        (
            () =>
            {
                if (_promise != null)
                {
                    _promise.SeenByPlayer = true;
                }
            }
        );
    }

    private void PlayOutroAnimation()
    {
        SetCurrentState(OutroAnimationActivator);

        // count added resources and animate
        int coinsAdded = 0;
        // Only the first CoinEffect and the first DiamondEffect in the pack are counted, and the
        // counts stay 0 if there are none.
        int diamondsAdded = 0;

        if (_outroAnimationPack != null)
        {
            List<ICardPackEffect> effects = new List<ICardPackEffect>(_outroAnimationPack.Effects);

            ICardPackEffect coinEffect = effects.Find(x => x is CoinEffect);
            ICardPackEffect diamondEffect = effects.Find(x => x is DiamondEffect);

            if (coinEffect != null)
            {
                coinsAdded = coinEffect.Amount;
            }

            if (diamondEffect != null)
            {
                diamondsAdded = diamondEffect.Amount;
            }
        }

        TabBarController tabBarController = UIBehaviourSingleton<TabBarController>.Instance;
        // The card tab badge is hidden during the outro and shown again at the end, but only if
        // the tab bar still exists then.
        tabBarController.UpdateCardButtonBadge(false);

        StatePresenter.PlayOutro
        (
            () =>
            {
                if (this == null)
                {
                    return;
                }

                // Init(null) returns the slot to the empty state and stops the timer.
                Init(null);

                if (UIBehaviourSingleton<TabBarController>.IsAvailable)
                {
                    UIBehaviourSingleton<TabBarController>.Instance.UpdateCardButtonBadge(true);
                }
            },
            coinsAdded,
            diamondsAdded
        );

        // The pack is cleared once the outro has started, because the amounts were already
        // captured.
        _outroAnimationPack = null;
    }

    private IEnumerator TimerRoutine()
    {
        // The timer refreshes the remaining time, the cost and the speed-up icon each second. It
        // stops when the promise is cleared or becomes available, and only the second case
        // refreshes into the ready state.
        while (_promise != null && !_promise.IsAvailable)
        {
            StatePresenter.UpdateTime(_promise.TimeLeft);
            StatePresenter.UpdateCost(_promise.UpSpeedCostDiamonds);
            StatePresenter.SetUpspeedIcon(_promise.CanUpspeed && RootController.Instance.VideoAdController.CanPlayVideo);

            yield return new WaitForSeconds(1f);
        }

        if (_promise != null && _promise.IsAvailable)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// The state data is pushed on every change. The time is the remaining time while unlocking and
    /// otherwise the pack's full opening time.
    /// </summary>
    private void SetCurrentState(GameObject activator)
    {
        if (_currentActivator != null)
        {
            _currentActivator.gameObject.SetActive(false);
        }

        _currentActivator = activator;

        if (_currentActivator != null)
        {
            _currentActivator.gameObject.SetActive(true);
        }

        if (_promise != null)
        {
            TimeSpan time = _promise.IsUnlocking ? _promise.TimeLeft : _promise.Properties.OpeningTime;
            StatePresenter.SetData(_promise.Type, _promise.UpSpeedCostDiamonds, time);
        }
    }

    private void StopTimerRoutine()
    {
        // The speed-up icon is hidden whenever the timer stops, even if no timer was running.
        StatePresenter.SetUpspeedIcon(false);

        if (_timerRoutine != null)
        {
            StopCoroutine(_timerRoutine);
            _timerRoutine = null;
        }
    }

    #endregion
}
}
