/*
 * Runs the tournament victory screen, where the player picks one of several reward cards. Init
 * fills the names and trophy change, gives each card presenter a possible reward and hides all
 * buttons. An animation event then deals the cards in. A click applies and tracks the chosen
 * reward, opens that card, shows its stats and sends the other cards out. A coroutine then shows
 * the buttons after a delay, choosing them from the tournament state at that moment.
 */
using IXBERO.Localization;
using System.Collections;
using MELROREN.Audio;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.Model;
using MELROREN.Track;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.EndOfBattle {
    public class TournamentVictoryScreenPresenter : MonoBehaviour {
        [SerializeField]
        Text playerName;

        [SerializeField]
        Text opponentName;

        [SerializeField]
        NumberChangeAnimator trophyTextAnimator;

        [SerializeField]
        Animator animator;

        [SerializeField]
        GameObject backgroundParticles;

        [SerializeField]
        GameObject trophyParticles;

        [SerializeField, Space]
        CanvasGroupFader overlayFader;

        [SerializeField]
        CanvasGroupFader cardStatsFader;

        [SerializeField]
        Text cardAmount;

        [SerializeField]
        Text cardTitle;

        [SerializeField]
        Text cardSubTitle;

        [SerializeField]
        PackViewProgressBarAnimator cardProgress;

        [SerializeField]
        Text cardLevel;

        [SerializeField]
        Text cardUpgradeToLevel;

        [SerializeField, Space]
        VictoryScreenCardPresenter[] cardPresenters;

        [SerializeField]
        float delayBetweenCards;

        [SerializeField, Space]
        GameObject battleButtonRoot;

        [SerializeField]
        GameObject continueButtonRoot;

        [SerializeField]
        GameObject stopButtonRoot;

        [SerializeField]
        float continueButtonDelay;

        TournamentMatchmakingPresenter _matchmakingPresenter;
        EndOfBattlePresenter _endOfBattlePresenter;

        BattleResult _result;

        /// <summary>
        /// _showingCards keeps the card entrance to a single run. _fastforwarded records that skip
        /// was pressed and is passed to each card's entrance.
        /// </summary>
        bool _showingCards;
        bool _fastforwarded;

        static readonly int SkipAnimationHash = Animator.StringToHash("SkipAnimation");

        public void Init(EndOfBattlePresenter presenter, BattleResult result) {
            _endOfBattlePresenter = presenter;
            _result = result;

            _matchmakingPresenter = new TournamentMatchmakingPresenter();

            trophyTextAnimator.SetNumberChange(
                result.TrophiesAfter - result.TrophiesBefore,
                result.TrophiesBefore
            );
            playerName.text = result.OnlinePlayer.Name;
            opponentName.text = result.OnlineOpponent.Name;

            gameObject.SetActive(true);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.Victory);

            _showingCards = false;

            int rewardCount = result.TournamentPossibleRewards.Count;

            // A count mismatch is only logged. The loop below pairs presenters and rewards up to
            // the smaller count, so 3 presenters and 2 rewards leave the third presenter without
            // new data.
            if (cardPresenters.Length != rewardCount) {
                Debug.LogErrorFormat("The number of victory screen card presenters ({0}) is not equal to the number of rewards ({1}).", cardPresenters.Length, rewardCount);
            }

            for (int i = 0, l = cardPresenters.Length; i < l && i < rewardCount; ++i) {
                var cardPresenter = cardPresenters[i];
                cardPresenter.SetData(result.TournamentPossibleRewards[i], OnCardClicked);
            }

            // All three button roots stay hidden until a card is chosen; CoEnableContinueButton
            // decides which ones to show.
            battleButtonRoot.SetActive(false);
            continueButtonRoot.SetActive(false);
            stopButtonRoot.SetActive(false);
        }

        public void OnSkipClicked() {
            _fastforwarded = true;
            animator.SetBool(SkipAnimationHash, true);
        }

        public void OnContinueButtonClicked() {
            _matchmakingPresenter.GetMatchAndStartBattle();
        }

        public void OnStopButtonClicked() {
            _endOfBattlePresenter.LeaveBattleScene();
        }

        // Called in animation
        public void AnimEvent_ShowCards() {
            // The guard makes repeated calls deal the cards only once; Init resets it.
            if (_showingCards) {
                return;
            }

            _showingCards = true;

            for (int i = 0, l = cardPresenters.Length; i < l; ++i) {
                var presenter = cardPresenters[i];
                // Cards enter one after another: with delayBetweenCards at 0.25, the first enters
                // at once, the second after 0.25 s and the third after 0.5 s.
                presenter.EnterAfterTime(i * delayBetweenCards, _fastforwarded);
            }
        }

        void OnCardClicked(VictoryScreenCardPresenter cardPresenter) {
            // The reward is applied and tracked before the loop below. A null reward logs an
            // error, and the clicked card then takes the exit branch along with the others.
            var reward = cardPresenter.Reward;
            if (reward != null) {
                reward.Apply();
                TrackChosenReward(reward);
            } else {
                Debug.LogError("Can't give a null reward to the player.");
            }

            for (int i = 0, l = cardPresenters.Length; i < l; ++i) {
                var presenter = cardPresenters[i];
                var presenterReward = presenter.Reward;

                if (presenter == cardPresenter && presenterReward != null) {
                    presenter.Open();

                    overlayFader.FadeIn();
                    cardStatsFader.FadeIn();

                    // Only card and coin rewards have a stats layout. Other types log an error,
                    // but the card still opens and the buttons still appear.
                    if (presenterReward.RewardType == RewardType.Card) {
                        var cardReward = (CardReward)presenterReward;
                        UpdateStats(cardReward);
                    } else if (presenterReward.RewardType == RewardType.Coins) {
                        var coinReward = (CoinReward)presenterReward;
                        UpdateStats(coinReward);
                    } else {
                        Debug.LogErrorFormat("Trying to show stats for unknown reward type '{0}'.", presenterReward.RewardType);
                    }

                    // The buttons coroutine and switching off the particles run only for the
                    // chosen card, so once per click.
                    StartCoroutine(CoEnableContinueButton(continueButtonDelay));

                    backgroundParticles.SetActive(false);
                    trophyParticles.SetActive(false);
                } else {
                    presenter.Exit();
                }
            }
        }

        void TrackChosenReward(Reward reward) {
            EventBuilder eventBuilder = null;
            // Each reward type has its own event ID. Card packs are labelled with the pack type,
            // cards with their rarity and their amount as value, and coins and diamonds use their
            // amount. Any other type logs a warning and goes to an unknown-reward event with value
            // 1.
            switch (reward.RewardType) {
                case RewardType.CardPack:
                    eventBuilder = new EventBuilder(EventIDs.TournamentBattleCardPackReward)
                        .FormatLabel((reward as CardPackReward).PackType)
                        .WithValue(1);
                    break;
                case RewardType.Card:
                    eventBuilder = new EventBuilder(EventIDs.TournamentBattleCardReward)
                        .FormatLabel((reward as CardReward).Card.Rarity)
                        .WithValue((reward as CardReward).Amount);
                    break;
                case RewardType.Coins:
                    eventBuilder = new EventBuilder(EventIDs.TournamentBattleCoinReward)
                        .WithValue((reward as CoinReward).Amount);
                    break;
                case RewardType.Diamonds:
                    eventBuilder = new EventBuilder(EventIDs.TournamentBattleDiamondReward)
                        .WithValue((reward as DiamondReward).Amount);
                    break;
                default:
                    Debug.LogWarningFormat("Trying to track an unknown reward type '{0}'.", reward.RewardType);
                    eventBuilder = new EventBuilder(EventIDs.TournamentBattleUnknownReward)
                        .WithValue(1);
                    break;
            }

            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(eventBuilder);
        }

        void UpdateStats(CardReward cardReward) {
            var card = cardReward.Card;
            cardTitle.SetOriginalText(Localization.Format(
                    Localization.Key("number_of_times_some_item"),
                    Localization.Integer(cardReward.Amount),
                    CalrofenLocalizations.GetCardName(card)
                ), true, true
            );
            cardSubTitle.SetOriginalText(
                Localization.Colored(
                    GlobalUIColors.GetRarityColor(card.Rarity),
                    CalrofenLocalizations.GetRarity(card.Rarity)
                ), true, true
            );

            // Looks the card up by the reward's name in the player's collection, to get its
            // current level and progress.
            var playerCard = RootController.Instance.Player.GetCardByName(cardReward.Name);
            cardLevel.SetOriginalText(
                Localization.Format(
                    "{0} {1}",
                    Localization.Key("level"),
                    Localization.Integer(playerCard.Level)
                ), true, true
            );

            // The upgrade line shows only when the card can level up, and names the level it can
            // reach.
            if (playerCard.CanLevelUp()) {
                cardUpgradeToLevel.SetOriginalText(
                    Localization.Format(
                        Localization.Key("upgrade_to_level_x"),
                        Localization.Integer(playerCard.CanLevelUpTo())
                    ), true, true
                );
                cardUpgradeToLevel.gameObject.SetActive(true);
            } else {
                cardUpgradeToLevel.gameObject.SetActive(false);
            }

            cardProgress.gameObject.SetActive(true);
            // Treats playerCard.Progress as already including the reward, which OnCardClicked
            // applies before calling this. Subtracting the amount gives the starting point,
            // floored at 0. Example: progress 12 after 5 cards gives a start of 7.
            var currProgress = (int)playerCard.Progress - cardReward.Amount;
            currProgress = currProgress < 0 ? 0 : currProgress;
            int segmentMax = (int)playerCard.Progress;
            // The bar runs from that start up to segmentMax, the current progress, out of what the
            // next level needs. At max level nothing more is needed, so max is the start raised to
            // at least 1 to keep it non-zero: progress 3 with 5 cards gives a start of 0 and a max
            // of 1.
            int max = playerCard.ReachedMaxLevel ? Mathf.Max(1, currProgress) : playerCard.RequiredProgressForNextLevel;
            cardProgress.SetProgress(currProgress, segmentMax, max, !playerCard.ReachedMaxLevel);
            cardProgress.gameObject.SetActive(true);
        }

        void UpdateStats(CoinReward coinReward) {
            // Coin rewards have no progress bar; cardLevel and cardUpgradeToLevel are left as they
            // are.
            cardProgress.gameObject.SetActive(false);

            cardTitle.SetOriginalText(Localization.Key("Coins"), true, true);
            cardSubTitle.SetOriginalText(
                Localization.Format(
                    Localization.Key("plus"),
                    Localization.Integer(coinReward.Amount)
                ), true, true
            );
        }

        /// <summary>
        /// Waits afterSeconds, then reads the tournament again. Battling again needs it entered,
        /// not expired, and with a league number not above the one before the battle. Example:
        /// previous league 3 and now 4 shows only the continue root, while now 3 or 2 shows battle
        /// and stop.
        /// </summary>
        IEnumerator CoEnableContinueButton(float afterSeconds) {
            yield return new WaitForSeconds(afterSeconds);

            var tournament = RootController.Instance.GameSparksControllerGame.TournamentController.CurrentTournament;
            var canBattle = (tournament != null && tournament.Entered && !tournament.Expired && tournament.League <= _result.PreviousLeague);

            continueButtonRoot.SetActive(!canBattle);
            battleButtonRoot.SetActive(canBattle);
            stopButtonRoot.SetActive(canBattle);
        }
    }
}
