using System;
using MELROREN.CardPacks;

namespace MELROREN.Properties
{
    /// <summary>
    /// Settings of one card pack type, read under "cardPacks.&lt;type&gt;": its place in the shop
    /// and in battle rewards, opening and speed-up, the coins and diamonds inside, and the point
    /// budget that buys its cards by rarity. The "...At" values are lists with one entry per
    /// battleground (see GetOptionalPropertyAt).
    /// </summary>
    public class CardPackProperties : BaseProperties
    {
        public CardPackProperties(CardPackType cardPackType) : base(BaseKeyFor(cardPackType))
        {
            PackType = cardPackType;
        }

        /// <summary>
        /// "cardPacks.bronze", "cardPacks.tutorial1", …
        /// </summary>
        public static string BaseKeyFor(CardPackType cardPackType)
        {
            return "cardPacks." + cardPackType.ToString().ToLowerInvariant();
        }

        public CardPackType PackType { get; private set; }

        /// <summary>
        /// Sold in the shop only when "available" is exactly "on".
        /// </summary>
        public bool IsAvailable
        {
            get { return GetOptionalProperty<string>("available", null) == "on"; }
        }

        public long DiamondsCost
        {
            get { return GetProperty<long>("diamondsCost", 0); }
        }

        /// <summary>
        /// Weight in the draw of a battle reward; 0 for packs that are never won.
        /// </summary>
        public int RewardChance
        {
            get { return GetOptionalProperty("rewardChance", 0); }
        }

        public TimeSpan OpeningTime
        {
            get { return TimeSpan.FromHours(GetProperty("openingHours", 0f)); }
        }

        /// <summary>
        /// A free speed-up is offered once this many hours or fewer are left; 0 when the pack has
        /// none.
        /// </summary>
        public float UpspeedHours
        {
            get { return GetOptionalProperty("upspeedHours", 0f); }
        }

        public int MaxUpspeedCostDiamonds
        {
            get { return GetProperty("maxUpspeedCostDiamonds", 0); }
        }

        public int MinDiamondsReward
        {
            get { return GetOptionalProperty("minDiamonds", 0); }
        }

        public int MaxDiamondsReward
        {
            get { return GetOptionalProperty("maxDiamonds", 0); }
        }

        public int GetMinCoinsRewardAt(int battlegroundNumber)
        {
            return GetOptionalPropertyAt(battlegroundNumber, "minCoins", 0);
        }

        public int GetMaxCoinsRewardAt(int battlegroundNumber)
        {
            return GetOptionalPropertyAt(battlegroundNumber, "maxCoins", 0);
        }

        /// <summary>
        /// The points the pack spends on cards; each card costs its rarity's cost.
        /// </summary>
        public int GetPointsAt(int battlegroundNumber)
        {
            return GetOptionalPropertyAt(battlegroundNumber, "points", 0);
        }

        public int GetUniqueCardMaxAt(int battlegroundNumber)
        {
            return GetOptionalPropertyAt(battlegroundNumber, "uniqueCardMax", 0);
        }

        public int CommonCost
        {
            get { return GetProperty("commonCost", 0); }
        }

        public int RareCost
        {
            get { return GetProperty("rareCost", 0); }
        }

        public int EpicCost
        {
            get { return GetProperty("epicCost", 0); }
        }

        public int LegendaryCost
        {
            get { return GetProperty("legendaryCost", 0); }
        }

        public int CommonChance
        {
            get { return GetProperty("commonChance", 0); }
        }

        public int RareChance
        {
            get { return GetProperty("rareChance", 0); }
        }

        public int EpicChance
        {
            get { return GetProperty("epicChance", 0); }
        }

        public int LegendaryChance
        {
            get { return GetProperty("legendaryChance", 0); }
        }

        /// <summary>
        /// Copies of one card a pack may hold, per rarity.
        /// </summary>
        public int CommonMaxAmount
        {
            get { return GetProperty("commonMaxAmount", 0); }
        }

        public int RareMaxAmount
        {
            get { return GetProperty("rareMaxAmount", 0); }
        }

        public int EpicMaxAmount
        {
            get { return GetProperty("epicMaxAmount", 0); }
        }

        public int LegendaryMaxAmount
        {
            get { return GetProperty("legendaryMaxAmount", 0); }
        }
    }
}
