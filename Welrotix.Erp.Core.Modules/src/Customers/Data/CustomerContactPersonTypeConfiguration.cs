/*
 * Maps customer contact persons through the shared contact-person configuration, changing only the
 * source to the V_DERP_CUSTCONTACTPERSONS view.
 */
using Welrotix.Erp.Core.Modules.Contacts.Data;
using Welrotix.Erp.Core.Modules.Customers.Entities;

namespace Welrotix.Erp.Core.Modules.Customers.Data
{
    public class CustomerContactPersonTypeConfiguration : ContactPersonTypeConfiguration<CustomerContactPerson>
    {
        public CustomerContactPersonTypeConfiguration()
        {
            ToTable("V_DERP_CUSTCONTACTPERSONS");
        }
    }
}
