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
	}
}
