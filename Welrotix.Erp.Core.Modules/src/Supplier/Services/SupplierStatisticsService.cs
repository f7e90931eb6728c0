/*
 * Builds supplier dashboard figures for one request by running SQL through a QueryService on the
 * request's connection and copying results into a SupplierDashboardStatistics. Rights are checked
 * on Thread.CurrentPrincipal: without the view rights the object comes back with defaults, and
 * without the Turnover right only the supplier count is filled. Every query treats a supplier as a
 * BAS_CUSTOMERS row with CONTACTTYPE 3 and a positive ID, with year bounds taken from
 * DateTime.Now.
 */
using Welrotix.Erp.Core.Modules.Dashboard;
using Welrotix.Erp.Core.Modules.Supplier.ValueObjects;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Extensions;
using System;
using System.Net.Http;
using System.Threading;

namespace Welrotix.Erp.Core.Modules.Supplier.Services
{
    public class SupplierStatisticsService
    {
        public SupplierDashboardStatistics GetDashboardData(HttpRequestMessage message)
        {
            var connection = DatabaseConnectionsService.GetConnection(message);
            SupplierDashboardStatistics data = new SupplierDashboardStatistics();

            var service = new QueryService(connection);

            // Returning here leaves data at its defaults instead of failing, so a caller without
            // these rights still gets an object back.
            if (!Thread.CurrentPrincipal.Identity.HasUserRights(Dashboard.Constants.UserRights.View, Constants.UserRights.View))
            {
                return data;
            }

            data.Count = service.QueryToInt($"SELECT COUNT(ID) FROM BAS_CUSTOMERS WHERE CONTACTTYPE=3 AND ID > 0");

            // Everything below is purchase-based; without the Turnover right these fields keep
            // whatever defaults SupplierDashboardStatistics gives them.
            if (Thread.CurrentPrincipal.Identity.HasUserRights(Statistics.Constants.UserRights.Turnover))
            {
                // Counts suppliers whose first purchase falls in the current year. The inner join
                // needs a purchase within the year, the left join looks for any purchase before
                // its first day, and x2.id IS NULL drops suppliers that have one. Grouping by
                // supplier and then counting groups adds one per supplier. For example, purchases
                // in March and May this year and none earlier add 1, while a supplier that also
                // bought last year adds 0. Dates are embedded as ToShortDateString text, so their
                // format follows the current culture.
                data.NewSupplierWithPurchase = service.QueryToInt($@"
                SELECT count(Anzahl) FROM
                (SELECT count(BAS_CUSTOMERS.ID) as Anzahl
                FROM BAS_CUSTOMERS
                INNER JOIN MOV_PURCHASE x1 ON((x1.SUPPLIERID = BAS_CUSTOMERS.ID) AND(x1.PURCHASEDATE >= '{DateTime.Now.FirstDayOfYear().ToShortDateString()}') AND (x1.PURCHASEDATE <= '{DateTime.Now.LastDayOfYear().ToShortDateString()}'))
                LEFT OUTER JOIN MOV_PURCHASE x2 ON((x2.SUPPLIERID = BAS_CUSTOMERS.ID) AND (x2.PURCHASEDATE < '{DateTime.Now.FirstDayOfYear().ToShortDateString()}'))
                WHERE ((BAS_CUSTOMERS.CONTACTTYPE=3) AND (BAS_CUSTOMERS.ID>0) AND (x2.id is NULL) )
                GROUP BY BAS_CUSTOMERS.ID)");

                // Counts suppliers, not purchases, that have at least one purchase dated in the
                // current year. The inner GROUP BY collapses each supplier's rows, so a supplier
                // with 5 purchases this year still adds 1.
                data.SupplierWithPurchasesCurrentYear = service.QueryToInt($@"
                SELECT COUNT(ANZAHL) from
                (SELECT COUNT(BAS_CUSTOMERS.ID) as ANZAHL
                FROM BAS_CUSTOMERS   
                INNER JOIN MOV_PURCHASE ON((MOV_PURCHASE.SUPPLIERID = BAS_CUSTOMERS.ID))   
                WHERE ((BAS_CUSTOMERS.CONTACTTYPE=3)) AND (BAS_CUSTOMERS.ID>0)
                AND ((MOV_PURCHASE.PURCHASEDATE >= '{DateTime.Now.FirstDayOfYear().ToShortDateString()}') AND (MOV_PURCHASE.PURCHASEDATE <= '{DateTime.Now.LastDayOfYear().ToShortDateString()}'))
                GROUP BY BAS_CUSTOMERS.ID)");

                // Picks the supplier with the largest summed TOTALNET this year, counting only
                // purchases with PURCHASETYPE 0. FIRST 1 after ORDER BY UMSATZ DESC keeps the top
                // row. For example, totals of 1200 over 3 purchases and 900 over 5 yield UMSATZ
                // 1200 and ANZAHL 3.
                var row = service.QueryToRow($@"
                SELECT FIRST 1 q1.UMSATZ as UMSATZ, q1.Anzahl as ANZAHL, BAS_CUSTOMERS.NAME1 as NAME
                FROM (SELECT BAS_CUSTOMERS.id, COUNT(MOV_PURCHASE.id) as Anzahl, CAST(SUM(MOV_PURCHASE.TOTALNET) as FLOAT) as UMSATZ
                FROM BAS_CUSTOMERS   
                INNER JOIN MOV_PURCHASE ON((MOV_PURCHASE.SUPPLIERID = BAS_CUSTOMERS.ID))   
                WHERE ((BAS_CUSTOMERS.CONTACTTYPE=3)) AND (BAS_CUSTOMERS.ID>0)
                AND ((MOV_PURCHASE.PURCHASEDATE >= '{DateTime.Now.FirstDayOfYear().ToShortDateString()}') AND (MOV_PURCHASE.PURCHASEDATE <= '{DateTime.Now.LastDayOfYear().ToShortDateString()}')) AND (MOV_PURCHASE.PURCHASETYPE = 0)
                GROUP BY id) q1
                INNER JOIN BAS_CUSTOMERS ON (BAS_CUSTOMERS.ID = q1.id)   
                ORDER BY UMSATZ DESC");

                // UMSATZ arrives as a FLOAT from the CAST, so Amount is converted from that value
                // to decimal.
                data.TopSupplierCurrentYear.Name = Convert.ToString(row["NAME"]);
                data.TopSupplierCurrentYear.Amount= Convert.ToDecimal(row["UMSATZ"]);
                data.TopSupplierCurrentYear.PurchaseCount = Convert.ToInt32(row["ANZAHL"]);

                // Runs the same ranking, bounded by the first and last day of the year before
                // DateTime.Now's year. It reuses and overwrites row.
                row = service.QueryToRow($@"
                SELECT FIRST 1 q1.UMSATZ as UMSATZ, q1.Anzahl as ANZAHL, BAS_CUSTOMERS.NAME1 as NAME
                FROM (SELECT BAS_CUSTOMERS.id, COUNT(MOV_PURCHASE.id) as Anzahl, CAST(SUM(MOV_PURCHASE.TOTALNET) as FLOAT) as UMSATZ
                FROM BAS_CUSTOMERS   
                INNER JOIN MOV_PURCHASE ON((MOV_PURCHASE.SUPPLIERID = BAS_CUSTOMERS.ID))   
                WHERE ((BAS_CUSTOMERS.CONTACTTYPE=3)) AND (BAS_CUSTOMERS.ID>0)
                AND ((MOV_PURCHASE.PURCHASEDATE >= '{DateTime.Now.PreviousYear().FirstDayOfYear().ToShortDateString()}') AND (MOV_PURCHASE.PURCHASEDATE <= '{DateTime.Now.PreviousYear().LastDayOfYear().ToShortDateString()}')) AND (MOV_PURCHASE.PURCHASETYPE = 0)
                GROUP BY id) q1
                INNER JOIN BAS_CUSTOMERS ON (BAS_CUSTOMERS.ID = q1.id)   
                ORDER BY UMSATZ DESC");

                data.TopSupplierLastYear.Name = Convert.ToString(row["NAME"]);
                data.TopSupplierLastYear.Amount = Convert.ToDecimal(row["UMSATZ"]);
                data.TopSupplierLastYear.PurchaseCount = Convert.ToInt32(row["ANZAHL"]);

                // Punctuality is the share of purchases planned this year where the real date is
                // not after the planned one. For example, 8 of 10 gives QUOTE 80. ANZ_TOTAL > 0
                // keeps out suppliers with no planned deliveries, so the division never sees zero.
                row = service.QueryToRow($@"
                SELECT FIRST 1 * FROM
                (SELECT NAME1 NAME, CAST(((CAST(ANZ_QUOTE as FLOAT) / CAST(ANZ_TOTAL as FLOAT) ) * 100) as FLOAT) as QUOTE FROM
                    (SELECT oSup.ID, oSup.NAME1,
                          (SELECT COUNT(MOV_PURCHASE.id)
                          FROM MOV_PURCHASE
                          WHERE ((MOV_PURCHASE.SUPPLIERID = oSup.ID) AND
                          (MOV_PURCHASE.DELDATE_PLANNED >= DELDATE_REAL) AND
                          ((MOV_PURCHASE.DELDATE_PLANNED >= '{DateTime.Now.FirstDayOfYear().ToShortDateString()}') AND (MOV_PURCHASE.DELDATE_PLANNED <= '{DateTime.Now.LastDayOfYear().ToShortDateString()}')))
                          ) As ANZ_QUOTE,
                          (SELECT COUNT(MOV_PURCHASE.id)
                          FROM MOV_PURCHASE
                          WHERE ((MOV_PURCHASE.SUPPLIERID = oSup.ID) AND
                          ((MOV_PURCHASE.DELDATE_PLANNED >= '{DateTime.Now.FirstDayOfYear().ToShortDateString()}') and (MOV_PURCHASE.DELDATE_PLANNED <= '{DateTime.Now.LastDayOfYear().ToShortDateString()}')))
                          ) As ANZ_TOTAL
                        FROM BAS_CUSTOMERS oSup
                        WHERE (oSup.CONTACTTYPE=3) AND (oSup.ID > 0)
                    ) WHERE ANZ_TOTAL > 0
                ) ORDER BY QUOTE DESC");

                // Accuracy takes QUOTE as a percentage from 0 to 100. When QUOTE values are equal,
                // the query sets no further order, so the database decides which tied supplier is
                // returned.
                data.AccuratestSupplier.Name = Convert.ToString(row["NAME"]);
                data.AccuratestSupplier.Accuracy = Convert.ToDecimal(row["QUOTE"]);
            }

            return data;
        }
    }
}
