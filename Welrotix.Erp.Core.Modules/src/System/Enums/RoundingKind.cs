namespace Welrotix.Erp.Core.Modules.System.Enums
{
	/// <summary>
	/// Gibt an, wo der Rundungsbetrag addiert wird
	/// </summary>
	public enum RoundingKind
	{
		/// <summary>
		/// The value selects the level at which the rounding amount is added: transaction,
		/// position, or position per price kind.
		/// </summary>
		TransactionTotal = 0,
		PositionTotal = 1,
		PositionTotalPerPriceKind = 2
	}
}
