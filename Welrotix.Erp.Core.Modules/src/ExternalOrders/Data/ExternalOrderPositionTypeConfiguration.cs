/*
 * Maps ExternalOrderPosition for Entity Framework to the EXT_ORDERS_POSITIONS table. Each property
 * gets its column name and the parameter name EF uses when it calls the module's stored
 * procedures. Reads go against the table, while inserts, updates and deletes on SaveChanges go
 * through the three procedures named at the end.
 */
using System.Data.Entity.ModelConfiguration;

using Welrotix.Erp.Core.Modules.ExternalOrders.Entities;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.Data
{
    public class ExternalOrderPositionTypeConfiguration : EntityTypeConfiguration<ExternalOrderPosition>
    {
        public ExternalOrderPositionTypeConfiguration()
        {
            ToTable("EXT_ORDERS_POSITIONS");
            Property(e => e.Id).HasColumnName("ID").HasParameterName("ID");
            Property(e => e.ArtId).HasColumnName("ARTID").HasParameterName("ETP_PRODUCTID");
            Property(e => e.ArtNo).HasColumnName("ARTNO").HasParameterName("ETP_PRODUCTNO");
            Property(e => e.Amount).HasColumnName("INPUTAMOUNT").HasParameterName("ETP_AMOUNT");
            Property(e => e.Description).HasColumnName("DESCRIPTION").HasParameterName("ETP_DESCRIPTION");
            Property(e => e.PosNo).HasColumnName("POSNO").HasParameterName("ETP_POSNO");
            Property(e => e.DiscountPercent).HasColumnName("DISCOUNTPERCENT").HasParameterName("ETP_DISCOUNTPERC");
            Property(e => e.Discount).HasColumnName("DISCOUNTNET").HasParameterName("ETP_DISCOUNTNET");
            Property(e => e.VatPercent).HasColumnName("VATPERCENT").HasParameterName("ETP_VATPERC");
            Property(e => e.PriceGross).HasColumnName("PRICEGROSS").HasParameterName("ETP_PRICEGROSS");
            Property(e => e.PriceNet).HasColumnName("PRICENET").HasParameterName("ETP_PRICENET");
            Property(e => e.PriceGrossAfterDiscount).HasColumnName("PRICEGROSSAFTERDISCOUNT").HasParameterName("ETP_PRICEGROSS_AD");
            Property(e => e.PriceNetAfterDiscount).HasColumnName("PRICENETAFTERDISCOUNT").HasParameterName("ETP_PRICENET_AD");
            Property(e => e.TotalGross).HasColumnName("TOTALGROSS").HasParameterName("ETP_TOTALGROSS");
            Property(e => e.TotalNet).HasColumnName("TOTALNET").HasParameterName("ETP_TOTALNET");
            Property(e => e.TotalGrossAfterDiscount).HasColumnName("TOTALGROSSAFTERDISCOUNT").HasParameterName("ETP_TOTALGROSS_AD");
            Property(e => e.TotalNetAfterDiscount).HasColumnName("TOTALNETAFTERDISCOUNT").HasParameterName("ETP_TOTALNET_AD");
            // The foreign key to the parent order uses column DRAFTID but parameter ET_ID, the
            // same parameter name the order configuration gives the order's own Id.
            Property(e => e.ExternalOrderId).HasColumnName("DRAFTID").HasParameterName("ET_ID");

            // Each named procedure must accept the parameter names set above; renaming a parameter
            // here without changing the procedure makes SaveChanges fail for positions.
            MapToStoredProcedures(sp => {
                sp.Insert(insert => insert.HasName("SP_DERP_ETP_I"));
                sp.Update(update => update.HasName("SP_DERP_ETP_U"));
                sp.Delete(delete => delete.HasName("SP_DERP_ETP_D"));
            });
        }
    }
}
