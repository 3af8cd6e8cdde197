namespace MELROREN.Properties {
	/// <summary>
	/// The campaign's shape: how many territories, the checkpoints in each, and the share of a
	/// checkpoint's coin reward a goody gives.
	/// </summary>
	public class CampaignProperties : BaseProperties {
		public CampaignProperties () : base ("campaign") { }

		public int TerritoryCount
		{
			get
			{
				return this.GetProperty<int>("territoryCount", 0);
			}
		}

		/// <summary>
		/// The territory index is 0-based; a territory past the list has no checkpoints.
		/// </summary>
		public int GetCheckpointCountInTerritory (int territoryIndex)
		{
			var counts = this.GetProperty<System.Collections.Generic.List<int>>("checkpointCount", null);
			if (counts == null || territoryIndex < 0 || territoryIndex >= counts.Count)
			{
				return 0;
			}
			return counts[territoryIndex];
		}

		public float GoodyCoinMinPercentage
		{
			get
			{
				return this.GetProperty<float>("goodyCoinMinPercentage", 0f);
			}
		}

		public float GoodyCoinMaxPercentage
		{
			get
			{
				return this.GetProperty<float>("goodyCoinMaxPercentage", 0f);
			}
		}
	}
}
