/*
 * Revenue figures of one product: its total and a list of per-month amounts, which the constructor
 * creates empty so callers can add entries directly.
 */
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.Products.ValueObjects
{
    public class ProductStatistics
    {
        public int ProductId { get; set; }

        public decimal TotalRevenue { get; set; }

        public List<RevenueOfMonth> RevenueOfLastMonths { get; set; }

        public ProductStatistics ()
        {
            RevenueOfLastMonths = new List<RevenueOfMonth>();
        }
    }

    public class RevenueOfMonth
    {
        public int Month { get; set; }

        public int Year { get; set; }

        public decimal Revenue { get; set; }
    }
}
