/*
 * Reuses the contact-person mapping from ContactPersonTypeConfiguration for SuitorContactPerson,
 * then maps it to V_DERP_SUITCONTACTPERSONS after the base constructor has run.
 */
using Welrotix.Erp.Core.Modules.Contacts.Data;
using Welrotix.Erp.Core.Modules.Suitors.Entities;

namespace Welrotix.Erp.Core.Modules.Suitors.Data
{
    public class SuitorContactPersonTypeConfiguration : ContactPersonTypeConfiguration<SuitorContactPerson>
    {
        public SuitorContactPersonTypeConfiguration() : base()
        {
            this.ToTable("V_DERP_SUITCONTACTPERSONS");
        }
    }
}
