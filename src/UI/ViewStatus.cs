namespace MELROREN.UI
{
	/// <summary>
	/// Where a view is in its show/hide cycle. A view starts Hidden; Showing and Hiding are the
	/// steps between Hidden and Shown.
	/// </summary>
	public enum ViewStatus
	{
		Hidden,
		Showing,
		Shown,
		Hiding
	}
}
