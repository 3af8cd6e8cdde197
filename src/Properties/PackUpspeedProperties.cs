/*
 * Reads the pack-opening upspeed interval in hours, which falls back to zero.
 */
namespace MELROREN.Properties
{
	public class PackUpspeedProperties : BaseProperties
	{
		public PackUpspeedProperties () : base ("packOpeningUpspeed") { }

		public float IntervalHours
		{
			get
			{
				return this.GetProperty<float>("intervalHours", 0f);
			}
		}
	}
}
