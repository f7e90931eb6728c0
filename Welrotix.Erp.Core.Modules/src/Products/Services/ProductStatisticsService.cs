/*
 * Computes revenue statistics for products from the invoice tables, and builds a product dashboard
 * summary. Each public method gets its own connection from the request through
 * DatabaseConnectionsService and closes that connection at the end of a normal run. Get and GetAll
 * first check the ViewStatistics claim on the current thread principal, and their revenue queries
 * leave out invoices that have an ANTICIPID. Rows that fail to convert fall into empty catch
 * blocks and are dropped. Bad data therefore makes a result shorter rather than raising an error.
 * AddParameter is the shared helper that binds named values to commands.
 */
using System;
using System.Data.Common;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrotix.Erp.Core.Modules.Security.Extensions;
using Welrotix.Erp.Core.Modules.Products.Constants;
using Welrotix.Erp.Core.Modules.Products.ValueObjects;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Exceptions;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Modules.Products.Services
{
    /// <summary>
    /// Holds no fields, so a new instance per call, as the controller creates, shares no state
    /// between requests.
    /// </summary>
    public class ProductStatisticsService
    {
        /// <summary>
        /// Fills TotalRevenue from a sum over all invoice positions of the product, for all time.
        /// Fills RevenueOfLastMonths with one entry per year and month inside a window of about one
        /// year ending now.
        /// </summary>
        public ProductStatistics Get(int productId, HttpRequestMessage message)
        {
            // The check comes before any database work, and the controller relies on it for access
            // control.
            if (!Thread.CurrentPrincipal.Identity.HasClaim(UserRights.ViewStatistics.ToClaim()))
            {
                throw new HttpMissingUserRightsException();
            }

            // This method owns the connection: it closes and disposes it after both queries have
            // finished.
            var connection = DatabaseConnectionsService.GetConnection(message);

            // ProductId is set before any query runs, so a product without invoices still returns
            // an object carrying its id.
            var statistics = new ProductStatistics {ProductId = productId};

            // SUM without GROUP BY always yields exactly one row. When the product has no matching
            // positions, that row holds NULL.
            var totalRevenueSql =
                "select sum(positions.TOTAL) as TOTALNET" +
                " from MOV_INVOICES invoices" +
                " inner join MOV_INVOICES_POSITIONS positions ON (positions.INVID = invoices.ID)" +
                "where (invoices.ANTICIPID is null) and (positions.ARTID  = @productId)" ;

            // The start is the date one year back passed through BeginOfDay, and the end is the
            // current moment. The window can therefore touch thirteen calendar months: part of the
            // month a year ago and part of the current one.
            var revenueForMonthsFromDate = DateTime.Now.AddYears(-1).BeginOfDay();
            var revenueForMonthsToDate = DateTime.Now;
            // LABEL joins the extracted year and month with a dot, with no zero padding on the
            // month. The reader splits it again at the dot. Both ends of the date range are
            // inclusive.
            var revenueForMonthsSql =
                "select EXTRACT(YEAR FROM invoices.INVDATE) || '.' ||  EXTRACT(MONTH FROM invoices.INVDATE) as LABEL, sum(positions.TOTAL) as REVENUE" +
                " from MOV_INVOICES invoices" +
                " inner join MOV_INVOICES_POSITIONS positions ON (positions.INVID = invoices.ID)" +
                "  where (invoices.INVDATE >= @fromDate)" +
                " and (invoices.INVDATE <= @toDate)" +
                " and (invoices.ANTICIPID is null)" +
                " and (positions.ARTID  = @productId)" +
                " group by LABEL";

            // Both commands run on the same connection, one after the other (a Firebird connection
            // serves one call at a time); each continuation closes its own reader and command, and
            // the connection is only closed after both have finished.
            var totalRevenueCommand = connection.CreateCommand();
            totalRevenueCommand.CommandText = totalRevenueSql;
            // The parameter name must match the @productId placeholder in the SQL text.
            AddParameter(totalRevenueCommand, "@productId", productId);
            var getTotalRevenue = totalRevenueCommand
                .ExecuteReaderAsync()
                .ContinueWith(task =>
                {
                    // If the query failed, task.Result rethrows the error inside an
                    // AggregateException. The continuation then faults, and Wait below passes that
                    // on.
                    var reader = task.Result;

                    // A NULL sum makes Convert.ToDecimal throw on DBNull, and the catch turns that
                    // into a revenue of 0.
                    while (reader.Read())
                    {
                        try
                        {
                            statistics.TotalRevenue = Convert.ToDecimal(reader["TOTALNET"]);
                        }
                        catch
                        {
                            statistics.TotalRevenue = 0M;
                        }
                    }

                    reader.Close();
                    reader.Dispose();
                    totalRevenueCommand.Dispose();
                });

            // Wait rethrows any failure from the first query or its reading. That ends Get before
            // the second command is created.
            getTotalRevenue.Wait();

            var revenueForMonthsCommand = connection.CreateCommand();
            revenueForMonthsCommand.CommandText = revenueForMonthsSql;
            // Three parameters are bound here, one for each placeholder in revenueForMonthsSql.
            AddParameter(revenueForMonthsCommand, "@fromDate", revenueForMonthsFromDate);
            AddParameter(revenueForMonthsCommand, "@toDate", revenueForMonthsToDate);
            AddParameter(revenueForMonthsCommand, "@productId", productId);
            var getRevenueForMonths = revenueForMonthsCommand
                .ExecuteReaderAsync()
                .ContinueWith(task =>
                {
                    var reader = task.Result;

                    while (reader.Read())
                    {
                        try
                        {
                            // The part before the dot becomes Year and the part after it becomes
                            // Month. A missing part, or a NULL label that converts to an empty
                            // string, makes Convert.ToInt32 throw, and that month is skipped.
                            var labelParts = Convert.ToString(reader["LABEL"]).Split('.');

                            statistics.RevenueOfLastMonths.Add(new RevenueOfMonth
                            {
                                Year = Convert.ToInt32(labelParts[0]),
                                Month = Convert.ToInt32(labelParts[1]),
                                Revenue = Convert.ToDecimal(reader["REVENUE"])
                            });
                        }
                        catch
                        {
                            // skipped
                        }
                    }

                    reader.Close();
                    reader.Dispose();
                    revenueForMonthsCommand.Dispose();
                });
            
            // getTotalRevenue has already completed by this point, so this call only waits for the
            // monthly query. A fault there surfaces as an AggregateException.
            Task.WaitAll(getTotalRevenue, getRevenueForMonths);

            connection.Close();
            connection.Dispose();

            return statistics;
        }
        
        /// <summary>
        /// Returns one ProductStatistics for every article with ID &gt; 0 in BAS_ARTICLES. Its
        /// three queries run synchronously, one after another, on one connection. Unlike Get, the
        /// monthly query finds the article through MOV_ORDERS_POSITIONS rather than through the
        /// invoice position's ARTID.
        /// </summary>
        public List<ProductStatistics> GetAll(HttpRequestMessage message)
        {
            if (!Thread.CurrentPrincipal.Identity.HasClaim(UserRights.ViewStatistics.ToClaim()))
            {
                throw new HttpMissingUserRightsException();
            }

            var connection = DatabaseConnectionsService.GetConnection(message);

            // The dictionary is keyed by article id, so each grouped revenue row goes straight to
            // its product. A duplicate id makes Add throw, the catch skips that row, and the first
            // entry is kept.
            var statistics = new Dictionary<int, ProductStatistics>();

            var articlesSql =
                "select ID from BAS_ARTICLES where ID > 0";
            
            using (var articlesCommand = connection.CreateCommand())
            {
                articlesCommand.CommandText = articlesSql;

                using (var articlesReader = articlesCommand.ExecuteReader())
                {
                    while (articlesReader.Read())
                    {
                        try
                        {
                            // A NULL or non-integer ID throws here, so that article gets no entry.
                            var id = articlesReader.GetInt32(0);

                            statistics.Add(id, new ProductStatistics { ProductId = id });
                        }
                        catch
                        {
                            // skipped
                        }
                    }

                    articlesReader.Close();
                }
            }

            // Groups by ARTID, so each article has one row with its revenue over all time.
            var totalRevenueSql =
                "select positions.ARTID, sum(positions.TOTAL) as TOTALNET" +
                " from MOV_INVOICES invoices" +
                " inner join MOV_INVOICES_POSITIONS positions ON (positions.INVID = invoices.ID)" +
                " where (invoices.ANTICIPID is null) and positions.ARTID > 0" +
                " group by positions.ARTID";

            using (var totalRevenueCommand = connection.CreateCommand())
            {
                totalRevenueCommand.CommandText = totalRevenueSql;

                using (var totalRevenueReader = totalRevenueCommand.ExecuteReader())
                {
                    while (totalRevenueReader.Read())
                    {
                        try
                        {
                            // An ARTID missing from the dictionary throws KeyNotFoundException and
                            // its revenue is dropped. The sum is rounded to two decimals with
                            // Math.Round's default to-even rule, so 12.345 becomes 12.34 and
                            // 12.355 becomes 12.36. Get does not round.
                            statistics[totalRevenueReader.GetInt32(0)].TotalRevenue = Math.Round(totalRevenueReader.GetDecimal(1), 2);
                        }
                        catch
                        {
                            // skipped
                        }
                    }

                    totalRevenueReader.Close();
                }
            }

            // Same window as in Get: from one year back, passed through BeginOfDay, up to now.
            var revenueForMonthsFromDate = DateTime.Now.AddYears(-1).BeginOfDay();
            var revenueForMonthsToDate = DateTime.Now;
            
            // Year and month come back as separate columns, so no label has to be parsed. BETWEEN
            // includes both ends, like the >= and <= in Get.
            var revenueForMonthsSql =
                "select op.ARTID, EXTRACT(YEAR FROM i.INVDATE) as SYEAR, EXTRACT(MONTH FROM i.INVDATE) as SMONTH, sum(ip.TOTAL) as REVENUE" +
                " from MOV_INVOICES i" +
                " join MOV_INVOICES_POSITIONS ip ON (ip.INVID = i.ID)" +
                " join MOV_ORDERS_POSITIONS op on (op.id = ip.ORDPOSID)" +
                " where (i.INVDATE between @fromDate and @toDate)" +
                " and (i.ANTICIPID is null)" +
                " and (op.ARTID  > 0)" +
                " group by SYEAR, SMONTH, op.ARTID";

            using (var revenueForMonthsCommand = connection.CreateCommand())
            {
                revenueForMonthsCommand.CommandText = revenueForMonthsSql;
                AddParameter(revenueForMonthsCommand, "@fromDate", revenueForMonthsFromDate);
                AddParameter(revenueForMonthsCommand, "@toDate", revenueForMonthsToDate);
                revenueForMonthsCommand.Prepare();
                using (var revenueForMonthsReader = revenueForMonthsCommand.ExecuteReader())
                {
                    while (revenueForMonthsReader.Read())
                    {
                        try
                        {
                            // Rows for articles without an entry in the dictionary, and rows whose
                            // columns fail to convert, are skipped.
                            statistics[revenueForMonthsReader.GetInt32(0)].RevenueOfLastMonths.Add(new RevenueOfMonth
                            {
                                Year = revenueForMonthsReader.GetInt32(1),
                                Month = revenueForMonthsReader.GetInt32(2),
                                Revenue = revenueForMonthsReader.GetDecimal(3)
                            });
                        }
                        catch
                        {
                            //skipped
                        }
                    }

                    revenueForMonthsReader.Close();
                }
            }

            connection.Close();
            connection.Dispose();

            // The order of the list follows the dictionary's enumeration. Articles without
            // invoices are still included, with their default revenue and no monthly entries.
            return statistics.Values.ToList();
        }

        /// <summary>
        /// Blocks on the async helper through .Result, so any failure there arrives as an
        /// AggregateException. The user group comes from the identity's group for the request's
        /// database id. Unlike Get and GetAll, this method checks no claim up front.
        /// </summary>
        public ProductDashboardStatistics GetDashboardData(HttpRequestMessage message)
        {
            var connection = DatabaseConnectionsService.GetConnection(message);
            ProductDashboardStatistics result = getDashboardDataAsync(connection, Thread.CurrentPrincipal.
                                                                                       Identity.
                                                                                       GetUserGroup(message.DatabaseId())).
                Result;
            connection.Close();
            connection.Dispose();
            return result;
        }

        /// <summary>
        /// Fills the current figures from the SP_DERP_DASHB_ARTICLE procedure for the given user
        /// group. The last-year top articles and SoldCount are added only when HasUserRights
        /// accepts the dashboard view, product view and statistics turnover rights. Otherwise they
        /// stay empty, as the constructor created them.
        /// </summary>
        private async Task<ProductDashboardStatistics> getDashboardDataAsync(DbConnection connection, int userGroup)
        {
            var productDataSql =
                "SELECT * FROM SP_DERP_DASHB_ARTICLE(@userGroup);";

            var productDataCommand = connection.CreateCommand();
            productDataCommand.CommandText = productDataSql;
            AddParameter(productDataCommand, "@userGroup", userGroup);
            // ConfigureAwait(false) lets the rest of the method continue without returning to the
            // captured context. GetDashboardData is blocking that context with .Result.
            var statistics = await productDataCommand
                .ExecuteReaderAsync()
                .ContinueWith(task =>
                {
                    var reader = task.Result;
                    var result = new ProductDashboardStatistics();
                    // Every row returned is read, so if the procedure yields several rows, the
                    // last one wins. A conversion failure partway through a row skips the rest of
                    // that row but keeps the fields already set.
                    while (reader.Read())
                    {
                        try
                        {
                            // Each DBNull maps to null instead of reaching Convert, which would
                            // throw on it.
                            result.Count = reader["PRODUCTS_TOTAL"] is DBNull ? 
                                (int?)null : Convert.ToInt32(reader["PRODUCTS_TOTAL"]);

                            result.TopSoldArticle.Name = reader["TOP_SOLD_NAME"] is DBNull ? 
                                null : Convert.ToString(reader["TOP_SOLD_NAME"]);
                            result.TopSoldArticle.SoldAmount = reader["TOP_SOLD_SOLDAMOUNT"] is DBNull ? 
                                (int?)null : Convert.ToInt32(reader["TOP_SOLD_SOLDAMOUNT"]);
                            result.TopSoldArticle.Turnover = reader["TOP_SOLD_TURNOVER"] is DBNull ? 
                                (decimal?)null : Convert.ToDecimal(reader["TOP_SOLD_TURNOVER"]);

                            result.TopTurnoverArticle.Name = reader["TOP_TURNOVER_NAME"] is DBNull ? 
                                null : Convert.ToString(reader["TOP_TURNOVER_NAME"]);
                            result.TopTurnoverArticle.SoldAmount = reader["TOP_TURNOVER_SOLDAMOUNT"] is DBNull ? 
                                (int?)null : Convert.ToInt32(reader["TOP_TURNOVER_SOLDAMOUNT"]);
                            result.TopTurnoverArticle.Turnover = reader["TOP_TURNOVER_TURNOVER"] is DBNull ? 
                                (decimal?)null : Convert.ToDecimal(reader["TOP_TURNOVER_TURNOVER"]);
                        }
                        catch
                        {
                            // skipped
                        }
                    }

                    reader.Close();
                    reader.Dispose();
                    productDataCommand.Dispose();

                    return result;
                }).ConfigureAwait(false);

            // QueryService runs on the same connection, which GetDashboardData closes after this
            // method returns.
            var queryService = new QueryService(connection);

            // Without these rights, only the procedure's figures are returned.
            if (!Thread.CurrentPrincipal.Identity.HasUserRights(Dashboard.Constants.UserRights.View,
                Constants.UserRights.View, Statistics.Constants.UserRights.Turnover))
                return statistics;

            // last year sold article
            #region SELECT FOR LAST YEAR SOLD ARTICLE
            var dataset = queryService
                .QueryToRow(@"SELECT art.DESCRIPTION, ums.UMSATZ, ums.ANZAHL
            FROM (
                SELECT FIRST 1 ip.ARTID, sum(ip.TOTAL) AS UMSATZ, sum(ip.AMOUNT) AS ANZAHL
                FROM MOV_INVOICES i
                LEFT JOIN MOV_INVOICES_POSITIONS ip ON ip.INVID = i.ID
                WHERE i.INVDATE BETWEEN CAST('01.01.' || (EXTRACT(YEAR FROM CURRENT_DATE) - 1) as DATE) AND CAST('31.12.' || (EXTRACT(YEAR FROM CURRENT_DATE) - 1) as DATE)
                GROUP BY ip.ARTID
                ORDER BY sum(ip.AMOUNT) DESC
                ) ums
            LEFT JOIN BAS_ARTICLES art ON art.ID = ums.ARTID");
            // The query takes the single article with the highest summed AMOUNT on invoices dated
            // from 1 January through 31 December of the previous calendar year. The two dates are
            // built as strings from the current year minus one.
            statistics.TopSoldArticleLastYear.Name = Convert.ToString(dataset["DESCRIPTION"]);
            statistics.TopSoldArticleLastYear.SoldAmount = Convert.ToInt32(dataset["ANZAHL"]);
            statistics.TopSoldArticleLastYear.Turnover = Convert.ToDecimal(dataset["UMSATZ"]);
            #endregion
            // last year turnover article
            #region SELECT FOR LAST YEAR TURNOVER
            dataset = queryService
                .QueryToRow(@"SELECT art.DESCRIPTION, Umsatz.UMSATZ, Umsatz.ANZAHL
            FROM (
                SELECT FIRST 1 ip.ARTID, sum(ip.TOTAL) AS UMSATZ, sum(ip.AMOUNT) AS ANZAHL
                FROM MOV_INVOICES i
                LEFT JOIN MOV_INVOICES_POSITIONS ip ON ip.INVID = i.ID
                WHERE i.INVDATE BETWEEN CAST('01.01.' || (EXTRACT(YEAR FROM CURRENT_DATE) - 1) AS DATE) AND CAST('31.12.' || (EXTRACT(YEAR FROM CURRENT_DATE) - 1) AS DATE)
                GROUP BY ip.ARTID
                ORDER BY sum(ip.TOTAL) DESC
                ) Umsatz
            LEFT JOIN BAS_ARTICLES art ON art.ID = Umsatz.ARTID
            ");
            // Same previous-year window, but the top article here is the one with the highest
            // summed TOTAL.
            statistics.TopTurnoverArticleLastYear.Name = Convert.ToString(dataset["DESCRIPTION"]);
            statistics.TopTurnoverArticleLastYear.SoldAmount = Convert.ToInt32(dataset["ANZAHL"]);
            statistics.TopTurnoverArticleLastYear.Turnover = Convert.ToDecimal(dataset["UMSATZ"]);
            #endregion
            // The inner query yields one row per ARTID above zero that appears on any invoice
            // position, and the outer COUNT counts those rows. Positions for articles 4, 4 and 9
            // give 2. No date limit applies.
            var soldCountobj = queryService.QueryToObject(@"SELECT COUNT(ANZAHL) FROM (SELECT COUNT(ARTID) ANZAHL FROM MOV_INVOICES_POSITIONS GROUP BY ARTID HAVING ARTID > 0)");
            statistics.SoldCount = soldCountobj is DBNull ? null : (int?)Convert.ToInt32(soldCountobj);
            return statistics;
        }

        /// <summary>
        /// Creates the parameter through the command, so its type fits the provider in use. The
        /// provider infers the database type from the object's runtime type.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
