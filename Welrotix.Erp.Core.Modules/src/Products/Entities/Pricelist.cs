namespace Welrotix.Erp.Core.Modules.Products.Entities
{
    /// <summary>
    /// A list of prices.
    /// </summary>
    public class Pricelist
    {
        /// <summary>
        /// Read through the V_DERP_PRICELISTS view.
        /// </summary>
        public int Id { get; set; }
        public string Label { get; set; }
        
    }
}
