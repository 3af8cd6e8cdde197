/*
 * Exposes the PvP chest reward settings read through GetProperty under the "pvpReward" key:
 * chances per pack tier and card rarity, min and max diamonds and coins, and three int lists
 * reachable only through the index-checked getters below. The chest cost getter clamps indexes
 * past the end to the last entry, while the card and pack count getters wrap any index around
 * their list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELROREN.Properties
{
	public class PvpRewardProperties : BaseProperties
	{
		/// <summary>
		/// Each read of these list properties calls GetProperty again; they stay private so callers
		/// go through the getters below.
		/// </summary>
		private List<int> ChestCost
		{
			get { return this.GetProperty("chestCost", new List<int>()); }
		}

		private List<int> NumberOfCards
		{
			get { return this.GetProperty("numberOfCards", new List<int>()); }
		}

		private List<int> NumberOfPacks
		{
			get { return this.GetProperty("numberOfPacks", new List<int>()); }
		}

		public PvpRewardProperties() : base("pvpReward")
		{

		}

		public float BronzePackChance
		{
			get { return this.GetProperty("bronzePackChance", 0f); }
		}

		public float SilverPackChance
		{
			get { return this.GetProperty("silverPackChance", 0f); }
		}

		public float GoldPackChance
		{
			get { return this.GetProperty("goldPackChance", 0f); }
		}

		public float PlatinumPackChance
		{
			get { return this.GetProperty("platinumPackChance", 0f); }
		}

		public float TitaniumPackChance
		{
			get { return this.GetProperty("titaniumPackChance", 0f); }
		}

		public float CommonCardChance
		{
			get { return this.GetProperty("commonCardChance", 0f); }
		}

		public float RareCardChance
		{
			get { return this.GetProperty("rareCardChance", 0f); }
		}

		public float EpicCardChance
		{
			get { return this.GetProperty("epicCardChance", 0f); }
		}

		public float LegendaryCardChance
		{
			get { return this.GetProperty("legendaryCardChance", 0f); }
		}

		public int MinDiamonds
		{
			get { return this.GetProperty("minDiamonds", 0); }
		}

		public int MaxDiamonds
		{
			get { return this.GetProperty("maxDiamonds", 0); }
		}

		public int MinCoins
		{
			get { return this.GetProperty("minCoins", 0); }
		}

		public int MaxCoins
		{
			get { return this.GetProperty("maxCoins", 0); }
		}

		/// <summary>
		/// Negative counts log an error and cost 0; counts beyond the list reuse the last cost,
		/// e.g. with costs [10, 20, 50] and openedBefore 5 the index clamps to 2 and returns 50.
		/// </summary>
		public int GetChestOpenCost(int openedBefore)
		{
			if (openedBefore < 0)
			{
				Debug.LogErrorFormat("openedBefore has an invalid value: {0}", openedBefore);
				return 0;
			}
			List<int> chestCostList = ChestCost;

			if (openedBefore >= chestCostList.Count)
			{
				Debug.LogErrorFormat("The number of opened chests ({0}) is larger than the array defined in the " +
					"properties ({1}). Returning the last value from properties.", openedBefore, chestCostList.Count);
				openedBefore = chestCostList.Count - 1;
			}

			return chestCostList[openedBefore];
		}

		public int GetNumberOfCards(int index)
		{
			int listLength = NumberOfCards.Count;

			if (listLength == 0)
			{
				Debug.LogError("The 'numberOfCards' list is empty.");
				return 0;
			}

			// The C# remainder keeps the dividend's sign, so with 3 entries index 7 becomes 1 and
			// index -4 becomes -1, which the next step shifts to 2.
			index %= listLength;
			if (index < 0)
			{
				index += listLength;
			}

			return NumberOfCards[index];
		}

		public int GetNumberOfPacks(int index)
		{
			int listLength = NumberOfPacks.Count;

			if (listLength == 0)
			{
				Debug.LogError("The 'numberOfPacks' list is empty.");
				return 0;
			}

			index %= listLength;
			if (index < 0)
			{
				index += listLength;
			}

			return NumberOfPacks[index];
		}
	}
}
