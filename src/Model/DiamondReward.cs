/*
 * Describes a reward of a number of diamonds. When applied it adds that number to the player's
 * diamonds. Its only stored field is the amount, kept under the Amount key beside the Type key
 * that the base class writes.
 */
using System.Collections.Generic;
using StorageHelpers;
using MELROREN.Controller;

namespace MELROREN.Model
{
    public class DiamondReward : Reward
    {
        const string AmountKey = "Amount";

        public DiamondReward()
        {
        }

        public DiamondReward(int amount)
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
                return RewardType.Diamonds;
            }
        }

        #region implemented abstract members of Reward

        public override void Apply()
        {
            RootController.Instance.Player.AddDiamonds(Amount);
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
            // Amount 20 prints "Diamonds (20)".
            return string.Format("Diamonds ({0})", Amount);
        }
    }
}
