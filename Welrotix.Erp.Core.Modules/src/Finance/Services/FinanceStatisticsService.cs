/*
 * Gathers the finance dashboard figures for the current user. GetDashboardData opens a connection
 * for the request, blocks on the async builder and then closes the connection. The builder reads
 * balances and amounts from a stored procedure filtered by the user's group. Depending on the
 * rights the current principal holds, it then adds booking dates, open liability and claim counts,
 * a combined net figure and open bank transfer totals, using further queries over the same
 * connection. Without the view rights checked first, it returns an empty statistics object.
 */
using System;
using System.Data.Common;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welrotix.Erp.Core.Modules.Dashboard;
using Welrotix.Erp.Core.Modules.Debit.Constants;
using Welrotix.Erp.Core.Modules.Finance.ValueObjects;
using Welrotix.Erp.Core.Modules.PurchaseInvoices.Constants;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;

namespace Welrotix.Erp.Core.Modules.Finance.Services
{
    public class FinanceStatisticsService
    {
        /// <summary>
        /// Waits on Result; the connection stays open until the task completes because the builder
        /// runs every query on it.
        /// </summary>
        public FinanceDashboardStatistics GetDashboardData(HttpRequestMessage message)
        {
            var connection = DatabaseConnectionsService.GetConnection(message);
            var response = getDashboardDataAsync(connection, Thread.CurrentPrincipal.Identity.GetUserGroup(message.DatabaseId())).Result;

            connection.Close();
            connection.Dispose();

            return response;
        }

        /// <summary>
        /// Fields that the caller's rights do not allow are never assigned and stay null in the
        /// returned object.
        /// </summary>
        private async Task<FinanceDashboardStatistics> getDashboardDataAsync(DbConnection connection, int userGroup)
        {
            var sql = "SELECT * FROM SP_DERP_DASHB_FINANCE(@userGroup)";

            var financeDataCommand = connection.CreateCommand();
            financeDataCommand.CommandText = sql;
            var userGroupParameter = financeDataCommand.CreateParameter();
            userGroupParameter.ParameterName = "@userGroup";
            userGroupParameter.Value = userGroup;
            financeDataCommand.Parameters.Add(userGroupParameter);
            // The continuation maps every row onto one result object, so with several rows the
            // last row wins, and with none every field stays null.
            var financeData = await financeDataCommand.ExecuteReaderAsync().ContinueWith((task) =>
            {
                var reader = task.Result;
                var result = new FinanceDashboardStatistics();
                while (reader.Read())
                {
                    // If a column is missing or fails to convert, the rest of that row is skipped,
                    // and fields already assigned keep their values.
                    try
                    {
                        result.PosAccountBalance = reader["POSACCOUNTBALANCE"] is DBNull ? null : (decimal?)Convert.ToDecimal(reader["POSACCOUNTBALANCE"]);
                        result.BankAccountName = reader["BANKACCOUNTNAME"] is DBNull ? null : Convert.ToString(reader["BANKACCOUNTNAME"]);
                        result.BankAccountBalance = reader["BANKACCOUNTBALANCE"] is DBNull ? null : (decimal?)Convert.ToDecimal(reader["BANKACCOUNTBALANCE"]);

                        result.OpenLiabilitiesAmount = reader["OPENLIABILITIES"] is DBNull ? null : (decimal?)Convert.ToDecimal(reader["OPENLIABILITIES"]);
                        result.OpenClaimsAmount = reader["OPENCLAIMSAMOUNT"] is DBNull ? null : (decimal?)Convert.ToDecimal(reader["OPENCLAIMSAMOUNT"]);
                        result.TotalNet = reader["TOTALNET"] is DBNull ? null : (decimal?)Convert.ToDecimal(reader["TOTALNET"]);
                    }
                    catch
                    {
                    }
                }

                // The reader and the command are released inside the continuation, so the
                // connection is free for the QueryService calls that follow.
                reader.Close();
                reader.Dispose();
                financeDataCommand.Dispose();
                return result;
            }).ConfigureAwait(false);

            var queryService = new QueryService(connection);

            // This check comes after the stored procedure has run, so a user without these rights
            // gets a fresh empty object and the data already read is discarded.
            if (!Thread.CurrentPrincipal.Identity.HasUserRights(Dashboard.Constants.UserRights.View, Constants.UserRights.View))
                return new FinanceDashboardStatistics();

            // The two queries split bookings by BANKACCOUNT: positive values give BankAccountDate
            // and zero gives PosAccountDate.
            financeData.BankAccountDate = queryService.QueryToDateTime("SELECT MAX(BOOKINGDATE) FROM MOV_BANKINGPAYMENTS WHERE BANKACCOUNT > 0");
            financeData.PosAccountDate = queryService.QueryToDateTime("SELECT MAX(BOOKINGDATE) FROM MOV_BANKINGPAYMENTS WHERE BANKACCOUNT = 0");

            if (Thread.CurrentPrincipal.Identity.HasUserRights(PurchaseInvoices.Constants.UserRights.View))
            {
                // Counts purchase invoices that are due with pay state below 30, or that have pay
                // state 40, and subtracts the number of state-10 banking records linked to them;
                // 12 invoices with 3 such records give 9.
                financeData.OpenLiabilitiesCount = queryService.QueryToInt(@"
                SELECT (COUNT(ID)-SUM(BANKRECCOUNT)) FROM (SELECT MOV_PURCHINVOICES.ID, MOV_PURCHINVOICES.TOTALGROSS, COALESCE(
                     (SELECT SUM(AMOUNT) FROM MOV_PAYMENTS WHERE MOV_PAYMENTS.CUSTID=MOV_PURCHINVOICES.SUPPLIERID AND MOV_PAYMENTS.PURINVID = MOV_PURCHINVOICES.ID),0) AS PAYED, COALESCE(
                     (SELECT COUNT(PURCHINVID) FROM MOV_BANKINGRECORDS
                     WHERE MOV_BANKINGRECORDS.CUSTID=MOV_PURCHINVOICES.SUPPLIERID AND MOV_BANKINGRECORDS.PURCHINVID = MOV_PURCHINVOICES.ID AND MOV_BANKINGRECORDS.STATE=10),0) as BANKRECCOUNT
                     FROM MOV_PURCHINVOICES
                WHERE ((MOV_PURCHINVOICES.PAYUNTILDATE <= 'NOW') and (MOV_PURCHINVOICES.PAYSTATE < 30) or (MOV_PURCHINVOICES.PAYSTATE = 40)))");
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.OPList))
            {
                // Counts reminder documents that are not executed and are due today or earlier,
                // whose invoice is locked, has a positive gross total, is marked for reminding and
                // has pay state 10 or 20.
                financeData.OpenClaimsCount = queryService.QueryToInt(@"
                SELECT COUNT(MOV_REMINDERDOCS.ID)
                FROM MOV_REMINDERDOCS
                  LEFT JOIN MOV_INVOICES on MOV_REMINDERDOCS.INVID = MOV_INVOICES.ID
                WHERE (MOV_REMINDERDOCS.EXECUTED=0) AND (MOV_REMINDERDOCS.REMINDDATE <= current_date) AND (MOV_INVOICES.LOCKED>0)
                   AND ((MOV_INVOICES.ATTEMPTSFAIL is null) OR (MOV_INVOICES.ATTEMPTSFAIL>0)) AND (MOV_INVOICES.TOTALGROSS>0)
                   AND (MOV_INVOICES.REMIND=1) AND ((MOV_INVOICES.PAYSTATE=10) OR (MOV_INVOICES.PAYSTATE=20))");
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Constants.UserRights.OPList, PurchaseInvoices.Constants.UserRights.ViewStatistics))
            {
                // Nullable arithmetic: if any operand is null the result is null. For example,
                // 1000 - 300 + 450 gives 1150.
                financeData.TotalNetIncluded = financeData.TotalNet - financeData.OpenLiabilitiesAmount + financeData.OpenClaimsAmount;
            }

            if (Thread.CurrentPrincipal.Identity.HasUserRights(Debit.Constants.UserRights.View))
            {
                // Takes banking records of kind 2 or 6 with state below 20; the aliases ANZAHL and
                // UMSATZ are the keys read back below.
                var openBanktransfers = queryService.QueryToRow(@"SELECT COUNT(ID) ANZAHL, SUM(DEPOSITAMOUNT) UMSATZ FROM MOV_BANKINGRECORDS WHERE ((KIND in (2, 6)) AND STATE<20)");

                financeData.OpenBanktransfersAmount = Convert.ToDecimal(openBanktransfers["UMSATZ"]);
                financeData.OpenBanktransfersCount = Convert.ToInt32(openBanktransfers["ANZAHL"]);
            }

            return financeData;
        }
    }
}
