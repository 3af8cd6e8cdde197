/*
 * Describes a reward of a number of coins. When applied it adds that number to the player's coins.
 * Its only stored field is the amount, kept under the Amount key beside the Type key that the base
 * class writes.
 */
using System.Collections.Generic;
using StorageHelpers;
using MELROREN.Controller;

namespace MELROREN.Model
{
    public class CoinReward : Reward
    {
        const string AmountKey = "Amount";

        public CoinReward()
        {
        }

        public CoinReward(int amount)
        {
            Amount = amount;
        }

        public int Amount
        {
            get; 
            private set; 
        }

        public override RewardType RewardType
        {
            get
            {
                return RewardType.Coins;
            }
        }

        #region implemented abstract members of Reward

        public override void Apply()
        {
            RootController.Instance.Player.AddCoins(Amount);
        }

        public override void Deserialize(Dictionary<string, object> storage)
        {
            // 0 is passed as the fallback for the Amount key.
            Amount = DictionaryField.Get(storage, 0, AmountKey);
        }

        protected override void SerializeTo(Dictionary<string, object> storage)
        {
            DictionaryField.Set(storage, AmountKey, Amount);
        }

        #endregion

        public override string ToString()
        {
            // Amount 50 prints "Coins (50)".
            return string.Format("Coins ({0})", Amount);
        }
    }
}
