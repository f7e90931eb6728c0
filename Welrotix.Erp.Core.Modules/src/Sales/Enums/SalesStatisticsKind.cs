namespace Welrotix.Erp.Core.Modules.Sales.Enums
{
	public enum SalesStatisticsKind
	{
		/// <summary>
		/// The values start at 13, so the kinds do not begin at zero.
		/// </summary>
		CurrentDay = 13,
		CurrentMonth = 14,
		CurrentYear = 15
 }
}
