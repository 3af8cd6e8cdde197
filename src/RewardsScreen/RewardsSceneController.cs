/*
 * Builds one randomly drawn reward per chest on enable, then lets the player open chests one at a
 * time for a diamond cost that depends on how many chests have already been opened. Each
 * ChestPresenter calls back into OnOpeningChest, OnFinishedOpeningChest and OnChestExited in that
 * order. The counter _chestsOpened advances only in OnChestExited, and it drives both the next
 * cost and whether the done button is usable. Card pack rewards go through OpenCardPack, which
 * blocks screen clicks until a fade to black completes. The done button teases the unopened chests
 * and then loads the PvP scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using MELROREN.CardPacks;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.RewardsScreen
{
    public class RewardsSceneController : MonoBehaviour
    {
        [SerializeField]
        private ChestPresenter[] chests;

        [SerializeField]
        private Transform openChestPosition;

        [SerializeField]
        private CanvasGroupFader overlayFader;

        [SerializeField]
        private CanvasGroupFader fadeToBlack;

        [SerializeField]
        private GameObject clickCatcher;

        [SerializeField]
        private CardPackView cardPackView;

        [SerializeField]
        private GameObject rewardsRoot;

        [SerializeField]
        private Button doneButton;

        [SerializeField]
        private CanvasGroupFader doneButtonFader;

        [SerializeField]
        private GameObject rewardTitleRoot;

        [SerializeField]
        private Animator rewardTitleAnimator;

        private static readonly int ExitRewardTitleTriggerHash = Animator.StringToHash("Exit");

        /// <summary>
        /// True from the start of OpenCardPack until the fade after the pack view exits has
        /// completed. While it is set, screen clicks are not forwarded to chests and OpenCardPack
        /// keeps waiting.
        /// </summary>
        private bool _openingCardPack;
        /// <summary>
        /// Number of chests whose whole open sequence has finished. It also serves as the index
        /// into the cost table.
        /// </summary>
        private int _chestsOpened;
        private CardPackType _cardPackToOpen;
        private PvpRewardProperties _properties;

        /// <summary>
        /// Diamond cost of the next chest: the table entry at the current open count, or 0 once
        /// every chest has been opened so no out-of-range index is requested. For example, with
        /// three chests and one opened, this returns GetChestOpenCost(1).
        /// </summary>
        private int ChestOpenCost
        {
            get
            {
                if (_chestsOpened >= chests.Length)
                {
                    return 0;
                }

                return _properties.GetChestOpenCost(_chestsOpened);
            }
        }

        public bool CanSpendCost => RootController.Instance.Player.Diamonds >= ChestOpenCost;

        protected void OnEnable()
        {
            // Created before FillChests because both the cost lookup and reward generation read
            // these properties.
            _properties = new PvpRewardProperties();

            FillChests();

            clickCatcher.SetActive(false);

            // Done stays disabled until at least one chest has finished opening.
            doneButton.interactable = _chestsOpened > 0;
            rewardTitleRoot.SetActive(false);
        }

        /// <summary>
        /// Called when a chest starts opening. The cost is read before _chestsOpened changes, so
        /// this chest is charged the price it displayed. Every chest then loses its collider and
        /// cost label, so no second chest can start while this one is open.
        /// </summary>
        public void OnOpeningChest(Reward reward, ChestPresenter presenter)
        {
            RootController.Instance.Player.SpendDiamonds(ChestOpenCost);
            reward.Apply();

            overlayFader.FadeIn(-1f);
            // While a chest is open, the click catcher routes taps to OnScreenClicked.
            clickCatcher.SetActive(true);
            doneButtonFader.FadeOut(-1f);
            for (int i = 0; i < chests.Length; ++i)
            {
                ChestPresenter chest = chests[i];
                chest.SetColliderEnabled(false);
                chest.SetCostVisible(false);
            }
        }

        public void OnFinishedOpeningChest()
        {
            rewardTitleRoot.SetActive(true);
        }

        public void OnChestExited()
        {
            overlayFader.FadeOut(-1f);
            clickCatcher.SetActive(false);
            doneButtonFader.FadeIn(-1f);

            rewardTitleRoot.SetActive(false);

            // Incremented before the loop so every chest shows the cost of the next open. Chests
            // already opened keep their colliders off.
            _chestsOpened++;
            for (int i = 0; i < chests.Length; ++i)
            {
                ChestPresenter chest = chests[i];
                chest.SetColliderEnabled(!chest.WasOpened);
                chest.SetOpenCost(ChestOpenCost);
            }

            doneButton.interactable = _chestsOpened > 0;
        }

        public void OnDoneClicked()
        {
            StartCoroutine(ContinueAfterTease());
        }

        /// <summary>
        /// Forwards a tap to every chest. Taps are ignored while a card pack is being shown, so
        /// taps in the pack view don't also advance the chests.
        /// </summary>
        public void OnScreenClicked()
        {
            if (_openingCardPack)
                return;
            for (int i = 0; i < chests.Length; ++i)
                chests[i].OnScreenClicked();
        }

        public void FadeOutRewardTitle()
        {
            rewardTitleAnimator.SetTrigger(ExitRewardTitleTriggerHash);
        }

        /// <summary>
        /// Coroutine for a chest holding a card pack; it finishes only after the pack view has
        /// exited and the fade to black has completed, so a caller yielding on it resumes with the
        /// rewards screen restored. If the reward has not yet created its pack, it logs an error
        /// and ends at once.
        /// </summary>
        public IEnumerator OpenCardPack(CardPackReward reward)
        {
            if (reward.CreatedPack == null)
            {
                Debug.LogError("The card pack reward hasn't created a card pack yet.");
                yield break;
            }

            _openingCardPack = true;

            cardPackView.gameObject.SetActive(true);
            cardPackView.SetViewStatus(ViewStatus.Showing);
            // The rewards UI is hidden only when the open transition finishes, so it stays visible
            // behind the transition.
            cardPackView.ShowOpenTransition(animation =>
            {
                rewardsRoot.SetActive(false);
                cardPackView.SetViewStatus(ViewStatus.Shown);
            });

            cardPackView.OpenPack(reward.CreatedPack);
            // OnCardPackViewExited restores the rewards UI and starts the fade that eventually
            // clears _openingCardPack.
            cardPackView.SetActionAfterExit(OnCardPackViewExited);


            while (_openingCardPack)
            {
                yield return null;
            }
        }

        private void OnCardPackViewExited()
        {
            // Subscribed just before the fade and removed again in the handler, so it runs once
            // per pack opening.
            fadeToBlack.FadeOutCompletedEvent += EnableClicksAfterFade;
            fadeToBlack.FadeOut(-1f);

            rewardsRoot.SetActive(true);
            cardPackView.gameObject.SetActive(false);
            rewardTitleRoot.SetActive(false);
        }

        private void EnableClicksAfterFade(CanvasGroupFader fader)
        {
            fadeToBlack.FadeOutCompletedEvent -= EnableClicksAfterFade;
            _openingCardPack = false;
        }

        /// <summary>
        /// Plays the tease on every unopened chest, disables input on all chests, then waits until
        /// each unopened chest reports its tease as finished before loading PvP. Opened chests are
        /// left out of the wait, so if every chest was opened the loop exits after one frame.
        /// </summary>
        private IEnumerator ContinueAfterTease()
        {
            for (int i = 0; i < chests.Length; ++i)
            {
                ChestPresenter chest = chests[i];
                if (!chest.WasOpened)
                {
                    chest.ShowTeaseAnimation();
                    chest.SetCostVisible(false);
                }

                chest.SetColliderEnabled(false);
            }

            doneButtonFader.FadeOut(-1f);

            bool loop = true;
            while (loop)
            {
                // Reset on each pass; any unopened chest still teasing sets it again.
                loop = false;
                for (int i = 0; i < chests.Length; ++i)
                {
                    ChestPresenter chest = chests[i];
                    if (!chest.FinishedTeaseAnimation && !chest.WasOpened)
                    {
                        loop = true;
                    }
                }

                yield return null;
            }

            RegularLoader.LoadScene("PvP", null);
        }

        private void FillChests()
        {
            // GenerateRewards returns exactly chests.Length entries, so rewards[i] is valid for
            // every chest. The shuffle spreads cards, packs and currency across positions, since
            // they are generated in that order.
            List<Reward> rewards = GenerateRewards();
            rewards.Shuffle();

            for (int i = 0; i < chests.Length; ++i)
            {
                chests[i].SetData(rewards[i], this, openChestPosition, ChestOpenCost);
            }
        }

        /// <summary>
        /// Produces one reward per chest: first up to the configured number of cards, then up to
        /// the number of packs, then coins or diamonds for the remaining chests. Card and pack
        /// counts come from the PvP win total. Cards are limited to those unlocked in territories
        /// up to the highest unlocked one.
        /// </summary>
        private List<Reward> GenerateRewards()
        {
            int battlesWon = (int)RootController.Instance.GameStats.PvpBattlesWon;

            int numberOfCards = _properties.GetNumberOfCards(battlesWon);
            int numberOfPacks = _properties.GetNumberOfPacks(battlesWon);

            List<Reward> rewards = new List<Reward>(chests.Length);

            CampaignController campaignController = RootController.Instance.CampaignController;
            int maxTerritory = campaignController.GetHighestUnlockedTerritory().Number;
            List<CardProperties> availableCards = CardProperties.AllCardProperties.Where(x => x.UnlockTerritory <= maxTerritory);

            if (availableCards.Count == 0)
            {
                Debug.LogErrorFormat("There are no cards available in or below territory {0}.", maxTerritory);
                // Forcing the card count to zero skips the card branch, which would otherwise
                // index into the empty list.
                numberOfCards = 0;
            }

            bool hasCommon = availableCards.Contains(x => x.Rarity == CardProperties.CardRarity.Common);
            bool hasRare = availableCards.Contains(x => x.Rarity == CardProperties.CardRarity.Rare);
            bool hasEpic = availableCards.Contains(x => x.Rarity == CardProperties.CardRarity.Epic);
            bool hasLegendary = availableCards.Contains(x => x.Rarity == CardProperties.CardRarity.Legendary);

            // Cumulative thresholds: a rarity with no available cards adds nothing, so its range
            // has zero width and can never be picked. For example, with chances 0.6, 0.3, 0.08 and
            // 0.02 and no epic cards, the bounds are 0.6, 0.9, 0.9 and 0.92.
            float commonChance = hasCommon ? _properties.CommonCardChance : 0.0f;
            float rareChance = commonChance + (hasRare ? _properties.RareCardChance : 0.0f);
            float epicChance = rareChance + (hasEpic ? _properties.EpicCardChance : 0.0f);
            float legendaryChance = epicChance + (hasLegendary ? _properties.LegendaryCardChance : 0.0f);
            // Takes the largest bound, so the random pick spans exactly the ranges of the rarities
            // present.
            float cardTotalChance = Mathf.Max(commonChance, rareChance, epicChance, legendaryChance);

            float packChanceTotal = _properties.BronzePackChance + _properties.SilverPackChance +
                _properties.GoldPackChance + _properties.PlatinumPackChance + _properties.TitaniumPackChance;

            for (int i = 0; i < chests.Length; ++i)
            {
                if (numberOfCards > 0)
                {
                    numberOfCards--;

                    // Unity's float Range includes both ends. With bounds 0.6, 0.9, 0.98 and 1.0,
                    // a pick of 0.95 passes common and rare and lands on epic.
                    float cardPick = UnityEngine.Random.Range(0.0f, cardTotalChance);

                    CardProperties.CardRarity rarity = CardProperties.CardRarity.Common;
                    if (hasCommon && cardPick <= commonChance)
                    {
                        rarity = CardProperties.CardRarity.Common;
                    }
                    else if (hasRare && cardPick <= rareChance)
                    {
                        rarity = CardProperties.CardRarity.Rare;
                    }
                    else if (hasEpic && cardPick <= epicChance)
                    {
                        rarity = CardProperties.CardRarity.Epic;
                    }
                    else if (hasLegendary && cardPick <= legendaryChance)
                    {
                        rarity = CardProperties.CardRarity.Legendary;
                    }
                    else
                    {
                        // Reached only when the pick exceeds every enabled bound; the first
                        // available card is given instead.
                        Debug.LogErrorFormat("Can't find a card that is in territory {0} or below and has a common, rare, epic, or legendary rarity.",
                            maxTerritory);
                        rewards.Add(new CardReward(availableCards[0].BaseKey, CardFoundSource.Undefined, 1));
                        continue;
                    }

                    // Each branch is gated by its has flag, so the chosen rarity has at least one
                    // available card to pick from.
                    string cardKey = availableCards.Where(x => x.Rarity == rarity).PickRandom().BaseKey;
                    rewards.Add(new CardReward(cardKey, CardFoundSource.Undefined, 1));
                }
                else if (numberOfPacks > 0)
                {
                    numberOfPacks--;

                    // Uses the same cumulative scheme as cards but across all five pack tiers,
                    // with no availability check. Each else-if adds the next tier's chance to the
                    // bound, and anything past the platinum bound becomes titanium.
                    float packPick = UnityEngine.Random.Range(0.0f, packChanceTotal);

                    CardPackType type = CardPackType.Bronze;

                    if (packPick <= _properties.BronzePackChance)
                    {
                        type = CardPackType.Bronze;
                    }
                    else if (packPick <= _properties.SilverPackChance + _properties.BronzePackChance)
                    {
                        type = CardPackType.Silver;
                    }
                    else if (packPick <= _properties.GoldPackChance + _properties.SilverPackChance + _properties.BronzePackChance)
                    {
                        type = CardPackType.Gold;
                    }
                    else if (packPick <= _properties.PlatinumPackChance + _properties.GoldPackChance + _properties.SilverPackChance + _properties.BronzePackChance)
                    {
                        type = CardPackType.Platinum;
                    }
                    else
                    {
                        type = CardPackType.Titanium;
                    }

                    rewards.Add(new CardPackReward(type, CardFoundSource.Undefined));
                }
                else
                {
                    // Unity's integer Range excludes the upper bound, giving 0 to 99, so coins and
                    // diamonds are each chosen half the time.
                    int currencyToGive = UnityEngine.Random.Range(0, 100);
                    if (currencyToGive < 50)
                    {
                        // The +1 makes MaxCoins reachable, because the integer upper bound is
                        // exclusive; the diamond roll below does the same.
                        int coins = UnityEngine.Random.Range(_properties.MinCoins, _properties.MaxCoins + 1);
                        rewards.Add(new CoinReward(coins));
                    }
                    else
                    {
                        int diamonds = UnityEngine.Random.Range(_properties.MinDiamonds, _properties.MaxDiamonds + 1);
                        rewards.Add(new DiamondReward(diamonds));
                    }
                }
            }

            return rewards;
        }
    }
}
