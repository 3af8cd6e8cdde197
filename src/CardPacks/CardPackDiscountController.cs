/*
 * Tracks which buyable pack types currently carry a discount, saves that state to a dictionary,
 * and raises PackDiscountChangedEvent once for each type that gains or loses a discount. Timed
 * discounts are removed one type at a time as each is bought, and all at once when
 * UpdateTimedDiscounts finds the end time has passed. One-time discounts are all removed by the
 * first discounted purchase. Purchases are seen only between Init, which subscribes to the shop,
 * and Delete, which unsubscribes.
 */
using System;
using System.Collections.Generic;
using MELROREN.Controller;
using MELROREN.IAP;
using MELROREN.UI.Shop;
using UnityEngine;

namespace MELROREN.CardPacks
{
    public class CardPackDiscountController : IController
    {
        const string IndividualDiscountsKey = "IndividualDiscounts";
        const string DiscountEndTimeKey = "DiscountEndTime";
        const string DiscountsEnabledKey = "DiscountsEnabled";
        const string DiscountsAreTimedKey = "DiscountsAreTimed";

        /// <summary>
        /// True in timed mode, where buying a discounted type removes only that type; false makes
        /// any discounted purchase clear all types.
        /// </summary>
        bool _individualDiscounts;
        /// <summary>
        /// MaxValue means no expiry; UpdateTimedDiscounts never clears anything at this value.
        /// </summary>
        DateTime _discountEndTime = DateTime.MaxValue;
        bool _discountsAreTimed;

        HashSet<CardPackType> _discountsEnabled = new HashSet<CardPackType>();
        /// <summary>
        /// Snapshot of the last announced set. OnDiscountsChanged compares against it so that
        /// events fire only for types whose state changed.
        /// </summary>
        HashSet<CardPackType> _previousDiscountsEnabled = new HashSet<CardPackType>();

        ShopController _shop;
        public CardPackDiscountController(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public event PackDiscountChangedHandler PackDiscountChangedEvent;
        void FirePackDiscountChangedEvent(CardPackType packType)
        {
            if (PackDiscountChangedEvent != null)
            {
                PackDiscountChangedEvent(packType);
            }
        }

        public bool DiscountsAreAvailable
        {
            get { return _discountsEnabled.Count != 0; }
        }

        public bool Initialized { get; private set; }

        public bool DiscountsAreTimed
        {
            get { return _discountsAreTimed; }
        }

        public DateTime DiscountEndTime
        {
            get { return _discountEndTime; }
        }

        public void Delete()
        {
            if (_shop != null)
            {
                _shop.ProductBoughtEvent -= OnShopItemBought;
            }
        }

        public void Init(ShopController shop)
        {
            Initialized = true;
            _shop = shop;
            _shop.ProductBoughtEvent += OnShopItemBought;
        }

        void Deserialize(Dictionary<string, object> storage)
        {
            _individualDiscounts = StorageHelpers.DictionaryField.Get(storage, false, IndividualDiscountsKey);
            // Stored as ticks and rebuilt as UTC, so it compares correctly with DateTime.UtcNow in
            // UpdateTimedDiscounts; a missing entry gives MaxValue.
            _discountEndTime = new DateTime(StorageHelpers.DictionaryField.Get(
                storage, DateTime.MaxValue.Ticks, DiscountEndTimeKey), DateTimeKind.Utc);
            _discountsAreTimed = StorageHelpers.DictionaryField.Get(storage, false, DiscountsAreTimedKey);

            var previousEnabledTypes = StorageHelpers.SubList<int>.DeserializeOrCreateList(storage, DiscountsEnabledKey);
            var enabledTypesCollection = previousEnabledTypes.ConvertAll<CardPackType>(x => (CardPackType)x);
            _discountsEnabled = new HashSet<CardPackType>(enabledTypesCollection);
            // The snapshot starts equal to the loaded set, so loading itself announces no changes.
            _previousDiscountsEnabled = new HashSet<CardPackType>(_discountsEnabled);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, IndividualDiscountsKey, _individualDiscounts);
            StorageHelpers.DictionaryField.Set(storage, DiscountEndTimeKey, _discountEndTime.Ticks);
            StorageHelpers.DictionaryField.Set(storage, DiscountsAreTimedKey, _discountsAreTimed);

            var enabledTypesCollection = new List<CardPackType>(_discountsEnabled);
            var enabledTypesStored = enabledTypesCollection.ConvertAll(x => (int)x);
            // Pack types are saved as their integer enum values and cast back to the enum on load.
            StorageHelpers.DictionaryField.Set(storage, DiscountsEnabledKey,  StorageHelpers.SubList<int>.ToStorage(enabledTypesStored));
            return storage;
        }

        public void EnableTimedDiscounts(float durationHours)
        {
            _discountsEnabled.Clear();
            foreach (var packType in CardPack.BuyablePacks)
            {
                _discountsEnabled.Add(packType);
            }
            // For example, 1.5 hours ends the discounts 90 minutes from now.
            _discountEndTime = DateTime.UtcNow + TimeSpan.FromHours(durationHours);
            _individualDiscounts = true;
            _discountsAreTimed = true;
            OnDiscountsChanged();
        }

        public void EnableOneTimeDiscounts()
        {
            _discountsEnabled.Clear();
            foreach (var packType in CardPack.BuyablePacks)
            {
                _discountsEnabled.Add(packType);
            }
            _discountEndTime = DateTime.MaxValue;
            _individualDiscounts = false;
            _discountsAreTimed = false;
            OnDiscountsChanged();
        }

        public void DisableCardPackDiscounts()
        {
            _discountsEnabled.Clear();
            OnDiscountsChanged();
        }

        /// <summary>
        /// Returns the fraction taken off the price, or 0 for a type without a discount.
        /// </summary>
        public float GetDiscount(CardPackType packType)
        {
            // Cardpack discounts are 50%

            return HasDiscount(packType) ? 0.5f : 0;
        }

        public bool HasDiscount(CardPackType packType)
        {
            return _discountsEnabled.Contains(packType);
        }

        /// <summary>
        /// Expiry takes effect only when this method is called; after clearing, later calls find an
        /// empty set and fire no events.
        /// </summary>
        public void UpdateTimedDiscounts()
        {
            if (DateTime.UtcNow >= _discountEndTime)
            {
                _discountsEnabled.Clear();
                OnDiscountsChanged();
            }
        }

        /// <summary>
        /// Fires first for types that were removed, then for types that were added, then replaces
        /// the snapshot with a fresh copy so later edits to _discountsEnabled do not change it.
        /// </summary>
        void OnDiscountsChanged()
        {
            foreach (var pack in _previousDiscountsEnabled)
            {
                if (!_discountsEnabled.Contains(pack))
                {
                    FirePackDiscountChangedEvent(pack);
                }
            }

            foreach (var pack in _discountsEnabled)
            {
                if (!_previousDiscountsEnabled.Contains(pack))
                {
                    FirePackDiscountChangedEvent(pack);
                }
            }

            _previousDiscountsEnabled = new HashSet<CardPackType>(_discountsEnabled);
        }

        void OnShopItemBought(ShopItem item)
        {
            var cardPackItem = item as CardPackShopItem;
            // Only purchases of card packs whose type is currently discounted change anything;
            // other items and full-price packs are ignored.
            if (cardPackItem != null && _discountsEnabled.Contains(cardPackItem.CardPackType))
            {
                if (_individualDiscounts)
                {
                    _discountsEnabled.Remove(cardPackItem.CardPackType);
                }
                else
                {
                    _discountsEnabled.Clear();
                }
                OnDiscountsChanged();
            }
        }

        enum DiscountType
        {
            Individual,
            Global
        }

        public delegate void PackDiscountChangedHandler(CardPackType packType);
    }
}
