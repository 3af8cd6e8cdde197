/*
 * Defines the common base for rewards and the dictionary round trip that turns stored data back
 * into the right reward subclass. Serialize writes the subclass's RewardType under the Type key
 * and then lets the subclass add its own fields. FromStorage reads that key, builds an empty
 * instance of the matching subclass and has it read its fields. The list helpers apply this to
 * each entry of a list stored under one key.
 */
using System.Collections.Generic;
using MELROREN.ExtensionMethods;
using StorageHelpers;

namespace MELROREN.Model
{
    public abstract class Reward : IDictionaryStored
    {
        const string TypeKey = "Type";

        public abstract RewardType RewardType { get; }

        public abstract void Apply();
        public abstract void Deserialize(Dictionary<string, object> storage);
        protected abstract void SerializeTo(Dictionary<string, object> storage);

        protected Reward()
        {
        }

        public static Reward FromStorage(Dictionary<string, object> storage)
        {
            // The stored int is cast directly to RewardType and selects the subclass below.
            var type = (RewardType)DictionaryField.Get(storage, -1, TypeKey);
            
            var reward = InstanceOfReward(type);

            reward.Deserialize(storage);

            return reward;
        }

        private static Reward InstanceOfReward(RewardType type)
        {
            switch (type)
            {
                case RewardType.Coins:
                    return new CoinReward();
                case RewardType.Diamonds:
                    return new DiamondReward();
                case RewardType.CardPack:
                    return new CardPackReward();
                case RewardType.Card:
                    return new CardReward();
                default:
                    // A type with no case here returns null, so each new subclass needs its own
                    // case before it can be loaded from storage.
                    return null;
            }
        }

        public Dictionary<string, object> Serialize()
        {
            var dict = new Dictionary<string, object>();

            // This is written before SerializeTo, so a subclass that also wrote a Type key would
            // overwrite it.
            DictionaryField.Set(dict, TypeKey, (int)RewardType);

            SerializeTo(dict);

            return dict;
        }

        public static List<object> SerializeRewardsList(List<Reward> rewards)
        {
            if (rewards == null)
            {
                // A null list gives null rather than an empty list.
                return null;
            }

            return SubList<Dictionary<string, object>>.ToStorage(rewards.Map(x => x.Serialize()));
        }

        public static List<Reward> DeserializeRewardsList(Dictionary<string, object> storage, string key)
        {
            return SubList<Dictionary<string, object>>.FromStorage(SubList<object>.DeserializeOrCreateList(storage, key)).Map(x => FromStorage(x));
        }
    }
}
