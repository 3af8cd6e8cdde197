/*
 * Reads the "cardRequest" settings: how long a request lives, the minimum gap between requests,
 * and per-rarity caps and rewards. Each per-rarity method builds a four-entry list in Common,
 * Rare, Epic, Legendary order and indexes it with the rarity's integer value. A value outside that
 * range logs an error and returns -1.
 */
using System.Collections.Generic;
using System;

namespace MELROREN.Properties
{
    public class CardRequestProperties : BaseProperties
    {
        public CardRequestProperties () : base ("cardRequest")
        {
        }

        /// <summary>
        /// Converts the stored second count; the fallback of 300 seconds is five minutes.
        /// </summary>
        public TimeSpan TimeToLive
        {
            get
            {
                return TimeSpan.FromSeconds(TimeToLiveSeconds);
            }
        }

        private long TimeToLiveSeconds
        {
            get
            {
                return this.GetProperty<long>("timeToLiveSeconds", 300);
            }
        }
        
        /// <summary>
        /// Also stored in seconds, with a fallback of 300 seconds.
        /// </summary>
        public TimeSpan MinTimeBetweenRequests
        {
            get
            {
                return TimeSpan.FromSeconds(MinTimeBetweenRequestsSeconds);
            }
        }

        private long MinTimeBetweenRequestsSeconds
        {
            get
            {
                return this.GetProperty<long>("minTimeBetweenRequests", 300);
            }
        }

        /// <summary>
        /// Epic casts to 2 and reads "maxRequestsForEpic". A rarity cast from any other integer
        /// fails the range check.
        /// </summary>
        public int MaxRequestForRarity(CardProperties.CardRarity rarity)
        {
            List<int> list = MaxRequestsForRarities;
            int index = (int) rarity;
            if (index < 0 || index >= list.Count)
            {
                UnityEngine.Debug.LogErrorFormat ("Can't get maxRequestsForRarity for rarity {0} of {1}", rarity, BaseKey);
                return -1;
            }
            return list [index];
        }

        private List<int> MaxRequestsForRarities
        {
            get
            {
                // The order of these entries must match CardRarity's numeric values, or a rarity
                // would read another rarity's cap.
                List<int> list = new List<int>();
                list.Add(this.GetProperty<int>("maxRequestsForCommon", 0));
                list.Add(this.GetProperty<int>("maxRequestsForRare", 0));
                list.Add(this.GetProperty<int>("maxRequestsForEpic", 0));
                list.Add(this.GetProperty<int>("maxRequestsForLegendary", 0));
                return list;
            }
        }

        /// <summary>
        /// Same indexing as MaxRequestForRarity, over the donate caps.
        /// </summary>
        public int MaxDonateForRarity(CardProperties.CardRarity rarity)
        {
            List<int> list = MaxDonateForRarities;
            int index = (int) rarity;
            if (index < 0 || index >= list.Count)
            {
                UnityEngine.Debug.LogErrorFormat ("Can't get maxDonateForRarity for rarity {0} of {1}", rarity, BaseKey);
                return -1;
            }
            return list [index];
        }

        private List<int> MaxDonateForRarities
        {
            get
            {
                List<int> list = new List<int>();
                list.Add(this.GetProperty<int>("maxDonateForCommon", 0));
                list.Add(this.GetProperty<int>("maxDonateForRare", 0));
                list.Add(this.GetProperty<int>("maxDonateForEpic", 0));
                list.Add(this.GetProperty<int>("maxDonateForLegendary", 0));
                return list;
            }
        }

        /// <summary>
        /// Same indexing, over the reward paid for donating a card of each rarity.
        /// </summary>
        public int RewardForRarity(CardProperties.CardRarity rarity)
        {
            List<int> list = RewardForRarities;
            int index = (int) rarity;
            if (index < 0 || index >= list.Count)
            {
                UnityEngine.Debug.LogErrorFormat ("Can't get maxDonateForRarity for rarity {0} of {1}", rarity, BaseKey);
                return -1;
            }
            return list [index];
        }

        private List<int> RewardForRarities
        {
            get
            {
                List<int> list = new List<int>();
                list.Add(this.GetProperty<int>("donateRewardForCommon", 0));
                list.Add(this.GetProperty<int>("donateRewardForRare", 0));
                list.Add(this.GetProperty<int>("donateRewardForEpic", 0));
                list.Add(this.GetProperty<int>("donateRewardForLegendary", 0));
                return list;
            }
        }
    }
}
