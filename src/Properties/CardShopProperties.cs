/*
 * Reads the "cardShop" settings: one price per rarity, the refresh interval, a cost increase and
 * the weekday for legendary cards. GetCardCostForRarity routes a rarity to the matching price
 * getter. Every getter rereads the store on each call.
 */
using System;

namespace MELROREN.Properties
{
    public class CardShopProperties : BaseProperties
    {
        public CardShopProperties () : base ("cardShop")
        {
        }

        public int CommonCost
        {
            get
            {
                return this.GetProperty<int>("commonCost", 0);
            }
        }

        public int RareCost
        {
            get
            {
                return this.GetProperty<int>("rareCost", 0);
            }
        }

        public int EpicCost
        {
            get
            {
                return this.GetProperty<int>("epicCost", 0);
            }
        }

        public int LegendaryCost
        {
            get
            {
                return this.GetProperty<int>("legendaryCost", 0);
            }
        }

        public int NewCardsEverySeconds
        {
            get
            {
                // The fallback is one day, 86400 seconds.
                return this.GetProperty<int>("newCardsEverySeconds", (int) TimeSpan.FromDays(1).TotalSeconds);
            }
        }

        public float CostIncreaseAmount
        {
            get
            {
                return this.GetProperty<float>("costIncreaseAmount", 0.0f);
            }
        }

        /// <summary>
        /// The stored index runs Monday = 0 through Sunday = 6, unlike DayOfWeek, where Sunday is
        /// 0. A stored 2 gives Wednesday. An index outside 0 to 6 logs an error and yields Sunday.
        /// </summary>
        public DayOfWeek LegendaryDay
        {
            get
            {
                int day = this.GetProperty<int>("legendaryDay", 0);
                switch (day)
                {
                    case 0:
                        return DayOfWeek.Monday;
                    case 1:
                        return DayOfWeek.Tuesday;
                    case 2:
                        return DayOfWeek.Wednesday;
                    case 3:
                        return DayOfWeek.Thursday;
                    case 4:
                        return DayOfWeek.Friday;
                    case 5:
                        return DayOfWeek.Saturday;
                    case 6:
                        return DayOfWeek.Sunday;
                    default:
                        UnityEngine.Debug.LogErrorFormat(
                            "Found invalid day of week index in properties at {0}.{1}: {2}",
                            BaseKey, "legendaryDay", day);
                        return DayOfWeek.Sunday;
                }
            }
        }

        /// <summary>
        /// A rarity outside the four named values logs an error and costs 0.
        /// </summary>
        public int GetCardCostForRarity(CardProperties.CardRarity rarity)
        {
            switch (rarity)
            {
                case CardProperties.CardRarity.Common:
                    return CommonCost;
                case CardProperties.CardRarity.Rare:
                    return RareCost;
                case CardProperties.CardRarity.Epic:
                    return EpicCost;
                case CardProperties.CardRarity.Legendary:
                    return LegendaryCost;
                default:
                    UnityEngine.Debug.LogErrorFormat("Can't determine the cost of unknown card rarity: {0}", rarity);
                    return 0;
            }
        }
    }
}
