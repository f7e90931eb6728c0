/*
 * Maps ProductCategory for Entity Framework to V_DERP_PRODUCTCATEGORIES. Label is read from the
 * CATEGORY column, because that object has no LABEL column.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.Products.Entities;

namespace Welrotix.Erp.Core.Modules.Products.Data
{
    public class ProductCategoryTypeConfiguration : EntityTypeConfiguration<ProductCategory>
    {
      
        public ProductCategoryTypeConfiguration()
        {
            ToTable("V_DERP_PRODUCTCATEGORIES");

            Property(e => e.Id)
                .HasColumnName("ID");
            Property(e => e.Label)
                .HasColumnName("CATEGORY");
        }
    }
}
