namespace Welrotix.Erp.Core.Modules.Products.Entities
{
    /// <summary>
    /// A product category.
    /// </summary>
    public class ProductCategory
    {
        /// <summary>
        /// Read through the V_DERP_PRODUCTCATEGORIES view.
        /// </summary>
        public int Id { get; set; }
        public string Label { get; set; }
        
    }
}
