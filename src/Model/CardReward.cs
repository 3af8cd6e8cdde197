/*
 * Describes a reward of one or more copies of a named card, together with the source it was found
 * in, stored in a string-keyed dictionary. Apply passes the name, source and count to the player
 * through the root controller.
 */
using System.Collections.Generic;
using StorageHelpers;
using MELROREN.Controller;
using MELROREN.Properties;

namespace MELROREN.Model
{
    public class CardReward : Reward
    {
        const string NameKey = "Name";
        const string AmountKey = "Amount";
        const string FoundInKey = "FoundIn";

        public CardReward()
        {
        }

        public CardReward(string name, CardFoundSource foundIn, int amount = 1)
        {
            Name = name;
            Amount = amount;
            FoundIn = foundIn;
        }

        public string Name
        {
            get;
            private set;
        }

        public int Amount
        {
            get;
            private set;
        }

        public CardFoundSource FoundIn
        {
            get;
            private set;
        }

        public override RewardType RewardType
        {
            get
            {
                return RewardType.Card;
            }
        }

        /// <summary>
        /// Builds a new CardProperties from Name on every access rather than caching one.
        /// </summary>
        public CardProperties Card
        {
            get
            {
                return new CardProperties(Name);
            }
        }

        #region implemented abstract members of Reward

        public override void Apply()
        {
            // Amount is passed through unchanged; a reward built without an amount gives one copy
            // through the constructor's default.
            RootController.Instance.Player.AddCard(Name, FoundIn, Amount);
        }

        public override void Deserialize(Dictionary<string, object> storage)
        {
            Name = DictionaryField.Get(storage, string.Empty, NameKey);
            // The fallback passed for Amount is 0, unlike the constructor's default of 1.
            Amount = DictionaryField.Get(storage, 0, AmountKey);
            FoundIn = (CardFoundSource) DictionaryField.Get(storage, (int)CardFoundSource.Unknown, FoundInKey);
        }

        protected override void SerializeTo(Dictionary<string, object> storage)
        {
            DictionaryField.Set(storage, NameKey, Name);
            DictionaryField.Set(storage, AmountKey, Amount);
            DictionaryField.Set(storage, FoundInKey, (int)FoundIn);
        }

        #endregion

        public override string ToString()
        {
            // The arguments appear in swapped order: Name "Archer" with Amount 2 prints "Card (2x
            // Archer)".
            return string.Format("Card ({1}x {0})", Name, Amount);
        }
    }
}
