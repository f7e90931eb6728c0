/*
 * Maps Product for Entity Framework to V_DERP_PRODUCTS, giving each scalar property a column of
 * the same name in upper case. Prices gets no column here. Entity Framework's conventions can
 * treat it as a navigation to ProductPrice rows through their ProductId.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.Products.Entities;

namespace Welrotix.Erp.Core.Modules.Products.Data
{
    public class ProductTypeConfiguration : EntityTypeConfiguration<Product>
    {
        public ProductTypeConfiguration()
        {
            ToTable("V_DERP_PRODUCTS");

            Property(e => e.Id)
                .HasColumnName("ID");
            Property(e => e.Number)
                .HasColumnName("NUMBER");
            Property(e => e.Unit)
                .HasColumnName("UNIT");
            Property(e => e.Description)
                .HasColumnName("DESCRIPTION");
            Property(e => e.DescriptionRtf)
                .HasColumnName("DESCRIPTIONRTF");
            Property(e => e.Notes)
                .HasColumnName("NOTES");
            // Category is stored as text in CATEGORY. Nothing in this mapping ties it to
            // ProductCategory.Id.
            Property(e => e.Category)
                .HasColumnName("CATEGORY");
            Property(e => e.Weight)
                .HasColumnName("WEIGHT");
            Property(e => e.Volume)
                .HasColumnName("VOLUME");
            Property(e => e.VatCode)
                .HasColumnName("VATCODE");
            Property(e => e.DefaultPrice)
                .HasColumnName("DEFAULTPRICE");
            Property(e => e.PurchasePrice)
                .HasColumnName("PURCHASEPRICE");
            Property(e => e.StockAmount)
                .HasColumnName("STOCKAMOUNT");
            Property(e => e.StockMinimum)
                .HasColumnName("STOCKMINIMUM");
            Property(e => e.ReplacementDuration)
                .HasColumnName("REPLACEMENTDURATION");
        }
    }
}
