/*
 * Plain data holder for one payment condition: a label, day counts, a banking charge,
 * cash-discount figures, payment reason lines, four dunning levels and texts for offers, orders
 * and invoices. It has no logic of its own. The nullable numbers let a value be absent rather than
 * zero.
 */
namespace Welrotix.Erp.Core.Modules.PaymentConditions.Entities {
    public class PaymentCondition {

        public int Id { get; set; }
        public string Label { get; set; }
        public int? BankingDays { get; set; }
        public decimal? BankingCharge { get; set; }
        public int? Repeats { get; set; }
        public int? RepeatDays { get; set; }
        public int? DueDays { get; set; }
        public bool Payed { get; set; }
        public int? CashDiscountDays { get; set; }
        public decimal? CashDiscountPercent { get; set; }
        public string PaymentReasonLine1 { get; set; }
        public string PaymentReasonLine2 { get; set; }
        public bool DunningDisabled { get; set; }
        /// <summary>
        /// Each of the four dunning levels pairs a day count with a boiler-plate number.
        /// DunningDisabled is a separate flag, and nothing here ties it to these values.
        /// </summary>
        public int? DunningLevel1Days { get; set; }
        public int? DunningLevel1BoilerPlate { get; set; }
        public int? DunningLevel2Days { get; set; }
        public int? DunningLevel2BoilerPlate { get; set; }
        public int? DunningLevel3Days { get; set; }
        public int? DunningLevel3BoilerPlate { get; set; }
        public int? DunningLevel4Days { get; set; }
        public int? DunningLevel4BoilerPlate { get; set; }
        public string OfferText { get; set; }
        public string OrderText { get; set; }
        public string InvoiceText { get; set; }
    }
}
