/*
 * Shows one checkpoint of the campaign before a battle: its title and territory name, the
 * opponent's cards, the rewards for winning and a background that differs for boss checkpoints.
 * SetData stores the checkpoint and opponent, which StartBattle and OnRewardedCardClicked later
 * read, so those must only run after SetData. The previous and next buttons only raise events;
 * moving to another checkpoint is up to whatever subscribes. Card presenters are reused across
 * calls and trimmed or extended as the card count changes.
 */
using System;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.SceneLoading;
using MELROREN.Properties;
using MELROREN.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class CheckpointAlert: Alert
    {
        /// <summary>
        /// Raised from the previous/next buttons; nothing happens if no handler is subscribed.
        /// </summary>
        public event System.Action PreviousClickedEvent;
        public event System.Action NextClickedEvent;

        [SerializeField]
        private Text territoryTitle = null;

        [SerializeField]
        private Text checkpointTitle = null;

        [SerializeField]
        private Text coinsAmount = null;

        [SerializeField]
        private Text victoryPointsAmount = null;

        [SerializeField]
        private UICardPresenter cardPrefab = null;

        [SerializeField]
        private Transform cardsParent = null;

        [SerializeField]
        private GameObject goodyRoot = null;

        [SerializeField]
        private Button previousButton = null;

        [SerializeField]
        private Button nextButton = null;

        [SerializeField]
        private GameObject regularReward = null;

        [SerializeField]
        private Text regularRewardAmount = null;

        [SerializeField]
        private GameObject bossReward = null;

        [SerializeField]
        private Text bossRewardAmout = null;

        [SerializeField]
        private GameObject bossReplayReward = null;

        [SerializeField]
        private Text bossReplayRewardAmount = null;

        [SerializeField]
        private Image backgroundImage = null;

        [SerializeField]
        private Sprite regularBackgroundSprite = null;

        [SerializeField]
        private Sprite bossBackgroundSprite = null;

        private BattlePlayer _opponent;
        private CheckpointData _checkpointData;

        private List<UICardPresenter> _cardPresenters = new List<UICardPresenter>();


        public void FirePreviousClickedEvent()
        {
            if(PreviousClickedEvent != null)
            {
                PreviousClickedEvent();
            }
        }
        public void FireNextClickedEvent()
        {
            if(NextClickedEvent != null)
            {
                NextClickedEvent();
            }
        }
        public void SetData(CheckpointData data, BattlePlayer opponent, Localization.RawString territoryName)
        {
            _checkpointData = data;
            _opponent = opponent;
            // The index is zero-based, so checkpoint index 0 is shown as arena 1.
            TextLocalizer.SetOriginalText(checkpointTitle, Localization.Format(Localization.Key("arena_n"), Localization.Integer(data.CheckpointIndex + 1)));
            TextLocalizer.SetOriginalText(territoryTitle, territoryName);
            SetOpponentCards(opponent);
            SetRewards(data);
            SetBackground(data);
            SetButtonsAndLabels(data.TerritoryIndex);
        }
        public void OnBattleClicked()
        {
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ClickedBattleButton);
            StartBattle();
        }
        public void StartBattle()
        {
            // The battle player is built from the player state at click time, not from when the
            // alert was set up.
            BattlePlayer player = BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player);
            var startData = new BattleSceneData(player, _opponent, _checkpointData);
            RegularLoader.LoadScene("BattleView", startData);
        }
        public void OnRewardedCardClicked()
        {
            // Uses the checkpoint's first-victory reward card; the shown level comes from the
            // player's own copy of that card, looked up by BaseKey.
            var card = new CardProperties(_checkpointData.Properties.FirstVictoryRewardCard);
            int cardLevel = RootController.Instance.Player.GetCardByName(card.BaseKey).Level;
            AlertController.Instance.Show<CardInfoAlert>(
                (CardInfoAlert alert) =>
                {
                    alert.Init(card, cardLevel);
                }
            );
        }
        void SetOpponentCards(BattlePlayer opponent)
        {
            // Copies the stack so sorting does not reorder the opponent's own list.
            List<PlayerCard> cards = new List<PlayerCard>(opponent.Stack);
            cards.Sort(
                delegate(PlayerCard lhs, PlayerCard rhs)
                {
                    int compareValue = 0;
                    if (compareValue == 0)
                    {
                        // Higher level first, then higher rarity, then name ascending; e.g. two
                        // level 5 cards of equal rarity are ordered alphabetically.
                        compareValue = lhs.Level.CompareTo(rhs.Level) * -1;
                    }
                    if (compareValue == 0)
                    {
                        compareValue = ((int)lhs.Rarity).CompareTo((int)rhs.Rarity) * -1;
                    }
                    if (compareValue == 0)
                    {
                        compareValue = lhs.Name.CompareTo(rhs.Name);
                    }
                    return compareValue;
                });
            
            // With 2 cards and 4 presenters, index 2 is removed twice: the decrement keeps i at
            // the card count, so each removal pulls the next surplus presenter into that slot.
            for (int i = cards.Count; i < _cardPresenters.Count; i++)
            {
                Destroy(_cardPresenters[i].gameObject);
                _cardPresenters.RemoveAt(i--);
            }
            for (int i = 0; i < cards.Count; i++)
            {
                if (i >= _cardPresenters.Count)
                {
                    GameObject cardObject = Instantiate(cardPrefab.gameObject);
                    _cardPresenters.Add(cardObject.GetComponent<UICardPresenter>());
                    cardObject.transform.SetParent(cardsParent, false);
                }
                _cardPresenters[i].SetCard(cards[i]);
            }
        }
        void SetRewards(CheckpointData data)
        {
            int coins = data.Properties.CoinRewardAmount;
            // All three reward panels are hidden first so only the one chosen below stays visible
            // after an earlier SetData.
            regularReward.SetActive(false);
            bossReward.SetActive(false);
            bossReplayReward.SetActive(false);
            if (data.IsBossCheckpoint())
            {
                // The boss card reward only shows before the first win; a boss already won, or one
                // without that reward, shows the replay panel instead.
                if(data.TimesWon == 0 && data.Properties.HasFirstVictoryReward)
                {
                    bossReward.SetActive(true);
                    var card = bossReward.GetComponentInChildren<WorldmapCardPresenter>(true);
                    var text = bossReward.GetComponentInChildren<Text>(true);
                    var properties = new CardProperties(data.Properties.FirstVictoryRewardCard);
                    card.SetCard(properties);
                    TextLocalizer.SetOriginalText(text, CalrofenLocalizations.GetCardName(properties));

                    // Coins switch to the first-victory amount only in this branch; every other
                    // case keeps CoinRewardAmount.
                    coins = data.Properties.FirstVictoryRewardCoins;
                    TextLocalizer.SetOriginalText(bossRewardAmout, Localization.Format(Localization.Key("amount"), Localization.Integer(1)));
                }
                else
                {
                    bossReplayReward.SetActive(true);
                    TextLocalizer.SetOriginalText(bossReplayRewardAmount, Localization.Format(Localization.Key("amount"), Localization.Integer(1)));
                }
            }
            else
            {
                regularReward.SetActive(true);
                TextLocalizer.SetOriginalText(regularRewardAmount, Localization.Format(Localization.Key("amount"), Localization.Integer(1)));
            }
            
            // The goody marker is shown or hidden together with the coin amount.
            SetRewardCoins(coins, data.HasGoody);
            SetRewardVictoryPoints(data.Properties.VictoryPoints);
        }
        void SetRewardCoins(int coins, bool hasGoody)
        {
            goodyRoot.SetActive(hasGoody);
            TextLocalizer.SetOriginalText(coinsAmount, Localization.Format(Localization.Key("plus"), Localization.Integer(coins)));
        }
        void SetRewardVictoryPoints(int points)
        {
            TextLocalizer.SetOriginalText(victoryPointsAmount, Localization.Format(Localization.Key("plus"), Localization.Integer(points)));
        }
        void SetBackground(CheckpointData data)
        {
            backgroundImage.sprite = data.IsBossCheckpoint() ? bossBackgroundSprite : regularBackgroundSprite;
        }
        private void SetButtonsAndLabels(int currentIndex)
        {
            var campaignController = RootController.Instance.CampaignController;
            // Next is disabled on the highest unlocked territory and previous on territory 0,
            // keeping navigation inside the unlocked range.
            nextButton.interactable = currentIndex != campaignController.GetHighestUnlockedTerritory().Index;
            previousButton.interactable = currentIndex != 0;
        }
    }
}
