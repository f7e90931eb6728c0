/*
 * Value objects returned by CustomerStatisticsService: per-customer totals with a twelve-month
 * revenue series, and dashboard counts with top-customer summaries for the current and previous
 * year. Constructors pre-create the nested list and objects, so the service adds to or assigns
 * into them without null checks.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Http;
using Welrotix.Erp.Core.Modules.Customers.Constants;
using Welrotix.Erp.Core.Modules.Security.Extensions;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Exceptions;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Modules.Customers.ValueObjects
{
    /// <summary>
    /// One top-customer summary: name, net turnover and invoice count. Each value stays null when
    /// the service does not fill it.
    /// </summary>
    public class CustomerDashboardInfo
    {
        public string Name { get; set; }
        public decimal? Turnover { get; set; }
        public int? SoldAmount { get; set; }
    }

    public class CustomerStatistics
    {
        public int CustomerId { get; set; }
        public decimal TotalRevenue { get; set; }
        public decimal CurrentBalance { get; set; }
        /// <summary>
        /// The service fills this with twelve entries per row read, ordered by month number 1 to 12
        /// rather than oldest first.
        /// </summary>
        public List<RevenueOfMonth> RevenueOfLastMonths { get; set; }

        public CustomerStatistics()
        {
            RevenueOfLastMonths = new List<RevenueOfMonth>();
        }
    }

    public class RevenueOfMonth
    {
        /// <summary>
        /// Month runs 1 to 12. The service sets Year to the current year for months up to now and
        /// to the previous year for later months.
        /// </summary>
        public int Month { get; set; }
        public int Year { get; set; }
        public decimal Revenue { get; set; }
    }

    public class CustomerDashboardStatistics
    {
        /// <summary>
        /// Both top-customer entries exist from construction, so they are never null even when left
        /// unfilled.
        /// </summary>
        public CustomerDashboardStatistics()
        {
            CustomerTopTurnoverCurrentYear = new CustomerDashboardInfo();
            CustomerTopTurnoverLastYear = new CustomerDashboardInfo();
        }

        public int? CustomerCount { get; set; }
        public int? InterestedCount { get; set; }
        public int? CustomersWithTurnover { get; set; }
        public int? NewCustomersWithTurnover { get; set; }
        public decimal? AverageTurnoverCurrentYear { get; set; }
        public decimal? AverageTurnoverLastYear { get; set; }
        public CustomerDashboardInfo CustomerTopTurnoverCurrentYear { get; set; }
        public CustomerDashboardInfo CustomerTopTurnoverLastYear { get; set; }
    }
}
