/*
 * Holds one price row. Product and price list are required ids, while a null CustomerId marks a
 * price that belongs to no single customer.
 */
namespace Welrotix.Erp.Core.Modules.Products.Entities
{
    /// <summary>
    /// A product price.
    /// </summary>
    public class ProductPrice
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public int? CustomerId { get; set; }
        public int PriceListId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Price { get; set; }
        public decimal? Wage { get; set; }

    }
}
