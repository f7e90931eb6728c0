/*
 * Serves the dashboard's statistics over HTTP GET. There is one action for each area (products,
 * customers, finance, sales, suppliers) and one action that gathers all five. Each action creates
 * a new statistics service and passes it the current request message. The combined action runs the
 * five services at once on the thread pool and blocks until all finish, then packs their results
 * into one DashboardData. No state is kept between calls.
 */
using System.Threading.Tasks;
using System.Web.Http;

using Welrotix.Erp.Core.Modules.Customers.Services;
using Welrotix.Erp.Core.Modules.Customers.ValueObjects;
using Welrotix.Erp.Core.Modules.Dashboard.ValueObjects;
using Welrotix.Erp.Core.Modules.Finance.Services;
using Welrotix.Erp.Core.Modules.Finance.ValueObjects;
using Welrotix.Erp.Core.Modules.Products.Services;
using Welrotix.Erp.Core.Modules.Products.ValueObjects;
using Welrotix.Erp.Core.Modules.Sales.Services;
using Welrotix.Erp.Core.Modules.Sales.ValueObjects;
using Welrotix.Erp.Core.Modules.Supplier.Services;
using Welrotix.Erp.Core.Modules.Supplier.ValueObjects;

namespace Welrotix.Erp.Core.Modules.Dashboard.ApiControllers
{
	/// <summary>
	/// Applies to every action below, so each one requires an authenticated caller.
	/// </summary>
	[Authorize]
    public class DashboardController : ApiController
    {
        /// <summary>
        /// The five service calls are independent, so each runs in its own thread-pool task with
        /// its own service instance, and all of them read the same Request object.
        /// </summary>
        [HttpGet]
        [ActionName("Complete")]
        public DashboardData Complete()
        {
            Task<ProductDashboardStatistics> productTask = Task.Run(() =>
            {
                return new ProductStatisticsService().GetDashboardData(Request);
            });

            Task<CustomerDashboardStatistics> customerTask = Task.Run(() =>
            {
                return new CustomerStatisticsService().GetDashboardData(Request);
            });

            Task<FinanceDashboardStatistics> financeTask = Task.Run(() =>
            {
                return new FinanceStatisticsService().GetDashboardData(Request);
            });

            Task<SalesDashboardStatistics> salesTask = Task.Run(() =>
            {
                return new SalesStatisticsService().GetDashboardData(Request);
            });

            Task<SupplierDashboardStatistics> supplierTask = Task.Run(() =>
            {
                return new SupplierStatisticsService().GetDashboardData(Request);
            });

            // Blocks the request thread until all five tasks end; if any service throws, WaitAll
            // still waits for the rest and then throws an AggregateException, so no partial
            // DashboardData is returned.
            Task.WaitAll(productTask, customerTask, financeTask, salesTask, supplierTask);

            // Every task has finished by this point, so reading Result returns at once instead of
            // blocking.
            return new DashboardData
            {
                ProductDashboardStatistics = productTask.Result,
                CustomerDashboardStatistics = customerTask.Result,
                FinanceDashboardStatistics = financeTask.Result,
                SalesDashboardStatistics = salesTask.Result,
                SupplierDashboardStatistics = supplierTask.Result
            };
        }

        /// <summary>
        /// Each single-area action runs one service synchronously on the request thread and returns
        /// the same object type that fills the matching DashboardData property.
        /// </summary>
        [HttpGet]
        [ActionName("ProductStatistics")]
        public ProductDashboardStatistics ProductStatistics()
        {
            var manager = new ProductStatisticsService();
            return manager.GetDashboardData(Request);
        }

        [HttpGet]
        [ActionName("CustomerStatistics")]
        public CustomerDashboardStatistics CustomerStatistics()
        {
            var manager = new CustomerStatisticsService();
            return manager.GetDashboardData(Request);
        }

        [HttpGet]
        [ActionName("FinanceStatistics")]
        public FinanceDashboardStatistics FinanceStatistics()
        {
            var manager = new FinanceStatisticsService();
            return manager.GetDashboardData(Request);
        }

        [HttpGet]
        [ActionName("SalesStatistics")]
        public SalesDashboardStatistics SalesStatistics()
        {
            var manager = new SalesStatisticsService();
            return manager.GetDashboardData(Request);
        }

        [HttpGet]
        [ActionName("SupplierStatistics")]
        public SupplierDashboardStatistics SupplierStatistics()
        {
            var manager = new SupplierStatisticsService();
            return manager.GetDashboardData(Request);
        }
    }
}
