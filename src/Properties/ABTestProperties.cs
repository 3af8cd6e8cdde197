namespace MELROREN.Properties {
	/// <summary>
	/// Values that differ between split-test groups.
	/// </summary>
	public class ABTestProperties : BaseProperties {
		public ABTestProperties () : base ("abTest") { }

		public int CardPackDiscountPlayerLevel
		{
			get
			{
				return this.GetProperty<int>("cardPackDiscountPlayerLevel", 1);
			}
		}

		/// <summary>
		/// Hours the level-up card pack discount lasts; 0 keeps it until the first discounted
		/// purchase.
		/// </summary>
		public float CardPackDiscountDurationHours
		{
			get
			{
				return this.GetProperty<float>("cardPackDiscountDurationHours", 0f);
			}
		}
	}
}
