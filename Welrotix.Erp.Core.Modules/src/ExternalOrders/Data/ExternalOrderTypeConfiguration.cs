/*
 * Maps ExternalOrder for Entity Framework to the EXT_ORDERS table and to insert, update and delete
 * stored procedures, naming the column and procedure parameter for each property.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;

using Welrotix.Erp.Core.Modules.ExternalOrders.Entities;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.Data
{
    public class ExternalOrderTypeConfiguration : EntityTypeConfiguration<ExternalOrder>
    {
        public ExternalOrderTypeConfiguration()
        {
            ToTable("EXT_ORDERS");
            // Identity means the database assigns Id, so EF sends no ET_ID to the insert procedure
            // and takes the new key from that procedure's result; update and delete receive it as
            // ET_ID.
            Property(e => e.Id).HasColumnName("ID").HasParameterName("ET_ID").HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(e => e.CustomerId).HasColumnName("CUSTID").HasParameterName("ET_CUSTID");
            Property(e => e.PurchaseDate).HasColumnName("PURCHASE_DATE").HasParameterName("ET_PURCHASEDATE");
            Property(e => e.DeliveryCondition).HasColumnName("DELCONDITION").HasParameterName("ET_DELCONDITION");
            Property(e => e.PaymentCondition).HasColumnName("PAYCONDITION").HasParameterName("ET_PAYCONDITION");
            Property(e => e.TotalNet).HasColumnName("TOTALNET").HasParameterName("ET_TOTALNET");
            Property(e => e.TotalGross).HasColumnName("TOTALGROSS").HasParameterName("ET_TOTALGROSS");
            Property(e => e.OrderType).HasColumnName("ORDERTYPE").HasParameterName("ET_ORDERTYPE");

            MapToStoredProcedures(sp => {
                sp.Insert(insert => insert.HasName("SP_DERP_ET_I"));
                sp.Update(update => update.HasName("SP_DERP_ET_U"));
                sp.Delete(delete => delete.HasName("SP_DERP_ET_D"));
            });
        }
    }
}
