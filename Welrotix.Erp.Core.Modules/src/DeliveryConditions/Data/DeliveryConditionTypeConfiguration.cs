/*
 * Maps DeliveryCondition onto V_DERP_DELIVERYCONDITIONS with Entity Framework fluent
 * configuration, naming an upper-case column for each property.
 */
using Welrotix.Erp.Core.Modules.DeliveryConditions.Entities;
using System.Data.Entity.ModelConfiguration;


namespace Welrotix.Erp.Core.Modules.DeliveryConditions.Data
{
    public class DeliveryConditionTypeConfiguration : EntityTypeConfiguration<DeliveryCondition>
    {
        public DeliveryConditionTypeConfiguration()
        {
            ToTable("V_DERP_DELIVERYCONDITIONS");

            // No HasKey call here, so Entity Framework's naming convention takes Id as the key.
            Property(e => e.Id).HasColumnName("ID");
            Property(e => e.Label).HasColumnName("LABEL");
            Property(e => e.OfferText).HasColumnName("OFFERTEXT");
            Property(e => e.OrderText).HasColumnName("ORDERTEXT");
            Property(e => e.DeliveryNoteText).HasColumnName("DELIVERYNOTETEXT");
        }
    }
}
