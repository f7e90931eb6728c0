/*
 * Maps PaymentCondition onto V_DERP_PAYMENTCONDITIONS with Entity Framework fluent configuration,
 * giving every property an explicit upper-case column name.
 */
using Welrotix.Erp.Core.Modules.PaymentConditions.Entities;
using System.Data.Entity.ModelConfiguration;


namespace Welrotix.Erp.Core.Modules.PaymentConditions.Data
{
    public class PaymentConditionTypeConfiguration : EntityTypeConfiguration<PaymentCondition>
    {
        public PaymentConditionTypeConfiguration()
        {
            ToTable("V_DERP_PAYMENTCONDITIONS");

            // No HasKey call here, so Entity Framework's naming convention takes Id as the key.
            // Because each column is named explicitly, renaming a C# property keeps its column;
            // renaming a column needs only its string changed.
            Property(e => e.Id).HasColumnName("ID");
            Property(e => e.Label).HasColumnName("LABEL");
            Property(e => e.BankingDays).HasColumnName("BANKINGDAYS");
            Property(e => e.BankingCharge).HasColumnName("BANKINGCHARGE");
            Property(e => e.Repeats).HasColumnName("REPEATS");
            Property(e => e.RepeatDays).HasColumnName("REPEATDAYS");
            Property(e => e.DueDays).HasColumnName("DUEDAYS");
            Property(e => e.Payed).HasColumnName("PAYED");
            Property(e => e.CashDiscountDays).HasColumnName("CASHDISCOUNTDAYS");
            Property(e => e.CashDiscountPercent).HasColumnName("CASHDISCOUNTPERCENT");
            Property(e => e.PaymentReasonLine1).HasColumnName("PAYMENTREASONLINE1");
            Property(e => e.PaymentReasonLine2).HasColumnName("PAYMENTREASONLINE2");
            Property(e => e.DunningDisabled).HasColumnName("DUNNINGDISABLED");
            // The four dunning levels map as pairs of a days column and a boiler-plate column,
            // numbered 1 to 4 in both property and column names.
            Property(e => e.DunningLevel1Days).HasColumnName("DUNNINGLEVEL1DAYS");
            Property(e => e.DunningLevel1BoilerPlate).HasColumnName("DUNNINGLEVEL1BOILERPLATE");
            Property(e => e.DunningLevel2Days).HasColumnName("DUNNINGLEVEL2DAYS");
            Property(e => e.DunningLevel2BoilerPlate).HasColumnName("DUNNINGLEVEL2BOILERPLATE");
            Property(e => e.DunningLevel3Days).HasColumnName("DUNNINGLEVEL3DAYS");
            Property(e => e.DunningLevel3BoilerPlate).HasColumnName("DUNNINGLEVEL3BOILERPLATE");
            Property(e => e.DunningLevel4Days).HasColumnName("DUNNINGLEVEL4DAYS");
            Property(e => e.DunningLevel4BoilerPlate).HasColumnName("DUNNINGLEVEL4BOILERPLATE");
            // The closing texts use the same OFFERTEXT and ORDERTEXT column names as the
            // delivery-condition mapping, plus INVOICETEXT.
            Property(e => e.OfferText).HasColumnName("OFFERTEXT");
            Property(e => e.OrderText).HasColumnName("ORDERTEXT");
            Property(e => e.InvoiceText).HasColumnName("INVOICETEXT");
        }
    }
}
