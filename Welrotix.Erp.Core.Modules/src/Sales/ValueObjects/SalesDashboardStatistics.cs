/*
 * Result of SalesStatisticsService.GetDashboardData: three revenue series filled from the stored
 * procedure, plus open-document counts, sums and print counts that stay 0 unless the user holds
 * the dashboard view right and the matching sales right.
 */
namespace Welrotix.Erp.Core.Modules.Sales.ValueObjects
{
    public class SalesDashboardStatistics
    {
        public SalesDashboardInformations CurrentYear { get; set; }

        public SalesDashboardInformations LastYear { get; set; }

        public SalesDashboardInformations ForecastYear { get; set; }

        public decimal OpenOffersValue { get; set; }

        public int OpenOffersCount { get; set; }

        public decimal OpenOrdersValue { get; set; }

        public int OpenOrdersCount { get; set; }

        public decimal OpenInvoicesValue { get; set; }

        public int OpenInvoicesCount { get; set; }

        public int OpenInvoicesPrintCount { get; set; }

        public decimal OpenQuoteRequestsValue { get; set; }

        public int OpenQuoteRequestsCount { get; set; }

        public int OpenQuoteRequestsPrintCount { get; set; }

        public decimal OpenPurchaseValue { get; set; }

        public int OpenPurchaseCount { get; set; }

        public int OpenPurchasePrintCount { get; set; }

        /// <summary>
        /// Counted under the Purchases right, together with the open purchase figures.
        /// </summary>
        public int OrderProposalCount { get; set; }

        /// <summary>
        /// The constructor creates all three series, so the reader loop can add to them without
        /// null checks.
        /// </summary>
        public SalesDashboardStatistics ()
        {
            CurrentYear = new SalesDashboardInformations();
            LastYear = new SalesDashboardInformations();
            ForecastYear = new SalesDashboardInformations();
        }
    }
}
