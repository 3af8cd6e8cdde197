namespace MELROREN.UI
{
	/// <summary>
	/// The card stat the collection is sorted by. The zero value, EnergyCost, is the initial sort.
	/// </summary>
	public enum SortCriterium
	{
		EnergyCost,
		DeployTime,
		Health,
		AttackTime,
		Damage,
		DamagePerSecond
	}
}
