/*
 * Holds one product as mapped by ProductTypeConfiguration. The measures, prices, stock figures and
 * VAT code are nullable, so empty columns load as null instead of zero.
 */
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.Products.Entities
{
    /// <summary>
    /// A product (Warenbezeichnung)
    /// </summary>
    public class Product
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public string DescriptionRtf { get; set; }
        public string Notes { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Has no column of its own. It holds the ProductPrice rows for this product, which are
        /// linked through ProductPrice.ProductId.
        /// </summary>
        public List<ProductPrice> Prices { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Volume { get; set; }
        public int? VatCode { get; set; }
        public decimal? DefaultPrice { get; set; }
        public decimal? PurchasePrice { get; set; }
        public decimal? StockAmount { get; set; }
        public decimal? StockMinimum { get; set; }
        public int? ReplacementDuration { get; set; }
    }
}
