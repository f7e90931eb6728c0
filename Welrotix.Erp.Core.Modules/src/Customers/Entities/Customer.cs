/*
 * Customer extends Contact with nullable sales defaults, so any of them may be left unset for a
 * customer row.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Welrotix.Erp.Core.Modules.Contacts.Entities;
using Welrotix.Erp.Core.Modules.System.Enums;

namespace Welrotix.Erp.Core.Modules.Customers.Entities
{
    public class Customer : Contact
    {
        public int? PriceListId { get; set; }
        public PriceKind? DefaultPriceKind { get; set; }
        public short? DefaultPayCondition { get; set; }
        public short? DefaultDeliveryCondition { get; set; }
        public decimal? Discount { get; set; }
        /// <summary>
        /// VatFree is held as a nullable short rather than a bool.
        /// </summary>
        public short? VatFree { get; set; }
    }
}
