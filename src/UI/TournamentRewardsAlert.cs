/*
 * Shows a non-cancellable alert listing tournament rewards (coins, diamonds, victory points, card
 * packs and cards), then applies the pending rewards through the tournament rewards controller
 * while animating them. SetData must run first: it stores the reward list and controller and fills
 * the currency counters and reward tiles. OnContinueClicked starts AwardRewards, which blocks
 * input, awards currencies, opens each card pack in turn, applies card rewards, restores input and
 * hides the alert. Coins and diamonds share one set of animation methods, driven by the
 * AnimationInfo objects built in Awake.
 */
using IXBERO.AlertSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.ExtensionMethods;
using MELROREN.GameSparks;
using MELROREN.Model;
using Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class TournamentRewardsAlert : Alert
    {
        private PvpViewController _pvpView;
        private CardPackView _cardPackView;
        private TournamentController _controller;
        private Tournament _tournament;
        /// <summary>
        /// Filled by SetData and read again by AwardCardPacks and AwardCards, so SetData must come
        /// before OnContinueClicked.
        /// </summary>
        private List<Reward> _rewards;

        public override bool Cancellable { get { return false; } }

        [SerializeField, Header("Currency rewards")] private GameObject coinsRoot;
        [SerializeField] private GameObject diamondsRoot;
        [SerializeField] private GameObject victoryPointsRoot;

        [SerializeField, Header("Card(pack) rewards")] private Transform container;
        [SerializeField] private CardPackPresenter cardPackPrefab;
        [SerializeField] private RewardCardPresenter cardPrefab;

        [SerializeField, Header("Animations")] private NumberChangeAnimator coinsField;
        [SerializeField] private NumberChangeAnimator diamondsField;
        [SerializeField] private NumberChangeAnimator victoryPointsField;
        [SerializeField] private CoinToGUISpawner flyingCoinsSpawner;
        [SerializeField] private CoinToGUISpawner flyingDiamondsSpawner;
        [SerializeField] private TweenerTrackBase flyingCoinTweener;
        [SerializeField] private TweenerTrackBase flyingDiamondTweener;
        [SerializeField] private ParticleSystem coinSparkles;
        [SerializeField] private ParticleSystem diamondSparkles;
        [SerializeField, Tooltip("The time it takes to award one currency type, from the moment the first flying currency is spawned till the moment the last flying currency reaches its destination.")]
        private float awardCurrencyDuration;
        /// <summary>
        /// Only the second currency animation to start waits this long; the first starts at once.
        /// </summary>
        [Tooltip("The time between the start moments of currency animations. If smaller then awardCurrencyDuration, animations will animate concurrently.")]
        [SerializeField] private float awardCurrencyInterval;

        /// <summary>
        /// Holds the per-currency delegates and components so the same methods can animate either
        /// coins or diamonds. PlayerValue reads the live player total, which already includes an
        /// award once it has been applied.
        /// </summary>
        private class AnimationInfo
        {
            public Func<long> PlayerValue { get; set; }
            public Action<ProfileBarPresenter, long, long, float> AnimateProfileBar { get; set; }
            public Action<ProfileBarPresenter, bool> IgnoreUpdates { get; set; }
            public CoinToGUISpawner FlySpawner { get; set; }
            public TweenerTrackBase FlyTweener { get; set; }
            public NumberChangeAnimator ValueAnimator { get; set; }
        }

        AnimationInfo _coinAnimation;
        AnimationInfo _diamondAnimation;

        protected override void Awake()
        {
            base.Awake();

            // Looked up once here; AwardRewards and OpenCardPack use these views later.
            _cardPackView = UI.NavigationController.Instance.GetViewOfType<CardPackView>();
            _pvpView = UI.NavigationController.Instance.GetViewOfType<PvpViewController>();

            _coinAnimation = new AnimationInfo
            {
                PlayerValue = () => RootController.Instance.Player.Coins,
                AnimateProfileBar = (bar, from, to, duration) => bar.AnimateCoins(from, to, duration),
                IgnoreUpdates = (bar, value) => bar.IgnoreCoinUpdates = value,
                FlySpawner = flyingCoinsSpawner,
                FlyTweener = flyingCoinTweener,
                ValueAnimator = coinsField,
            };
            _diamondAnimation = new AnimationInfo
            {
                PlayerValue = () => RootController.Instance.Player.Diamonds,
                AnimateProfileBar = (bar, from, to, duration) => bar.AnimateDiamonds(from, to, duration),
                IgnoreUpdates = (bar, value) => bar.IgnoreDiamondUpdates = value,
                FlySpawner = flyingDiamondsSpawner,
                FlyTweener = flyingDiamondTweener,
                ValueAnimator = diamondsField,
            };
        }

        /// <summary>
        /// Key is the reward list; Value is the victory point count, which this alert only displays
        /// and never applies.
        /// </summary>
        public void SetData(KeyValuePair<List<Reward>, int> rewards)
        {
            _controller = RootController.Instance.GameSparksControllerGame.TournamentController;
            _rewards = rewards.Key;
            int totalCoins = _rewards.TotalCoinReward();
            int totalDiamonds = _rewards.TotalDiamondReward();
            List<CardReward> rewardedCards = _rewards.CardRewards();
            List<CardPackReward> rewardedCardPacks = _rewards.CardPackRewards();
            SetCurrencyRewards(totalCoins, totalDiamonds, rewards.Value);
            SetCardPackAndCardRewards(rewardedCardPacks, rewardedCards);
        }

        public void OnContinueClicked()
        {
            StartCoroutine(AwardRewards());
        }

        private void SetCurrencyRewards(int rewardedCoins, int rewardedDiamonds, int rewardedVictoryPoints)
        {
            // A currency row is hidden when its total is zero or less.
            coinsRoot.SetActive(rewardedCoins > 0);
            diamondsRoot.SetActive(rewardedDiamonds > 0);
            victoryPointsRoot.SetActive(rewardedVictoryPoints > 0);

            // SpawnAndCountDownCurrency later reverses the pair to (awarded, 0) for the countdown.
            coinsField.SetNumberChange(0, rewardedCoins);
            diamondsField.SetNumberChange(0, rewardedDiamonds);
            victoryPointsField.SetNumberChange(0, rewardedVictoryPoints);
        }

        private void SetCardPackAndCardRewards(List<CardPackReward> rewardedCardPacks, List<CardReward> rewardedCards)
        {
            // Clears tiles from any earlier SetData call so they do not pile up.
            container.DestroyChildren();
            foreach (CardPackReward cardPackReward in rewardedCardPacks)
            {
                // One tile per reward entry, not per Amount; packs are added before cards.
                GameObject cardPackObject = Instantiate(cardPackPrefab.gameObject);
                cardPackObject.transform.SetParent(container, false);
                cardPackObject.GetComponent<CardPackPresenter>().SetData(cardPackReward.PackType);
            }
            foreach (CardReward cardReward in rewardedCards)
            {
                GameObject cardObject = Instantiate(cardPrefab.gameObject);
                cardObject.transform.SetParent(container, false);
                cardObject.GetComponent<RewardCardPresenter>().SetCard(cardReward.Card);
            }
        }

        private IEnumerator AwardRewards()
        {
            // Input is blocked on the PvP view, this alert and both bars for the whole award
            // sequence, then re-enabled in reverse order before Hide.
            _pvpView.CanvasGroup.blocksRaycasts = false;
            CanvasGroup.blocksRaycasts = false;
            UI.TabBarController.DoWith(bar => bar.CanvasGroup.blocksRaycasts = false);
            UI.ProfileBarPresenter.DoWith(bar => bar.CanvasGroup.blocksRaycasts = false);

            // The steps run one after another: packs only open once both currency animations
            // finish.
            yield return AwardCurrencies();
            yield return AwardCardPacks();
            yield return AwardCards();

            UI.ProfileBarPresenter.DoWith(bar => bar.CanvasGroup.blocksRaycasts = true);
            UI.TabBarController.DoWith(bar => bar.CanvasGroup.blocksRaycasts = true);
            CanvasGroup.blocksRaycasts = true;
            _pvpView.CanvasGroup.blocksRaycasts = true;
            Hide();
        }

        /// <summary>
        /// Coins are applied before diamonds. If both are positive, coins animate at once and
        /// diamonds after awardCurrencyInterval; if only diamonds are positive, they start at once.
        /// </summary>
        private IEnumerator AwardCurrencies()
        {
            Coroutine coinsAnimation = null;
            Coroutine diamondsAnimation = null;
            bool isFirst = true;

            // The returned count is what was added; zero means nothing was pending, so no
            // animation starts and the Coroutine stays null.
            int coinsAdded = _controller.RewardsController.ApplyPendingCoinTournamentRewards();
            if (coinsAdded > 0)
            {
                coinsAnimation = StartCurrencyAnimation(coinsAdded, isFirst, _coinAnimation);
                isFirst = false;
            }

            int diamondsAdded = _controller.RewardsController.ApplyPendingDiamondTournamentRewards();
            if (diamondsAdded > 0)
            {
                diamondsAnimation = StartCurrencyAnimation(diamondsAdded, isFirst, _diamondAnimation);
                isFirst = false;
            }

            yield return coinsAnimation;
            yield return diamondsAnimation;
        }

        private Coroutine StartCurrencyAnimation(int awarded, bool isFirstAnimation, AnimationInfo anim)
        {
            // PlayerValue already includes the award, so subtracting gives the pre-award total:
            // 1500 coins after adding 300 gives 1200.
            long before = anim.PlayerValue() - awarded;

            UI.ProfileBarPresenter.DoWith(bar =>
            {
                // Stops the bar from jumping to the new total, then pins it at the old one until
                // the flying currency arrives.
                anim.IgnoreUpdates(bar, true);
                anim.AnimateProfileBar(bar, before, before, 0f);
            }, null);

            // Every animation except the first gets the interval delay.
            return StartCoroutine(AnimateCurrency(awarded, !isFirstAnimation, anim));
        }

        private IEnumerator AnimateCurrency(int awarded, bool delay, AnimationInfo anim)
        {
            // Recomputes the same from/to pair, e.g. to 1500 and from 1200.
            long to = anim.PlayerValue();
            long from = to - awarded;

            if (delay)
            {
                yield return new WaitForSeconds(awardCurrencyInterval);
            }

            // Time for one flying currency to arrive: a tweener delay of 0.2 and duration of 0.8
            // make the bar wait 1 second.
            float flyDuration = anim.FlyTweener.Delay + anim.FlyTweener.Duration;
            // Not awaited, so the alert's countdown and the bar's timeline run in parallel.
            StartCoroutine(SpawnAndCountDownCurrency(awarded, anim));

            yield return new WaitForSeconds(flyDuration);

            // The bar counts from the old total up to the new one over awardCurrencyDuration.
            UI.ProfileBarPresenter.DoWith(bar =>
            {
                anim.AnimateProfileBar(bar, from, to, awardCurrencyDuration);
            }, null);

            yield return new WaitForSeconds(awardCurrencyDuration);

            // Re-reads the player value in case it changed meanwhile, re-enables live updates and
            // snaps the bar to that value.
            UI.ProfileBarPresenter.DoWith(bar =>
            {
                to = anim.PlayerValue();
                anim.IgnoreUpdates(bar, false);
                anim.AnimateProfileBar(bar, to, to, 0f);
            }, null);
        }

        /// <summary>
        /// The spawner is active only while the alert's counter runs from the awarded amount down
        /// to zero over awardCurrencyDuration.
        /// </summary>
        private IEnumerator SpawnAndCountDownCurrency(int awarded, AnimationInfo anim)
        {
            anim.FlySpawner.gameObject.SetActive(true);
            anim.ValueAnimator.SetNumberChange(awarded, 0);
            yield return anim.ValueAnimator.Animate(awardCurrencyDuration);
            anim.FlySpawner.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each pack reward is applied Amount times, and each pack is opened and closed before the
        /// next is applied: Amount 2 means two applies and two opens.
        /// </summary>
        public IEnumerator AwardCardPacks()
        {
            foreach (CardPackReward cardPackReward in _rewards.CardPackRewards())
            {
                for (int i = 0; i < cardPackReward.Amount; i++)
                {
                    CardPack cardPack = _controller.RewardsController.ApplyPendingCardPackTournamentReward(cardPackReward.PackType);
                    yield return OpenCardPack(cardPack);
                }
            }
        }

        public IEnumerator AwardCards()
        {
            // Sums amounts per card name: rewards for one card with amounts 1 and 2 become a
            // single entry of 3.
            Dictionary<string, int> amountsByCardName =
            _rewards.CardRewards().Fold(new Dictionary<string, int>(), (reward, dict) =>
            {
                if (dict.ContainsKey(reward.Name))
                {
                    dict[reward.Name] += reward.Amount;
                }
                else
                {
                    dict[reward.Name] = reward.Amount;
                }
                return dict;
            });
            // The call receives only the name, once per distinct name.
            foreach (string cardName in amountsByCardName.Keys)
            {
                _controller.RewardsController.ApplyPendingCardTournamentReward(cardName);
            }
            // Yields one frame so the caller can wait on this like the other steps.
            yield return null;
        }


        public IEnumerator OpenCardPack(CardPack cardPack)
        {
            // A null pack from the rewards controller is skipped without showing the pack view.
            if (cardPack == null)
            {
                yield break;
            }
            bool cardPackOpened = false;

            // Sparkles are paused while the pack view covers the alert and resumed afterwards.
            coinSparkles.Stop();
            diamondSparkles.Stop();

            _cardPackView.gameObject.SetActive(true);
            _cardPackView.SetViewStatus(ViewStatus.Showing);
            // When the open transition ends, the alert is made invisible with alpha 0, the overlay
            // is turned off and the view is marked Shown.
            _cardPackView.ShowOpenTransition(a =>
            {
                CanvasGroup.alpha = 0f;
                AlertController.Instance.Overlay.SetActive(false);
                _cardPackView.SetViewStatus(ViewStatus.Shown);
            });

            _cardPackView.OpenPack(cardPack);

            // The exit action sets the flag; WaitUntil checks it every frame, so this coroutine
            // waits until the player leaves the pack view.
            _cardPackView.SetActionAfterExit(() => cardPackOpened = true);

            yield return new WaitUntil(() => cardPackOpened);

            // Both statuses are set at once, so no hide transition plays before the view is
            // deactivated.
            _cardPackView.SetViewStatus(ViewStatus.Hiding);
            _cardPackView.SetViewStatus(ViewStatus.Hidden);
            _cardPackView.gameObject.SetActive(false);

            CanvasGroup.alpha = 1f;

            coinSparkles.Play();
            diamondSparkles.Play();

            // The overlay comes back last, after the alert is visible again.
            AlertController.Instance.Overlay.SetActive(true);
        }
    }
}
