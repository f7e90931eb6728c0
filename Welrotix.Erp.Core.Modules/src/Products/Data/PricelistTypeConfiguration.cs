/*
 * Maps Pricelist for Entity Framework to the database object V_DERP_PRICELISTS, with Id stored in
 * column ID and Label stored in column LABEL.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.Products.Entities;

namespace Welrotix.Erp.Core.Modules.Products.Data
{
    public class PricelistTypeConfiguration : EntityTypeConfiguration<Pricelist>
    {

        public PricelistTypeConfiguration()
        {
            ToTable("V_DERP_PRICELISTS");

            Property(e => e.Id)
                .HasColumnName("ID");
            Property(e => e.Label)
                .HasColumnName("LABEL");
        }
    }
}
