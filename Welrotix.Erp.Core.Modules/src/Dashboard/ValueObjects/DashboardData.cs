/*
 * Groups the dashboard statistics of the product, finance, customer, sales and supplier modules
 * into one object. Each part is a separate property that stays null until set, so a consumer can
 * fill or omit any of them.
 */
using Welrotix.Erp.Core.Modules.Customers.ValueObjects;
using Welrotix.Erp.Core.Modules.Finance.ValueObjects;
using Welrotix.Erp.Core.Modules.Products.ValueObjects;
using Welrotix.Erp.Core.Modules.Sales.ValueObjects;
using Welrotix.Erp.Core.Modules.Supplier.ValueObjects;

namespace Welrotix.Erp.Core.Modules.Dashboard.ValueObjects
{
    public class DashboardData
    {
        public ProductDashboardStatistics ProductDashboardStatistics { get; set; }
        public FinanceDashboardStatistics FinanceDashboardStatistics { get; set; }
        public CustomerDashboardStatistics CustomerDashboardStatistics { get; set; }
        public SalesDashboardStatistics SalesDashboardStatistics { get; set; }
        public SupplierDashboardStatistics SupplierDashboardStatistics { get; set; }
    }
}
