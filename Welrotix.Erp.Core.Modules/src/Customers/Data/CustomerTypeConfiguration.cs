/*
 * Maps Customer onto the V_DERP_CUSTOMERS view, reusing the base contact mapping and adding the
 * customer-only price, condition, discount and VAT columns.
 */
using Welrotix.Erp.Core.Modules.Contacts.Data;
using Welrotix.Erp.Core.Modules.Customers.Entities;

namespace Welrotix.Erp.Core.Modules.Customers.Data
{
    public class CustomerTypeConfiguration : ContactTypeConfiguration<Customer>
    {
        public CustomerTypeConfiguration()
        {
            ToTable("V_DERP_CUSTOMERS");

            Property(e=>e.PriceListId).HasColumnName("PRICELISTID");
            Property(e=>e.DefaultPriceKind).HasColumnName("DEFAULTPRICEKIND");
            // Here the property names differ from their columns: the delivery and pay defaults
            // come from DELCONDITIONS and PAYCONDITIONS.
            Property(e => e.DefaultDeliveryCondition).HasColumnName("DELCONDITIONS");
            Property(e => e.DefaultPayCondition).HasColumnName("PAYCONDITIONS");
            Property(e => e.Discount).HasColumnName("DISCOUNT");
            Property(e => e.VatFree).HasColumnName("VATFREE");
        }
    }
}
