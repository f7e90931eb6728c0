/*
 * Carries the finance dashboard figures from FinanceStatisticsService to its caller; every member
 * can hold null, so fields left unset by rights or data stay empty.
 */
using System;

namespace Welrotix.Erp.Core.Modules.Finance.ValueObjects
{
    public class FinanceDashboardStatistics
    {
        public decimal? PosAccountBalance { get; set; }
        public DateTime? PosAccountDate { get; set; }
        public string BankAccountName { get; set; }
        public decimal? BankAccountBalance { get; set; }
        public DateTime? BankAccountDate { get; set; }
        public decimal? OpenLiabilitiesAmount { get; set; }
        public int? OpenLiabilitiesCount { get; set; }
        public decimal? OpenClaimsAmount { get; set; }
        public int? OpenClaimsCount { get; set; }
        public decimal? OpenBanktransfersAmount { get; set; }
        public int? OpenBanktransfersCount { get; set; }
        public decimal? TotalNet { get; set; }
        /// <summary>
        /// Filled as TotalNet minus OpenLiabilitiesAmount plus OpenClaimsAmount.
        /// </summary>
        public decimal? TotalNetIncluded { get; set; }
    }
}
