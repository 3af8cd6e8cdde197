/*
 * Describes a reward of one card pack with a pack type and a found-in source, saved to and
 * restored from a string-keyed dictionary. Apply builds the pack through CreatePack and then hands
 * it to the card pack controller to open at once. CreatePack keeps the first pack it builds, so a
 * pack built earlier, for example to show its contents, is the same one Apply opens.
 */
using System.Collections.Generic;
using MELROREN.CardPacks;
using MELROREN.Controller;
using StorageHelpers;

namespace MELROREN.Model
{
    public class CardPackReward : Reward
    {
        const string PackTypeKey = "PackType";
        const string CreatedPackKey = "CreatedPack";
        const string FoundInKey = "FoundIn";

        public CardPackReward()
        {
        }

        public CardPackReward(CardPackType type, CardFoundSource foundIn)
        {
            PackType = type;
            FoundIn = foundIn;
        }

        public CardPackType PackType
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
                return RewardType.CardPack;
            }
        }

        /// <summary>
        /// SerializeTo never writes this, so after Deserialize it is null and the next CreatePack
        /// builds a fresh pack from PackType and FoundIn.
        /// </summary>
        public CardPack CreatedPack { get; private set; }

        /// <summary>
        /// Packs granted: one reward is always one pack (a payload with several packs gives
        /// several rewards).
        /// </summary>
        public int Amount
        {
            get { return 1; }
        }

        #region implemented abstract members of Reward

        public override void Apply()
        {
            CreatePack();
            RootController.Instance.CardPackController.OpenPackImmediately(CreatedPack);
        }

        public override void Deserialize(Dictionary<string, object> storage)
        {
            // Bronze and Unknown are the fallbacks passed for the type and source keys; both enums
            // are stored as ints.
            PackType = (CardPackType)DictionaryField.Get(storage, (int)CardPackType.Bronze, PackTypeKey);
            FoundIn = (CardFoundSource)DictionaryField.Get(storage, (int)CardFoundSource.Unknown, FoundInKey);
        }

        protected override void SerializeTo(Dictionary<string, object> storage)
        {
            DictionaryField.Set(storage, PackTypeKey, (int)PackType);
            DictionaryField.Set(storage, FoundInKey, (int)FoundIn);
        }

        #endregion

        public void CreatePack()
        {
            // The null check turns repeated calls into no-ops, so the pack's contents are fixed
            // once it is built.
            if (CreatedPack == null)
            {
                var rarity = CardPack.DetermineFromBattleground(PackType);
                CreatedPack = CardPackRootController.CreateCardPackFromAllBattlegroundsUpTill(PackType, rarity, -1, FoundIn);
            } 
        }

        public override string ToString()
        {
            return string.Format("{0} Pack", PackType);
        }
    }
}
