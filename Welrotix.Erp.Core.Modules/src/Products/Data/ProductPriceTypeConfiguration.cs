/*
 * Maps ProductPrice for Entity Framework to V_DERP_PRODUCTPRICES, with one upper-case column per
 * property. The nullability of each property comes from the entity's types, not from this mapping.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.Products.Entities;

namespace Welrotix.Erp.Core.Modules.Products.Data
{
    public class ProductPriceTypeConfiguration : EntityTypeConfiguration<ProductPrice>
    {
        public ProductPriceTypeConfiguration()
        {
            ToTable("V_DERP_PRODUCTPRICES");

            Property(e => e.Id)
                .HasColumnName("ID");
            Property(e => e.ProductId)
                .HasColumnName("PRODUCTID");
            // CustomerId is int? on the entity, so a NULL in CUSTOMERID loads as null. ProductId
            // and PriceListId are plain ints and need values.
            Property(e => e.CustomerId)
                .HasColumnName("CUSTOMERID");
            Property(e => e.PriceListId)
                .HasColumnName("PRICELISTID");
            Property(e => e.Amount)
                .HasColumnName("AMOUNT");
            Property(e => e.Price)
                .HasColumnName("PRICE");
            Property(e => e.Wage)
                .HasColumnName("WAGE");
        }
    }
}
