namespace MELROREN.Properties {
	/// <summary>
	/// Timing and energy rules shared by every real-time battle.
	/// </summary>
	public class BattleProperties : BaseProperties {
		public BattleProperties () : base ("battle") { }

		public float EnergyStartingValue
		{
			get
			{
				return this.GetProperty<float>("energyStartingValue", 0f);
			}
		}

		public float EnergyGainPerSecond
		{
			get
			{
				return this.GetProperty<float>("energyGainPerSecond", 0f);
			}
		}

		public float PrePlayTimeInSeconds
		{
			get
			{
				return this.GetProperty<float>("prePlayTimeInSeconds", 0f);
			}
		}

		/// <summary>
		/// Infinite when missing, so a battle without the key never times out.
		/// </summary>
		public float BattleDurationInSeconds
		{
			get
			{
				return this.GetProperty<float>("battleDurationInSeconds", float.PositiveInfinity);
			}
		}
	}
}
