/*
 * Reads the PvP entry cost in coins and the trophy counts for a defeat and a victory under "pvp",
 * each falling back to 1.
 */
namespace MELROREN.Properties {
	public class PvpProperties : BaseProperties {
		public PvpProperties () : base ("pvp") { }

		public int EntryCostCoins
		{
			get
			{
				return this.GetProperty<int>("entryCostCoins", 1);
			}
		}

		public int DefeatTrophyCount
		{
			get {
				return this.GetProperty<int>("defeatTrophyCount", 1);
			}
		}

		public int VictoryTrophyCount
		{
			get {
				return this.GetProperty<int>("victoryTrophyCount", 1);
			}
		}
	}
}
