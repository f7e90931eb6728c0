/*
 * One revenue series of the sales dashboard, for the current, last or forecast year: per-month
 * amounts plus nullable day, month and year totals, where null means the procedure returned NULL.
 */
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.Sales.ValueObjects
{
    public class SalesDashboardInformations
    {
        public List<RevenueOfMonth> RevenueOfMonths { get; set; }

        public decimal? Today { get; set; }

        public decimal? Month { get; set; }

        public decimal? Year { get; set; }

        public SalesDashboardInformations ()
        {
            RevenueOfMonths = new List<RevenueOfMonth>();
        }
    }

    public class RevenueOfMonth
    {
        public int Month { get; set; }

        public int Year { get; set; }

        public decimal Revenue { get; set; }
    }
}
