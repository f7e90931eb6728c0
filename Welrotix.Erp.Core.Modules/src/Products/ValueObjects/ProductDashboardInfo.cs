namespace Welrotix.Erp.Core.Modules.Products.ValueObjects
{
    /// <summary>
    /// Dashboard's info for product.
    /// </summary>
    public class ProductDashboardInfo
    {
        /// <summary>
        /// Every field is null while no figure was found or the caller lacks the rights.
        /// </summary>
        public string Name { get; set; }
        public decimal? Turnover { get; set; }
        public int? SoldAmount { get; set; }
    }
}
