/*
 * Records a card pack waiting in a slot: its type and battleground numbers, whether its opening
 * timer has started, and when it becomes available. StartUnlocking sets the timer from the type's
 * opening time. IsAvailable, TimeLeft and the diamond speed-up cost are all derived from that
 * timestamp and the current UTC time. The state round-trips through Serialize and Deserialize as
 * keyed dictionary fields.
 */
using System;
using System.Collections.Generic;
using MELROREN.Controller;
using UnityEngine;
using MathCore;

namespace MELROREN.CardPacks
{
    public class CardPackPromise : StorageHelpers.IDictionaryStored
    {
        const string CardPackPromiseTypeKey = "CardPackPromiseType";
        const string FromBattlegroundKey = "FromBattleground";
        const string HighestBattlegroundKey = "HighestBattleground";
        const string AvailableTimeStampKey = "AvailableTimeStamp";
        const string OccupiedSlotKey = "OccupiedSlot";
        const string IsUnlockingKey = "IsUnlocking";
        const string SeenByPlayerKey = "SeenByPlayer";

        /// <summary>
        /// Leaves every property at its default until Deserialize fills it.
        /// </summary>
        public CardPackPromise() {}

        public CardPackPromise(CardPackType type, int fromBattleground, int highestBattlegroundNumber)
        {
            Type = type;
            FromBattleground = fromBattleground;
            HighestBattlegroundNumber = highestBattlegroundNumber;
            IsUnlocking = false;
            SeenByPlayer = false;
        }

        public CardPackType Type { get; private set; }

        public int FromBattleground { get; private set; }

        public int HighestBattlegroundNumber { get; private set; }

        public DateTime AvailableTimeStamp { get; private set; }

        public TimeSpan TimeLeft
        {
            get
            {
                // Once the timestamp has passed, this reports zero rather than a negative span;
                // asking while the pack is not unlocking is logged and also returns zero.
                if (IsAvailable)
                {
                    return TimeSpan.Zero;
                }
                if (!IsUnlocking)
                {
                    Debug.LogError("Shouldn't be asking for TimeLeft, this cardpack slot is not currently unlocking!");
                    return TimeSpan.Zero;
                }
                return AvailableTimeStamp - DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Scales the maximum cost by the share of opening time still left, rounds up, and clamps
        /// the result to 1..max. With max 60 and an 8-hour opening, 2 hours left gives 0.25 × 60 =
        /// 15, and one minute left gives 0.125, rounded up to 1. A pack not yet unlocking costs the
        /// full maximum; one already available costs 1.
        /// </summary>
        public int UpSpeedCostDiamonds
        {
            get
            {
                // Get max upspeed cost for this pack.
                int maxUpspeedCost = Properties.MaxUpspeedCostDiamonds;

                if (!IsUnlocking)
                {
                    return maxUpspeedCost;
                }

                double alpha = TimeLeft.TotalHours / Properties.OpeningTime.TotalHours;
                double costDouble = alpha * maxUpspeedCost;
                int finalCost = (int)Math.Ceiling(costDouble);

                return Numbers.Clamp(finalCost, 1, maxUpspeedCost);
            }
        }

        public bool CanUpspeed
        {
            // Speed-up is offered only while the pack is unlocking, when the controller allows it,
            // and once no more than UpspeedHours remain.
            get { return IsUnlocking && RootController.Instance.CardPackController.UpspeedPackAvailable 
                && ((AvailableTimeStamp - DateTime.UtcNow).TotalHours <= Properties.UpspeedHours); }
        }

        public int OccupiedSlotIndex { get; set; }

        public bool IsAvailable
        {
            // A pack that never started unlocking is not available, whatever its stored timestamp
            // says.
            get { return IsUnlocking && AvailableTimeStamp < DateTime.UtcNow; }
        }

        public bool IsUnlocking { get; private set; }

        public Properties.CardPackProperties Properties
        {
            // Built afresh from Type on every access, so each use of Properties creates a new
            // object.
            get { return new Properties.CardPackProperties(Type); }
        }

        public bool SeenByPlayer { get; set; }

        public void StartUnlocking()
        {
            // Unlocking begun
            IsUnlocking = true;
            // UTC here matches every later comparison against DateTime.UtcNow.
            AvailableTimeStamp = DateTime.UtcNow + Properties.OpeningTime;
        }

        public void Deserialize(Dictionary<string, object> storage)
        {
            int index = StorageHelpers.DictionaryField.Get(storage, -1, CardPackPromiseTypeKey);
            // A missing type key is logged as an error and falls back to Bronze.
            if (index == -1)
            {
                Debug.LogError("[CardPackPromise] Problem loading CardPackPromise from storage.");
                Type = CardPackType.Bronze;
            }
            else
            {
                Type = (CardPackType) index;
            }
            FromBattleground = StorageHelpers.DictionaryField.Get(storage, 0, FromBattlegroundKey);
            // Defaults to -1 when absent, the value CardPack's SetHighestBattleground treats as
            // "use the campaign's highest territory".
            HighestBattlegroundNumber = StorageHelpers.DictionaryField.Get(storage, -1, HighestBattlegroundKey);
            // ToBinary and FromBinary keep the DateTimeKind; a missing entry defaults to the
            // current time.
            AvailableTimeStamp = DateTime.FromBinary(StorageHelpers.DictionaryField.Get(storage, DateTime.UtcNow.ToBinary(), AvailableTimeStampKey));
            OccupiedSlotIndex = StorageHelpers.DictionaryField.Get(storage, 0, OccupiedSlotKey);
            IsUnlocking = StorageHelpers.DictionaryField.Get(storage, false, IsUnlockingKey);
            SeenByPlayer = StorageHelpers.DictionaryField.Get(storage, false, SeenByPlayerKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, CardPackPromiseTypeKey, (int)Type);
            StorageHelpers.DictionaryField.Set(storage, FromBattlegroundKey, FromBattleground);
            StorageHelpers.DictionaryField.Set(storage, HighestBattlegroundKey, HighestBattlegroundNumber);
            StorageHelpers.DictionaryField.Set(storage, AvailableTimeStampKey, AvailableTimeStamp.ToBinary());
            StorageHelpers.DictionaryField.Set(storage, OccupiedSlotKey, OccupiedSlotIndex);
            StorageHelpers.DictionaryField.Set(storage, IsUnlockingKey, IsUnlocking);
            StorageHelpers.DictionaryField.Set(storage, SeenByPlayerKey, SeenByPlayer);
            return storage;
        }
    }
}
