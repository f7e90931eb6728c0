/*
 * Reads customer turnover figures from database routines and views and shapes them into value
 * objects for one customer, for all customers and for the dashboard. Each public method opens a
 * connection for the request through DatabaseConnectionsService, runs its query, blocks until the
 * reader is drained, and closes the connection before returning. Get and GetAll first require the
 * customer ViewStatistics claim and throw HttpMissingUserRightsException without it.
 * GetDashboardData fills the top-customer figures only for callers holding the dashboard view,
 * customer view and turnover rights.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welrotix.Erp.Core.Modules.Customers.Constants;
using Welrotix.Erp.Core.Modules.Customers.ValueObjects;
using Welrotix.Erp.Core.Modules.Dashboard.Constants;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Entities;
using Welrotix.Erp.Foundation.Exceptions;
using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Erp.Core.Modules.Security.Extensions;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.Customers.Services
{
    /// <summary>
    /// Holds no fields; every call builds its own connection, command and result.
    /// </summary>
    public class CustomerStatisticsService
    {
        public CustomerStatistics Get(int customerId, HttpRequestMessage message)
        {
            // The check runs before any connection is opened, so a caller without ViewStatistics
            // never reaches the database.
            if (!Thread.CurrentPrincipal.Identity.HasClaim(Customers.Constants.UserRights.ViewStatistics.ToClaim()))
                throw new HttpMissingUserRightsException();

            var connection = DatabaseConnectionsService.GetConnection(message);

            var statistics = new CustomerStatistics() { CustomerId = customerId };
            // Captured before the query and used below to date each of the twelve MONTH columns.
            int currentMonth = DateTime.Now.Month;

            int currentYear = DateTime.Now.Year;

            // The routine is selected from like a table, with customerId written into the SQL text
            // as its decimal string; for example, 42 gives SP_DERP_CUSTOMERTURNOVERBYID(42).
            var query = "select * from SP_DERP_CUSTOMERTURNOVERBYID("+ Convert.ToString(customerId) +")";

            var command = connection.CreateCommand();
            command.CommandText = query;

            // If execution fails, task.Result throws inside this continuation and faults it.
            // Task.WaitAll below then throws an AggregateException to the caller.
            var readTask = command.ExecuteReaderAsync().ContinueWith((task) =>
            {
                var reader = task.Result;
                // Expects one row for the customer. Each row read appends twelve RevenueOfMonth
                // entries and overwrites both totals.
                while (reader.Read())
                {
                    try
                    {
                       // Column MONTHi holds calendar month i. Months up to the current one are
                       // dated this year and later ones last year. For example, in April
                       // (currentMonth 4), MONTH1 to MONTH4 get the current year and MONTH5 to
                       // MONTH12 the previous one.
                       for(int i=1; i <= 12; i++)
                        {
                            statistics.RevenueOfLastMonths.Add(new RevenueOfMonth
                            {
                                Year = i <= currentMonth ? currentYear : currentYear - 1,
                                Month = i,
                                Revenue = Convert.ToDecimal(reader["MONTH" + Convert.ToString(i)])
                            });
                        }
                        statistics.TotalRevenue = Convert.ToDecimal(reader["TURNOVERTOTAL"]);
                        statistics.CurrentBalance = Convert.ToDecimal(reader["BALANCE"]);
                    }
                    catch
                    {

                    }
                }

                // The reader is closed inside the continuation, so it is finished before WaitAll
                // returns and the command and connection are disposed.
                reader.Close();
                reader.Dispose();
            });

            // Blocking keeps Get synchronous; the connection must stay open until the continuation
            // has read every row.
            Task.WaitAll(readTask);
            command.Dispose();

            connection.Close();
            connection.Dispose();

            return statistics;
        }
        /// <summary>
        /// Same flow as Get, but over the V_DERP_CUSTOMERTURNOVER_LAST12 view, producing one
        /// CustomerStatistics per row keyed by CUSTID.
        /// </summary>
        public List<CustomerStatistics> GetAll(HttpRequestMessage message)
        {
            if (!Thread.CurrentPrincipal.Identity.HasClaim(Customers.Constants.UserRights.ViewStatistics.ToClaim()))
                throw new HttpMissingUserRightsException();

            var connection = DatabaseConnectionsService.GetConnection(message);

            var statistics = new List<CustomerStatistics>();
            int currentMonth = DateTime.Now.Month;

            int currentYear = DateTime.Now.Year;

            var query = "select * from V_DERP_CUSTOMERTURNOVER_LAST12";

            var command = connection.CreateCommand();
            command.CommandText = query;

            var readTask = command.ExecuteReaderAsync().ContinueWith((task) =>
            {
                var reader = task.Result;
                while (reader.Read())
                {
                    try
                    {
                        // A fresh object is made per row and added only after every column has
                        // converted, so a row that throws in the try block is left out entirely.
                        var info = new CustomerStatistics();
                        // Months are dated as in Get, using the month and year captured at the
                        // start of this call.
                        for (int i = 1; i <= 12; i++)
                        {
                            info.RevenueOfLastMonths.Add(new RevenueOfMonth
                            {
                                Year = i <= currentMonth ? currentYear : currentYear - 1,
                                Month = i,
                                Revenue = Convert.ToDecimal(reader["MONTH" + Convert.ToString(i)])
                            });
                        }
                        info.CustomerId = Convert.ToInt32(reader["CUSTID"]);
                        info.TotalRevenue = Convert.ToDecimal(reader["TURNOVERTOTAL"]);
                        info.CurrentBalance = Convert.ToDecimal(reader["BALANCE"]);
                        statistics.Add(info);
                    }
                    catch
                    {

                    }
                }

                reader.Close();
                reader.Dispose();
            });

            Task.WaitAll(readTask);
            command.Dispose();

            connection.Close();
            connection.Dispose();

            // Rows keep the order the view returns them in; an empty view gives an empty list.
            return statistics;
        }

        /// <summary>
        /// Blocks on the async worker, whose awaits do not resume on the caller's context, and
        /// closes the connection only after both top-customer queries have run.
        /// </summary>
        public CustomerDashboardStatistics GetDashboardData(HttpRequestMessage message)
        {
            // Unlike Get and GetAll, no right is checked before connecting. The rights test inside
            // getDashboardDataAsync gates only the top-customer queries.
            var connection = DatabaseConnectionsService.GetConnection(message);
            // The user group is looked up for the request's database and passed to the dashboard
            // routine.
            var data = getDashboardDataAsync(connection, Thread.CurrentPrincipal.Identity.GetUserGroup(message.DatabaseId())).Result;
            connection.Close();
            connection.Dispose();
            return data;
        }

        /// <summary>
        /// Runs the dashboard routine first. Then, only for callers with all three rights, it runs
        /// two top-customer queries on the same open connection. The caller owns the connection and
        /// closes it.
        /// </summary>
        private async Task<CustomerDashboardStatistics> getDashboardDataAsync(DbConnection connection, int userGroup)
        {
            // The user group is written into the SQL text; for example, group 3 gives
            // SP_DERP_DASHB_CUSTOMER(3);.
            var query = "select * from SP_DERP_DASHB_CUSTOMER(" + userGroup + ");";

            var customerDataCommand = connection.CreateCommand();
            customerDataCommand.CommandText = query;

            // The continuation both reads and disposes the reader and command, so the awaited
            // value is a finished object and nothing from this query stays open.
            var statistics = await customerDataCommand.ExecuteReaderAsync().ContinueWith((task) =>
            {
                var reader = task.Result;
                var result = new CustomerDashboardStatistics();

                // Each row overwrites all six figures; with one row, the figures are simply that
                // row's values.
                while (reader.Read())
                {
                    try
                    {
                        // DBNull is tested before converting because Convert.ToInt32 cannot take
                        // it. The nullable result lets the dashboard tell a missing count from 0.
                        result.CustomerCount = reader["CUSTOMER_COUNT"] is DBNull ? (int?)null : Convert.ToInt32(reader["CUSTOMER_COUNT"]);
                        result.InterestedCount = reader["INTERESTED_COUNT"] is DBNull ? (int?)null : Convert.ToInt32(reader["INTERESTED_COUNT"]);
                        result.CustomersWithTurnover = reader["CUSTOMER_TURNOVER_COUNT"] is DBNull ? (int?)null : Convert.ToInt32(reader["CUSTOMER_TURNOVER_COUNT"]);
                        result.NewCustomersWithTurnover = reader["NEW_CUSTOMER_TURNOVER_COUNT"] is DBNull ? (int?)null : Convert.ToInt32(reader["NEW_CUSTOMER_TURNOVER_COUNT"]);
                        result.AverageTurnoverCurrentYear = reader["AVERAGE_TURNOVER_CURRENTYEAR"] is DBNull ? (decimal?)null : Convert.ToDecimal(reader["AVERAGE_TURNOVER_CURRENTYEAR"]);
                        result.AverageTurnoverLastYear = reader["AVERAGE_TURNOVER_LASTYEAR"] is DBNull ? (decimal?)null : Convert.ToDecimal(reader["AVERAGE_TURNOVER_LASTYEAR"]);
                    }
                    catch
                    {
                    }
                }

                reader.Close();
                reader.Dispose();
                customerDataCommand.Dispose();

                return result;
            }).ConfigureAwait(false);

            // QueryService wraps the same connection, which is still open because the caller
            // closes it only after this method returns.
            var queryService = new QueryService(connection);

            // Lacking any one of the three rights returns the counts with both top-customer
            // entries left as the empty objects the constructor made.
            if (!Thread.CurrentPrincipal.Identity.HasUserRights(Modules.Dashboard.Constants.UserRights.View, Modules.Customers.Constants.UserRights.View,
                Modules.Statistics.Constants.UserRights.Turnover))
            {
                return statistics;
            }

            // Picks the customer with the largest summed net invoice total between the first and
            // last day of the current year. It counts only invoices with no ANTICIPID, customers
            // with CONTACTTYPE 0 and positive ids; ANZAHL is that customer's invoice count.
            var currentYearTop = queryService.QueryToRow(@"SELECT FIRST 1 q1.UMSATZ as UMSATZ, q1.Anzahl as ANZAHL, BAS_CUSTOMERS.NAME1 as NAME 
            FROM (SELECT BAS_CUSTOMERS.id, COUNT(MOV_INVOICES.id) as Anzahl, CAST(SUM(MOV_INVOICES.TOTALNET) as FLOAT) as UMSATZ 
               FROM BAS_CUSTOMERS
               INNER JOIN MOV_INVOICES ON((MOV_INVOICES.CUSTID = BAS_CUSTOMERS.ID) AND (MOV_INVOICES.ANTICIPID is null))   
               WHERE ((BAS_CUSTOMERS.CONTACTTYPE=0)) AND (BAS_CUSTOMERS.ID>0) AND
               ((MOV_INVOICES.INVDATE >= '" + DateTime.Now.FirstDayOfYear().ToShortDateString() +
                                @"') AND (MOV_INVOICES.INVDATE <= '" + DateTime.Now.LastDayOfYear().ToShortDateString() + @"'))
               GROUP BY id) q1
               INNER JOIN BAS_CUSTOMERS ON (BAS_CUSTOMERS.ID = q1.id)   
            ORDER BY UMSATZ DESC "
                );

            // The row is indexed by the column aliases UMSATZ, ANZAHL and NAME given in the SELECT
            // above.
            statistics.CustomerTopTurnoverCurrentYear.Name = Convert.ToString(currentYearTop["NAME"]);
            statistics.CustomerTopTurnoverCurrentYear.Turnover = Convert.ToDecimal(currentYearTop["UMSATZ"]);
            statistics.CustomerTopTurnoverCurrentYear.SoldAmount = Convert.ToInt32(currentYearTop["ANZAHL"]);

            // Same query over the previous calendar year.
            var lastYearTop = queryService.QueryToRow(@"SELECT FIRST 1 q1.UMSATZ as UMSATZ, q1.Anzahl as ANZAHL, BAS_CUSTOMERS.NAME1 as NAME 
            FROM (SELECT BAS_CUSTOMERS.id, COUNT(MOV_INVOICES.id) as Anzahl, CAST(SUM(MOV_INVOICES.TOTALNET) as FLOAT) as UMSATZ 
               FROM BAS_CUSTOMERS
               INNER JOIN MOV_INVOICES ON((MOV_INVOICES.CUSTID = BAS_CUSTOMERS.ID) AND (MOV_INVOICES.ANTICIPID is null))   
               WHERE ((BAS_CUSTOMERS.CONTACTTYPE=0)) AND (BAS_CUSTOMERS.ID>0) AND
               ((MOV_INVOICES.INVDATE >= '" + DateTime.Now.PreviousYear().FirstDayOfYear().ToShortDateString() +
                                 @"') AND (MOV_INVOICES.INVDATE <= '" + DateTime.Now.PreviousYear().LastDayOfYear().ToShortDateString() +
                                 @"'))
               GROUP BY id) q1
               INNER JOIN BAS_CUSTOMERS ON (BAS_CUSTOMERS.ID = q1.id)   
            ORDER BY UMSATZ DESC "
                );

            // Fills the last-year entry the same way from the previous year's row.
            statistics.CustomerTopTurnoverLastYear.Name = Convert.ToString(lastYearTop["NAME"]);
            statistics.CustomerTopTurnoverLastYear.Turnover = Convert.ToDecimal(lastYearTop["UMSATZ"]);
            statistics.CustomerTopTurnoverLastYear.SoldAmount = Convert.ToInt32(lastYearTop["ANZAHL"]);

            return statistics;
        }
    }
}
