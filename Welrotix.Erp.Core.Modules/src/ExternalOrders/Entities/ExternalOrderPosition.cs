/*
 * Holds one line of an external order: article reference and number, quantity, description, VAT
 * rate, an optional discount and nullable prices and totals both before and after discount.
 */
namespace Welrotix.Erp.Core.Modules.ExternalOrders.Entities
{
    public class ExternalOrderPosition
    {
        public int Id { get; set; }
        public int? ArtId { get; set; }
        public string ArtNo { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public int? PosNo { get; set; }
        public decimal? DiscountPercent { get; set; }
        public decimal? Discount { get; set; }
        public decimal VatPercent { get; set; }
        public decimal? PriceGross { get; set; }
        public decimal? PriceNet { get; set; }
        public decimal? PriceGrossAfterDiscount { get; set; }
        public decimal? PriceNetAfterDiscount { get; set; }
        public decimal? TotalGross { get; set; }
        public decimal? TotalNet { get; set; }
        public decimal? TotalGrossAfterDiscount { get; set; }
        public decimal? TotalNetAfterDiscount { get; set; }
        /// <summary>
        /// Links the position to the Id of its ExternalOrder; unlike most fields here it is not
        /// nullable.
        /// </summary>
        public int ExternalOrderId { get; set; }
    }

}
