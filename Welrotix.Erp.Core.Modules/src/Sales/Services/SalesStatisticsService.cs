/*
 * Builds the sales dashboard over one database connection. GetDashboardData opens it, blocks on
 * getDashboardDataAsync and closes it afterwards. That method first runs the stored procedure
 * SP_DERP_DASHB_SALES for the user's group and spreads its rows over the current-year, last-year
 * and forecast series. Then, if the user may see the dashboard, it adds counts and sums of open
 * documents, each block only when the matching sales right is held. All queries reuse the caller's
 * connection, so it must stay open until the task finishes.
 */
using Welrotix.Erp.Core.Modules.Sales.Enums;
using Welrotix.Erp.Core.Modules.Sales.ValueObjects;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Extensions;
using System;
using System.Data.Common;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Welrotix.Erp.Core.Modules.Sales.Services
{
    public class SalesStatisticsService
    {
        public SalesDashboardStatistics GetDashboardData(HttpRequestMessage message)
        {
            DbConnection connection = DatabaseConnectionsService.GetConnection(message);

            // Result blocks until the whole task, including the open-document queries, has
            // finished; a failure inside surfaces as an AggregateException.
            var dashboardStatistics = this.getDashboardDataAsync(connection, Thread.CurrentPrincipal.Identity.GetUserGroup(message.DatabaseId())).Result;

            connection.Close();
            connection.Dispose();

            return dashboardStatistics;
        }

        private async Task<SalesDashboardStatistics> getDashboardDataAsync(DbConnection connection, int userGroup)
        {
            // Führe die gespeicherte Prozedur aus, um Umsatzstatistiken zu erhalten
            string queryStatement = "select * from SP_DERP_DASHB_SALES(" + userGroup + ");";

            // The user group is an int, so it enters the text as plain digits; for example group 3
            // gives select * from SP_DERP_DASHB_SALES(3);.
            DbCommand salesDataCommand = connection.CreateCommand();
            salesDataCommand.CommandText = queryStatement;

            // The continuation reads all rows and returns the filled statistics; task.Result
            // rethrows a failure of ExecuteReaderAsync, which then faults salesDataTask.
            Task<SalesDashboardStatistics> salesDataTask = salesDataCommand.ExecuteReaderAsync().ContinueWith(task =>
            {
                DbDataReader dataReader = task.Result;

                SalesDashboardStatistics statistics = new SalesDashboardStatistics();

                // Das Jahr wird nicht durch die gespeicherte Prozedur zurückgegeben. Bestimme daher die aktuelle Jahreszahl
                int year = DateTime.Now.Year;

                // Bearbeite die zeilenweise zurückgegebenen Umsatzstatistiken und ordne diese den gewünschten Eigenschaften zu.
                while (dataReader.Read())
                {
                    try
                    {
                        // Any exception in a row, such as a KIND that cannot be converted, is
                        // swallowed by the catch below and only the rest of that row is skipped;
                        // values already added for it stay.
                        short kind = Convert.ToInt16(dataReader["KIND"]);

                        // KINDs <= 12 sind die monatsweise zurückgegebenen Umsätze
                        if (kind <= 12)
                        {
                            // Every KIND up to 12, including 0 or negatives, is taken as a month
                            // number. Each column is added only when not NULL, so a series may
                            // lack months. For example, KIND 3 with CURRENT_YEAR 1234.567 adds
                            // month 3 of this year with 1234.57, and ties round to even.
                            if (dataReader["CURRENT_YEAR"] != DBNull.Value)
                            {
                                // Erhalte den Umsatz des aktuellen Jahres
                                statistics.CurrentYear.RevenueOfMonths.Add(new RevenueOfMonth()
                                {
                                    Year = year,
                                    Month = kind,
                                    Revenue = Math.Round(Convert.ToDecimal(dataReader["CURRENT_YEAR"]), 2)
                                });
                            }

                            // Last-year months are stamped with the current year minus one, taken
                            // from the local clock when the rows are read.
                            if (dataReader["LAST_YEAR"] != DBNull.Value)
                            {
                                // Erhalte den Umsatz des letzten Jahres
                                statistics.LastYear.RevenueOfMonths.Add(new RevenueOfMonth()
                                {
                                    Year = year - 1,
                                    Month = kind,
                                    Revenue = Math.Round(Convert.ToDecimal(dataReader["LAST_YEAR"]), 2)
                                });
                            }

                            // Forecast months carry the current year, like the current-year
                            // series.
                            if (dataReader["FORECAST"] != DBNull.Value)
                            {
                                // Erhalte den Fortschreibungsumsatz
                                statistics.ForecastYear.RevenueOfMonths.Add(new RevenueOfMonth()
                                {
                                    Year = year,
                                    Month = kind,
                                    Revenue = Math.Round(Convert.ToDecimal(dataReader["FORECAST"]), 2)
                                });
                            }

                            // Month rows stop here, so they never reach the switch and never set
                            // the Today, Month or Year totals.
                            continue;
                        }

                        // KINDs above 12 are mapped to SalesStatisticsKind, and a value matching
                        // no case is ignored. Each case stores NULL as null rather than 0, keeping
                        // a missing total distinct from a zero one.
                        switch ((SalesStatisticsKind)kind)
                        {
                            case SalesStatisticsKind.CurrentDay:
                                statistics.CurrentYear.Today = dataReader["CURRENT_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["CURRENT_YEAR"]), 2);
                                statistics.LastYear.Today = dataReader["LAST_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["LAST_YEAR"]), 2);
                                statistics.ForecastYear.Today = dataReader["FORECAST"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["FORECAST"]), 2);
                                break;

                            case SalesStatisticsKind.CurrentMonth:
                                statistics.CurrentYear.Month = dataReader["CURRENT_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["CURRENT_YEAR"]), 2);
                                statistics.LastYear.Month = dataReader["LAST_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["LAST_YEAR"]), 2);
                                statistics.ForecastYear.Month = dataReader["FORECAST"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["FORECAST"]), 2);
                                break;

                            case SalesStatisticsKind.CurrentYear:
                                statistics.CurrentYear.Year = dataReader["CURRENT_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["CURRENT_YEAR"]), 2);
                                statistics.LastYear.Year = dataReader["LAST_YEAR"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["LAST_YEAR"]), 2);
                                statistics.ForecastYear.Year = dataReader["FORECAST"] is DBNull ? (decimal?)null : Math.Round(Convert.ToDecimal(dataReader["FORECAST"]), 2);
                                break;
                        }
                    }
                    catch
                    {
                        // Manche Werte sind evtl. als NULL definiert, wodurch dataReader["..."] Fehler auslöst (das wird vorher abgefangen, sodass die Verarbeitung gültiger Werte nicht gestört wird)
                    }
                }

                // Schließe den dataReader
                dataReader.Close();
                // Releasing the reader before the continuation returns leaves the connection free
                // for the follow-up queries that run on it after the await.
                dataReader.Dispose();

                salesDataCommand.Dispose();

                return statistics;
            });

            // ConfigureAwait(false) resumes without the captured synchronization context;
            // GetDashboardData blocks on Result, and resuming on that blocked context would hang.
            var statistics = await salesDataTask.ConfigureAwait(false);

            // QueryService runs on the same open connection, which the caller closes only after
            // Result returns.
            var qs = new QueryService(connection);

            // Nicht benötigte Statistiken nicht abfragen
            if (!Thread.CurrentPrincipal.Identity.HasUserRights(Dashboard.Constants.UserRights.View))
            {
                return statistics;
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.Offers))
            {
                // Offers and orders use the same query and differ only in ORDERTYPE, 1 here and 2
                // below; ORDERDELSTATE below 1 limits both. The SUM is cast to FLOAT and then
                // converted to decimal.
                var offers = qs.QueryToRow("SELECT COUNT(ID) as ANZAHL, CAST(SUM(TOTALNET) as FLOAT) as SUMME FROM MOV_ORDERS WHERE ORDERTYPE = 1 AND ORDERDELSTATE < 1");
                statistics.OpenOffersValue = Convert.ToDecimal(offers["SUMME"]);
                statistics.OpenOffersCount = Convert.ToInt32(offers["ANZAHL"]);
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.Orders))
            {
                var orders = qs.QueryToRow("SELECT COUNT(ID) as ANZAHL, CAST(SUM(TOTALNET) as FLOAT) as SUMME FROM MOV_ORDERS WHERE ORDERTYPE = 2 AND ORDERDELSTATE < 1");
                statistics.OpenOrdersValue = Convert.ToDecimal(orders["SUMME"]);
                statistics.OpenOrdersCount = Convert.ToInt32(orders["ANZAHL"]);
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.Invoices))
            {
                // Value and count cover invoices with LOCKED above 0 and PAYSTATE 40 or below 30,
                // while the print count ignores PAYSTATE and counts every invoice with LOCKED
                // below 1.
                var invoices = qs.QueryToRow("SELECT COUNT(ID) as ANZAHL, CAST(SUM(TOTALNET) as FLOAT) as SUMME FROM MOV_INVOICES WHERE (PAYSTATE = 40 OR PAYSTATE < 30) AND LOCKED > 0");
                statistics.OpenInvoicesValue = Convert.ToDecimal(invoices["SUMME"]);
                statistics.OpenInvoicesCount = Convert.ToInt32(invoices["ANZAHL"]);
                statistics.OpenInvoicesPrintCount = qs.QueryToInt("SELECT COUNT(ID) FROM MOV_INVOICES WHERE LOCKED < 1");
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.QuoteRequests))
            {
                // Quote requests are MOV_PURCHASE rows with PURCHASETYPE 1 and PURCHASESTATE below
                // 30; the print count narrows this to PURCHASESTATE below 10.
                var quoteRequests = qs.QueryToRow("SELECT COUNT(ID) as ANZAHL, CAST(SUM(TOTALNET) as FLOAT) as SUMME FROM MOV_PURCHASE WHERE PURCHASESTATE < 30 AND PURCHASETYPE = 1");
                statistics.OpenQuoteRequestsValue = Convert.ToDecimal(quoteRequests["SUMME"]);
                statistics.OpenQuoteRequestsCount = Convert.ToInt32(quoteRequests["ANZAHL"]);
                statistics.OpenQuoteRequestsPrintCount = qs.QueryToInt("SELECT COUNT(ID) FROM MOV_PURCHASE WHERE PURCHASESTATE < 10 AND PURCHASETYPE = 1");
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.Purchases))
            {
                // Purchases are PURCHASETYPE 0 rows. Value and count need LOCKED above 0 and
                // PURCHASESTATE below 30, while the print count takes all of them with LOCKED
                // below 1.
                var purchases = qs.QueryToRow("SELECT COUNT(ID) as ANZAHL, CAST(SUM(TOTALNET) as FLOAT) as SUMME FROM MOV_PURCHASE WHERE PURCHASESTATE < 30 AND PURCHASETYPE = 0 AND LOCKED > 0");
                statistics.OpenPurchaseValue = Convert.ToDecimal(purchases["SUMME"]);
                statistics.OpenPurchaseCount = Convert.ToInt32(purchases["ANZAHL"]);
                statistics.OpenPurchasePrintCount = qs.QueryToInt("SELECT COUNT(ID) FROM MOV_PURCHASE WHERE PURCHASETYPE = 0 AND LOCKED < 1");

                // Order proposals are rows of MOV_PURCHASE_ADVICES with no PURCHASEPOSID, counted
                // only under the Purchases right.
                statistics.OrderProposalCount = qs.QueryToInt("SELECT COUNT(ID) FROM MOV_PURCHASE_ADVICES WHERE PURCHASEPOSID IS NULL");
            }

            // Awaiting the finished task again yields the same statistics object filled above, so
            // the result includes the open-document figures.
            return await salesDataTask;
        }
    }
}
