
namespace Welrotix.Erp.Core.Modules.System.Enums
{
	/// <summary>
	/// Netto-Brutto-Flag
	/// </summary> 
	public enum PriceKind
	{
		/// <summary>
		/// Standard, at -1, lies outside the net and gross values 0 and 1.
		/// </summary>
		Standard = -1,		 
		Net = 0,
		Gross = 1
	}
}
