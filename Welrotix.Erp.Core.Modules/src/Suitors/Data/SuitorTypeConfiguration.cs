/*
 * Reuses the contact mapping from ContactTypeConfiguration for Suitor, then maps it to
 * V_DERP_SUITORS after the base constructor has run.
 */
using Welrotix.Erp.Core.Modules.Contacts.Data;
using Welrotix.Erp.Core.Modules.Suitors.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Welrotix.Erp.Core.Modules.Suitors.Data
{
    public class SuitorTypeConfiguration : ContactTypeConfiguration<Suitor>
    {
        public SuitorTypeConfiguration() : base()
        {
            this.ToTable("V_DERP_SUITORS");
        }
    }
}
