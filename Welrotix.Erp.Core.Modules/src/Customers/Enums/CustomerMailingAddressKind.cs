
namespace Welrotix.Erp.Core.Modules.Customers.Enums
{
	/// <summary>
	/// enum für die verschiedenen Adress-Arten von Kunden
	/// </summary>
	public enum CustomerMailingAddressKind
	{
		/// <summary>
		/// Values are powers of two, so an address can be flagged as several kinds at once; 1 | 2
		/// gives 3 for invoice and delivery.
		/// </summary>
		InvoiceAddress = 1,
		DeliveryAddress = 2,
		MainAddresss = 4  
 }
}
