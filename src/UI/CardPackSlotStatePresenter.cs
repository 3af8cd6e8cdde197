/*
 * Plays the slot's intro and outro tweens and fills in the pack sprite, timer text and diamond
 * cost text. Starting either animation stops both tweeners and disables the other one, so the two
 * never run together. Each done callback is stored and fired by a one-shot FinishedPlaying
 * handler. A pending outro callback is also fired when a new outro starts or the component is
 * disabled, so the caller's cleanup still runs. The outro also schedules coin and diamond counting
 * on the profile bar.
 */
#region

using System;
using Invoker;
using IXBERO.Localization;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Utilities;
using Tweening;
using IXBERO.UI;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MELROREN.UI
{
public class CardPackSlotStatePresenter : MonoBehaviour
{
    #region Editor fields

    [SerializeField]
    private Text timerText;

    [SerializeField]
    private Text costText;

    [SerializeField]
    private Image cardPackImage;

    [SerializeField]
    private Tweener introTweener;

    [SerializeField]
    private Tweener outroTweener;

    [SerializeField]
    private GameObject upspeedIcon;

    [SerializeField, Space(8)] // Images
    private CardPackImages cardPackImages;

    #endregion

    #region Private fields

    private Action _outroCallback;
    private Action _introCallback;

    #endregion

    /// <summary>
    /// These are the delays after the outro starts and the durations, in seconds, of the profile
    /// bar counting.
    /// </summary>
    [SerializeField, Space(8)] // Outro animation
    private float coinCountingDelay = 2.5f;
    [SerializeField]
    private float coinCountingDuration = 2.0f;
    [SerializeField]
    private float diamondCountingDelay = 1.5f;
    [SerializeField]
    private float diamondCountingDuration = 1.0f;

    #region MonoBehaviour

    /// <summary>
    /// Interrupted tweens are rewound. The intro callback is dropped, but the outro callback is
    /// fired, so an interrupted outro still resets the slot.
    /// </summary>
    protected void OnDisable()
    {
        if (introTweener != null && introTweener.IsPlaying)
        {
            introTweener.Stop();
            introTweener.Reset(false);
        }

        _introCallback = null;

        if (outroTweener != null && outroTweener.IsPlaying)
        {
            outroTweener.Stop();
            outroTweener.Reset(false);
        }

        _outroCallback.Fire();
        _outroCallback = null;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Without an intro tweener the callback fires immediately.
    /// </summary>
    public void PlayIntro(Action doneCallback)
    {
        if (introTweener != null)
        {
            introTweener.enabled = true;
            introTweener.StopIfNeeded();
            if (outroTweener != null)
            {
                outroTweener.StopIfNeeded();
            }

            introTweener.Reset(false);
            introTweener.Play(false);

            // The wrapper removes itself on finish and takes the callback before firing it, so a
            // wrapper left from an earlier intro fires nothing more.
            _introCallback = doneCallback;

            if (_introCallback != null)
            {
                // The handler is declared as null first so the lambda can refer to itself when it
                // unsubscribes.
                Tweener.FinishedPlayingEventHandler callbackWrapper = null;

                callbackWrapper = (tweener) =>
                {
                    introTweener.FinishedPlaying -= callbackWrapper;
                    Action callback = _introCallback;
                    _introCallback = null;
                    callback.Fire();
                };

                introTweener.FinishedPlaying += callbackWrapper;
            }
        }
        else
        {
            doneCallback.Fire();
        }

        if (outroTweener != null)
        {
            outroTweener.enabled = false;
        }
    }

    public void PlayOutro(Action doneCallback, int coinsAdded, int diamondsAdded)
    {
        // An earlier outro's callback is fired before it is replaced, so the earlier caller is not
        // left waiting.
        _outroCallback.Fire();

        if (outroTweener != null)
        {
            outroTweener.enabled = true;
            outroTweener.StopIfNeeded();
            if (introTweener != null)
            {
                introTweener.StopIfNeeded();
            }

            outroTweener.Reset(false);
            outroTweener.Play(false);

            Player player = RootController.Instance.Player;

            // The player's balances are taken to already include the added amounts, so the
            // starting values are found by subtraction. For example, 500 coins with 120 added
            // counts from 380 to 500.
            long oldCoins = player.Coins - coinsAdded;
            long oldDiamonds = player.Diamonds - diamondsAdded;

            StartCoroutine
            (
                ActionRoutine.InvokeAction
                (
                    () =>
                    {
                        // The closure reads player.Coins when the delay ends, not when the outro
                        // starts.
                        UIBehaviourSingleton<ProfileBarPresenter>.Instance.AnimateCoins(oldCoins, player.Coins, coinCountingDuration);
                    },
                    coinCountingDelay
                )
            );

            StartCoroutine
            (
                ActionRoutine.InvokeAction
                (
                    () =>
                    {
                        UIBehaviourSingleton<ProfileBarPresenter>.Instance.AnimateDiamonds(oldDiamonds, player.Diamonds, diamondCountingDuration);
                    },
                    diamondCountingDelay
                )
            );

            _outroCallback = doneCallback;

            if (_outroCallback != null)
            {
                Tweener.FinishedPlayingEventHandler callbackWrapper = null;

                callbackWrapper = (tweener) =>
                {
                    outroTweener.FinishedPlaying -= callbackWrapper;
                    Action callback = _outroCallback;
                    _outroCallback = null;
                    callback.Fire();
                };

                outroTweener.FinishedPlaying += callbackWrapper;
            }
        }
        else
        {
            // Without an outro tweener, any pending callback is discarded, the new one fires
            // immediately, and no counting plays.
            _outroCallback = null;
            doneCallback.Fire();
        }

        if (introTweener != null)
        {
            introTweener.enabled = false;
        }
    }

    public void SetData(CardPackType packType, int cost, TimeSpan time)
    {
        if (cardPackImage != null)
        {
            cardPackImage.sprite = cardPackImages.GetLargeSprite(packType);
        }

        UpdateCost(cost);
        UpdateTime(time);
    }

    public void UpdateTime(TimeSpan newTime)
    {
        if (timerText != null)
        {
            TextLocalizer.SetOriginalText(timerText, Localization.TimeSpan(newTime));
        }
    }

    public void UpdateCost(int cost)
    {
        if (costText != null)
        {
            TextLocalizer.SetOriginalText(costText, Localization.Integer(cost));
        }
    }

    public void SetUpspeedIcon(bool canUpspeed)
    {
        if (upspeedIcon == null)
        {
            // When the icon is not assigned, the call logs an error with a stack trace and returns
            // without changing anything.
            Debug.LogErrorFormat("upspeedIcon == null... How can this be? Stacktrace:\n{0}\n***", new System.Diagnostics.StackTrace());
            return;
        }

        upspeedIcon.SetActive(canUpspeed);
    }

    #endregion
}
}
