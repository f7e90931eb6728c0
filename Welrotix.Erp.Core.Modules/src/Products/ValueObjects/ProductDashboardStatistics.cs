/*
 * Carries the product dashboard figures. The constructor creates all four ProductDashboardInfo
 * holders, so getDashboardDataAsync can set their fields directly. The last-year holders stay
 * empty when the rights check returns early.
 */
namespace Welrotix.Erp.Core.Modules.Products.ValueObjects
{
    public class ProductDashboardStatistics
    {
        public ProductDashboardStatistics()
        {
            TopSoldArticle = new ProductDashboardInfo();
            TopTurnoverArticle = new ProductDashboardInfo();
            TopTurnoverArticleLastYear = new ProductDashboardInfo();
            TopSoldArticleLastYear = new ProductDashboardInfo();
        }

        public int? Count { get; set; }
        public int? SoldCount { get; set; }

        public ProductDashboardInfo TopTurnoverArticle { get; set; }
        public ProductDashboardInfo TopSoldArticle { get; set; }

        public ProductDashboardInfo TopTurnoverArticleLastYear { get; set; }
        public ProductDashboardInfo TopSoldArticleLastYear { get; set; }
    }
}
