using System.Collections.Generic;
using IXBERO.Storage;
using UnityEngine;

namespace MELROREN.IAP
{
    /// <summary>
    /// The store orders paid on this device. IAPManager records an order as soon as the store
    /// reports it paid, and it is marked consumed once its product has been given, so an order the
    /// game could not give (the app stopped in between) is given at the next start. Kept in
    /// PlayerPrefs, apart from the game's save, so a cloud save or a new game does not lose it.
    /// </summary>
    public static class IAPPurchaseDatabase
    {
        private const string PlayerPrefsKey = "IAPPurchaseDatabase";
        private const string EntriesKey = "Entries";

        /// <summary>
        /// One paid order.
        /// </summary>
        public class Entry
        {
            private const string OrderIdKey = "OrderId";
            private const string ProductIdKey = "ProductId";
            private const string ConsumedKey = "Consumed";

            public Entry(string orderId, string productId, bool consumed)
            {
                OrderId = orderId;
                ProductId = productId;
                Consumed = consumed;
            }

            public string OrderId { get; private set; }

            public string ProductId { get; private set; }

            public bool Consumed { get; private set; }

            internal static Entry FromStorage(Dictionary<string, object> storage)
            {
                return new Entry(StorageHelpers.DictionaryField.Get(storage, string.Empty, OrderIdKey),
                    StorageHelpers.DictionaryField.Get(storage, string.Empty, ProductIdKey),
                    StorageHelpers.DictionaryField.Get(storage, false, ConsumedKey));
            }

            internal Dictionary<string, object> ToStorage()
            {
                var storage = new Dictionary<string, object>();
                StorageHelpers.DictionaryField.Set(storage, OrderIdKey, OrderId);
                StorageHelpers.DictionaryField.Set(storage, ProductIdKey, ProductId);
                StorageHelpers.DictionaryField.Set(storage, ConsumedKey, Consumed);
                return storage;
            }

            internal void MarkConsumed()
            {
                Consumed = true;
            }
        }

        /// <summary>
        /// Every recorded order, oldest first. The list is a copy, so orders can be marked while it
        /// is walked.
        /// </summary>
        public static IEnumerable<Entry> GetAllEntries()
        {
            return Load();
        }

        /// <summary>
        /// Records a paid order, not consumed yet. An order already recorded is left as it is, so a
        /// store that reports an order twice cannot make it be given twice.
        /// </summary>
        public static void AddPurchase(string orderId, string productId)
        {
            List<Entry> entries = Load();
            if (entries.Exists(entry => entry.OrderId == orderId))
            {
                Debug.LogWarningFormat("[IAPPurchaseDatabase] Order {0} is already recorded.", orderId);
                return;
            }
            entries.Add(new Entry(orderId, productId, false));
            Save(entries);
        }

        public static void MarkPurchaseAsConsumed(string orderId)
        {
            List<Entry> entries = Load();
            Entry found = entries.Find(entry => entry.OrderId == orderId);
            if (found == null)
            {
                Debug.LogErrorFormat("[IAPPurchaseDatabase] No recorded order '{0}' to mark as consumed.", orderId);
                return;
            }
            found.MarkConsumed();
            Save(entries);
        }

        private static List<Entry> Load()
        {
            Dictionary<string, object> storage = Storage.StringToDict(PlayerPrefs.GetString(PlayerPrefsKey, string.Empty));
            var entries = new List<Entry>();
            if (storage == null)
            {
                return entries;
            }
            foreach (object stored in StorageHelpers.DictionaryField.Get(storage, new List<object>(), EntriesKey))
            {
                var entryStorage = stored as Dictionary<string, object>;
                if (entryStorage != null)
                {
                    entries.Add(Entry.FromStorage(entryStorage));
                }
            }
            return entries;
        }

        private static void Save(List<Entry> entries)
        {
            var stored = new List<object>();
            foreach (Entry entry in entries)
            {
                stored.Add(entry.ToStorage());
            }
            var storage = new Dictionary<string, object>();
            StorageHelpers.DictionaryField.Set(storage, EntriesKey, stored);
            PlayerPrefs.SetString(PlayerPrefsKey, Storage.DictToString(storage));
            PlayerPrefs.Save();
        }
    }
}
