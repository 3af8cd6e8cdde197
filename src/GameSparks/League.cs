using System;
using System.Collections.Generic;
using GameSparks.Core;
using IXBERO.Core.Utilities;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using MELROREN.ExtensionMethods;
using MELROREN.CardPacks;

namespace MELROREN.GameSparks
{
    /// <summary>
    /// A class to store League tournament configuration fetched from GameSparks.
    /// </summary>
    public class League : StorageHelpers.IDictionaryStored
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MELROREN.GameSparks.League"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public League(GSData data)
        {
            // A null payload throws. A payload that only lacks fields is logged and replaced with
            // defaults below.
            if (data == null)
            {
                throw new ArgumentException("Received 'null'.", "data");
            }

            var minimumTrophies = data.GetInt(MinimumTrophiesJsonKey);
            var rewardsData = data.GetGSData(RewardsJsonKey);

            if (!minimumTrophies.HasValue)
            {
                Debug.LogErrorFormat("Can't find field '{0}' for type {1}.\nJSON:\n{2}", MinimumTrophiesJsonKey, typeof(League), data.JSON);
            }

            if (rewardsData == null)
            {
                Debug.LogErrorFormat("Can't find field '{0}' for type {1}.\nJSON:\n{2}", RewardsJsonKey, typeof(League), data.JSON);
            }

            // A missing trophy threshold becomes 0. After the sort in Tournament, such a league is
            // placed first.
            MinimumTrophies = minimumTrophies.HasValue ? minimumTrophies.Value : 0;
            // Rewards is never left null after this constructor, so the summing properties below
            // can run on it.
            Rewards = rewardsData != null ? GSDataToRewards(rewardsData) : new List<Reward>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="League"/> class. Use
        /// when deserializing this model from storage.
        /// </summary>
        public League()
        {

        }
            

        /// <summary>
        /// Gets the index of this league in the parent tournament.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; private set; }

        /// <summary>
        /// Gets the trophy count required for this league.
        /// </summary>
        /// <value>The minimum trophies.</value>
        public int MinimumTrophies { get; private set; }

        /// <summary>
        /// Gets the rewards for this League.
        /// </summary>
        /// <value>The rewards.</value>
        public List<Reward> Rewards { get; private set; }

        /// <summary>
        /// Gets the amount of diamonds rewarded for this <see cref="MELROREN.GameSparks.League"/>.
        /// </summary>
        public int DiamondReward
        {
            get
            { 
                // This sums the amounts of every DiamondReward entry and gives 0 when there are
                // none. For example, entries of 5 and 10 give 15.
                return Rewards.FoldIf(0,                                               //  n = 0
                    (reward, sum) => sum + (reward as DiamondReward).Amount,            //  nextElement + sum
                    reward => reward is DiamondReward);                                 //  filter by DiamondReward
            }
        }

        /// <summary>
        /// Gets the amount of coins rewarded for this <see cref="MELROREN.GameSparks.League"/>.
        /// </summary>
        public int CoinReward
        {
            get
            {
                // This is the same fold as for diamonds, applied to CoinReward entries.
                return Rewards.FoldIf(0,
                    (reward, sum) => sum + (reward as CoinReward).Amount,
                    reward => reward is CoinReward);
            }
        }

        /// <summary>
        /// Gets the list of card pack rewards included in this <see cref="MELROREN.GameSparks.League"/>.
        /// </summary>
        public List<CardPackReward> CardPackRewards
        {
            get
            {
                // This returns a new list on each read, so adding to it does not change Rewards.
                return Rewards.MapIf((reward) => reward as CardPackReward,
                    reward => reward is CardPackReward);
            }
        }

        /// <summary>
        /// Converts the GameSparks response data to list of <see cref="Reward"/>.
        /// </summary>
        /// <returns>The reward list.</returns>
        /// <param name="rewardData">Reward data.</param>
        internal static List<Reward> GSDataToRewards(GSData rewardData)
        {
            var rewardList = new List<Reward>();
            // Each reward kind is optional. An absent key adds nothing to the list.
            var diamonds = rewardData.GetInt(DiamondsJsonKey);
            var coins = rewardData.GetInt(CoinsJsonKey);
            var pack = rewardData.GetString(PackJsonKey);
            var cards = rewardData.GetGSData(CardsJsonKey);

            if (diamonds.HasValue)
            {
                rewardList.Add(new DiamondReward(diamonds.Value));
            }

            if (coins.HasValue)
            {
                rewardList.Add(new CoinReward(coins.Value));
            }

            if (!string.IsNullOrEmpty(pack))
            {
                CardPackType type;
                // A pack name that does not parse as a CardPackType is dropped without a log
                // entry.
                var valid = Parser.EnumParse(pack, out type);
                if (valid)
                {
                    rewardList.Add(new CardPackReward(type, CardFoundSource.Tournament));
                }
            }

            if (cards != null)
            {
                foreach (var aCard in cards.BaseData)
                {
                    var cardNames = CardProperties.AllCardNames;
                    var cardName = aCard.Key;
                    // The JSON key itself is the card name and its value is the quantity. Names
                    // not in CardProperties.AllCardNames are skipped.
                    var cardQuantity = cards.GetInt(cardName);

                    if (cardQuantity.HasValue && cardNames.Contains(cardName))
                    {
                        rewardList.Add(new CardReward(cardName, CardFoundSource.Tournament, cardQuantity.Value));
                    }
                }
            }

            return rewardList;
        }

        #region IDictionaryStored implementation

        public void Deserialize(Dictionary<string, object> storage)
        {
            // Index is persisted here even though the server payload never holds it. The payload
            // constructor leaves it for Tournament to set through SetIndex.
            Index = StorageHelpers.DictionaryField.Get(storage, 0, KeyIndex); 
            MinimumTrophies = StorageHelpers.DictionaryField.Get(storage, 0, KeyMinimumTrophies);
            Rewards = Reward.DeserializeRewardsList(storage, KeyRewards);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();

            StorageHelpers.DictionaryField.Set(storage, KeyIndex, Index);
            StorageHelpers.DictionaryField.Set(storage, KeyMinimumTrophies, MinimumTrophies);
            StorageHelpers.DictionaryField.Set(storage, KeyRewards, Reward.SerializeRewardsList(Rewards));

            return storage;
        }

        #endregion

        /// <summary>
        /// Sets the index.
        /// </summary>
        /// <param name="index">Index.</param>
        public void SetIndex(int index)
        {
            // This is called by Tournament after it sorts the leagues, so Index is the league's
            // position in ascending trophy order.
            Index = index;
        }

        /// <summary>
        /// Json keys
        /// </summary>
        private const string MinimumTrophiesJsonKey = "MinTrophies";
        /// <summary>
        /// These keys name fields in the GameSparks payload.
        /// </summary>
        private const string RewardsJsonKey = "Rewards";
        private const string DiamondsJsonKey = "Diamonds";
        private const string CoinsJsonKey = "Coins";
        private const string PackJsonKey = "Pack";
        private const string CardsJsonKey = "Cards";

        /// <summary>
        /// Dictionary keys
        /// </summary>
        private const string KeyIndex = "Index";
        /// <summary>
        /// These keys name entries in local storage. Renaming one makes previously saved data
        /// unreadable.
        /// </summary>
        private const string KeyMinimumTrophies = "MinimumTrophies";
        private const string KeyRewards = "Rewards";
    }
}
