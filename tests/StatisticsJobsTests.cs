/*
 * Computes customer statistics, product statistics and the dashboard over HTTP from rows the
 * constructor writes with ids 96001 and up. The constructor first deletes the range 96000 to 96999
 * from every table involved, then inserts customers, suppliers, articles, invoices, orders,
 * purchases, payments and bank rows, so each test starts from the same data. Dates are relative to
 * today, so expected totals shift when three months ago falls in the previous year. Helpers send
 * authorized GET requests, read JSON paths and sum monthly revenue; the assertions pin the sums
 * these rows must produce.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;
using CustomersRights = Welrotix.Erp.Core.Modules.Customers.Constants.UserRights;
using DashboardRights = Welrotix.Erp.Core.Modules.Dashboard.Constants.UserRights;
using FinanceRights = Welrotix.Erp.Core.Modules.Finance.Constants.UserRights;
using ProductsRights = Welrotix.Erp.Core.Modules.Products.Constants.UserRights;
using SalesRights = Welrotix.Erp.Core.Modules.Sales.Constants.UserRights;
using StatisticsRights = Welrotix.Erp.Core.Modules.Statistics.Constants.UserRights;

namespace Welrotix.Tests
{
    /// <summary>
    /// Customer and product statistics and the dashboard over HTTP, computed from documents,
    /// purchases and payments the test writes (ids 96001 and up; the only such rows in the database).
    /// </summary>
    [Collection("Host")]
    public class StatisticsJobsTests
    {
        /// <summary>
        /// Customers, suppliers and articles reuse the 96001 range, which the constructor clears
        /// before each test.
        /// </summary>
        const int CustomerA = 96001, CustomerB = 96002, Supplier = 96003, LateSupplier = 96004, TopArticle = 96001, SmallArticle = 96002;

        private readonly HostFixture host;
        private readonly DateTime today = DateTime.Today;
        private readonly DateTime threeMonthsAgo = DateTime.Today.AddMonths(-3);
        /// <summary>
        /// January 1 of the previous year, so these rows never fall into the current year.
        /// </summary>
        private readonly DateTime lastYear = new DateTime(DateTime.Today.Year - 1, 1, 1);

        public StatisticsJobsTests(HostFixture host)
        {
            this.host = host;
            // Rows are deleted before inserting, so rows left by an earlier or failed run cannot
            // clash with the inserted ids.
            foreach (var table in new[] { "MOV_INVOICES", "MOV_INVOICES_POSITIONS", "MOV_ORDERS", "MOV_ORDERS_POSITIONS", "MOV_PURCHASE", "MOV_PURCHASE_ADVICES",
                "MOV_PURCHINVOICES", "MOV_PAYMENTS", "BAS_BANKACCOUNTS", "MOV_BANKINGPAYMENTS", "MOV_BANKINGRECORDS", "MOV_REMINDERDOCS", "BAS_ARTICLES", "BAS_CUSTOMERS" })
                HostFixture.Query("DELETE FROM " + table + " WHERE ID BETWEEN 96000 AND 96999");

            insert("BAS_CUSTOMERS (ID, CONTACTTYPE, NAME1)", CustomerA, 0, "Statistik Top GmbH");
            insert("BAS_CUSTOMERS (ID, CONTACTTYPE, NAME1)", CustomerB, 0, "Statistik Zwei");
            insert("BAS_CUSTOMERS (ID, CONTACTTYPE, NAME1)", Supplier, 3, "Lieferant Statistik");
            insert("BAS_CUSTOMERS (ID, CONTACTTYPE, NAME1)", LateSupplier, 3, "Lieferant Spät");
            insert("BAS_ARTICLES (ID, ARTNO, DESCRIPTION)", TopArticle, "S-1", "Statistik-Artikel Top");
            insert("BAS_ARTICLES (ID, ARTNO, DESCRIPTION)", SmallArticle, "S-2", "Statistik-Artikel Klein");

            // Invoices: open and booked today, paid three months ago, advance (not turnover), last year.
            const string invoice = "MOV_INVOICES (ID, CUSTID, INVDATE, ANTICIPID, TOTALNET, TOTALGROSS, PAYSTATE, LOCKED, REMIND)";
            insert(invoice, 96001, CustomerA, today, null, 500000m, 595000m, 10, 1, 1);
            insert(invoice, 96002, CustomerA, threeMonthsAgo, null, 3000m, 3570m, 30, 1, 0);
            insert(invoice, 96003, CustomerB, today, null, 1000m, 1190m, 30, 0, 0);
            // Invoice 96004 sets ANTICIPID, which marks it as an advance invoice. Its 99999
            // appears in none of the expected totals or balances.
            insert(invoice, 96004, CustomerA, today, 96001, 99999m, 99999m, 30, 1, 0);
            insert(invoice, 96005, CustomerA, lastYear, null, 2000m, 2380m, 30, 1, 0);
            const string position = "MOV_INVOICES_POSITIONS (ID, INVID, ORDPOSID, ARTID, AMOUNT, TOTAL)";
            insert(position, 96001, 96001, 96001, TopArticle, 50m, 400000m);
            insert(position, 96002, 96001, 96002, SmallArticle, 500m, 100000m);
            insert(position, 96003, 96002, 96001, TopArticle, 10m, 3000m);
            insert(position, 96004, 96004, null, TopArticle, 1m, 99999m);
            insert(position, 96005, 96005, null, SmallArticle, 70m, 2000m);
            // A 95000 payment against invoice 96001 leaves 595000 − 95000 = 500000 of it open, the
            // open claims amount expected on the dashboard.
            insert("MOV_PAYMENTS (ID, CUSTID, INVID, PAYDATE, AMOUNT)", 96001, CustomerA, 96001, today, 95000m);
            insert("MOV_REMINDERDOCS (ID, INVID, REMINDDATE, EXECUTED)", 96001, 96001, today.AddDays(-1), 0);

            // Orders: an open offer, an open order, a delivered offer.
            const string order = "MOV_ORDERS (ID, CUSTID, ORDERDATE, ORDERTYPE, ORDERDELSTATE, TOTALNET)";
            insert(order, 96001, CustomerA, today, 1, 0, 700m);
            insert(order, 96002, CustomerA, today, 2, 0, 300m);
            insert(order, 96003, CustomerB, today, 1, 1, 900m);
            insert("MOV_ORDERS_POSITIONS (ID, ORDID, ARTID, AMOUNT, TOTAL)", 96001, 96002, TopArticle, 50m, 400000m);
            insert("MOV_ORDERS_POSITIONS (ID, ORDID, ARTID, AMOUNT, TOTAL)", 96002, 96002, SmallArticle, 500m, 100000m);

            // Purchases: a booked open purchase delivered a day early, a quote request; a closed purchase
            // of last year delivered a day late; a due purchase invoice.
            const string purchase = "MOV_PURCHASE (ID, SUPPLIERID, PURCHASEDATE, PURCHASETYPE, PURCHASESTATE, LOCKED, TOTALNET, DELDATE_PLANNED, DELDATE_REAL)";
            // Delivered a day before the planned date, while LateSupplier's purchase below is
            // delivered a day after it. The dashboard expects this supplier as the most accurate,
            // at 100.
            insert(purchase, 96001, Supplier, today, 0, 0, 1, 800m, today, today.AddDays(-1));
            insert(purchase, 96002, Supplier, today, 1, 0, 0, 50m, null, null);
            insert(purchase, 96003, LateSupplier, lastYear, 0, 30, 1, 10m, today, today.AddDays(1));
            insert("MOV_PURCHASE_ADVICES (ID, ARTID, AMOUNT)", 96001, TopArticle, 3m);
            insert("MOV_PURCHINVOICES (ID, SUPPLIERID, PAYUNTILDATE, PAYSTATE, TOTALGROSS)", 96001, Supplier, today.AddDays(-1), 0, 952m);

            // Cash account, the bank account booked last, a debit to draw.
            insert("BAS_BANKACCOUNTS (ID, NAME)", 96001, "Hausbank");
            insert("MOV_BANKINGPAYMENTS (ID, BANKACCOUNT, BOOKINGDATE, AMOUNT)", 96001, 0, today, 150m);
            insert("MOV_BANKINGPAYMENTS (ID, BANKACCOUNT, BOOKINGDATE, AMOUNT)", 96002, 96001, today, 1000m);
            insert("MOV_BANKINGRECORDS (ID, CUSTID, KIND, STATE, DEPOSITAMOUNT)", 96001, CustomerA, 2, 0, 75m);
        }

        private static void insert(string tableAndColumns, params object[] values)
        {
            HostFixture.Query("INSERT INTO " + tableAndColumns + " VALUES (" + string.Join(", ", values.Select((value, i) => "@P" + i)) + ")",
                values.Select(value => value ?? DBNull.Value).ToArray());
        }

        /// <summary>
        /// Fails the test with the path, status and body when the call does not succeed. A null
        /// token makes Send use the fixture's default login.
        /// </summary>
        private JToken get(string path, string token = null)
        {
            var response = host.Send(HttpMethod.Get, path, null, token);
            string content = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, path + ": " + response.StatusCode + " " + content);
            return JToken.Parse(content);
        }

        /// <summary>
        /// A path that matches nothing gives null, which is how the rights tests detect parts left
        /// empty.
        /// </summary>
        private static string[] values(JToken token, params string[] paths)
        {
            return paths.Select(path => (string)token.SelectToken(path)).ToArray();
        }

        /// <summary>
        /// Sums the Revenue of every entry for the date's year and month, giving 0 when none
        /// matches.
        /// </summary>
        private static decimal revenue(JToken months, DateTime date)
        {
            return months.Where(month => (int)month["Year"] == date.Year && (int)month["Month"] == date.Month).Sum(month => (decimal)month["Revenue"]);
        }

        [Fact]
        public void CustomerStatisticsGiveTwelveMonthsTotalAndBalance()
        {
            var statistics = get("api/CustomerStatistics/Single/" + CustomerA);
            // Invoices 96001, 96002 and 96005 give 500000 + 3000 + 2000 = 505000 in total. The
            // advance invoice 96004 is left out of both the total and the balance.
            Assert.Equal(12, statistics["RevenueOfLastMonths"].Count());
            Assert.Equal(500000m, revenue(statistics["RevenueOfLastMonths"], today));
            // Indexing by Month − 1 requires the twelve entries to be ordered so that entry i
            // belongs to calendar month i + 1.
            Assert.Equal(3000m, (decimal)statistics["RevenueOfLastMonths"][threeMonthsAgo.Month - 1]["Revenue"]);
            Assert.Equal(505000m, (decimal)statistics["TotalRevenue"]);
            Assert.Equal(595000m + 3570m + 2380m - 95000m, (decimal)statistics["CurrentBalance"]);

            var list = get("api/CustomerStatistics/List");
            Assert.Equal(505000m, (decimal)list.Single(item => (int)item["CustomerId"] == CustomerA)["TotalRevenue"]);
            // Customer B's only invoice is open at 1190 gross with no payment, so that is its
            // balance.
            Assert.Equal(1190m, (decimal)list.Single(item => (int)item["CustomerId"] == CustomerB)["CurrentBalance"]);
        }

        [Fact]
        public void ProductStatisticsGiveTotalAndMonthsWithoutAdvanceInvoices()
        {
            var statistics = get("api/ProductStatistics/Single/" + TopArticle);
            // Top article: 400000 today plus 3000 three months ago. The 99999 position on the
            // advance invoice is excluded.
            Assert.Equal(403000m, (decimal)statistics["TotalRevenue"]);
            Assert.Equal(400000m, revenue(statistics["RevenueOfLastMonths"], today));
            Assert.Equal(3000m, revenue(statistics["RevenueOfLastMonths"], threeMonthsAgo));

            var list = get("api/ProductStatistics/List");
            var small = list.Single(item => (int)item["ProductId"] == SmallArticle);
            // Small article: 100000 today plus 2000 on last year's invoice.
            Assert.Equal(102000m, (decimal)small["TotalRevenue"]);
            Assert.Equal(100000m, revenue(small["RevenueOfLastMonths"], today));
            Assert.Equal(403000m, (decimal)list.Single(item => (int)item["ProductId"] == TopArticle)["TotalRevenue"]);
        }

        [Fact]
        public void StatisticsWithoutViewStatisticsAreRefused()
        {
            // A login lacking both ViewStatistics rights must get 403 on all four statistics
            // endpoints.
            string token = host.LoginWithout("statistik-ohne", 9611, CustomersRights.ViewStatistics.Id, ProductsRights.ViewStatistics.Id);

            foreach (var path in new[] { "api/CustomerStatistics/Single/" + CustomerA, "api/CustomerStatistics/List", "api/ProductStatistics/Single/" + TopArticle, "api/ProductStatistics/List" })
                Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Get, path, null, token).StatusCode);
        }

        [Fact]
        public void DashboardWithAllRightsGivesFiguresOfTheWrittenRows()
        {
            var dashboard = get("api/Dashboard/Complete");
            // When today is in January to March, three months ago falls in last year. Invoice
            // 96002's 3000 then moves from this year's figures (503000 vs 500000) into last year's
            // (5000 vs 2000).
            bool sameYear = threeMonthsAgo.Year == today.Year;

            Assert.Equal(new[] { "Statistik-Artikel Klein", "Statistik-Artikel Top", sameYear ? "403000" : "400000", "Statistik-Artikel Klein", "70", "2" },
                values(dashboard["ProductDashboardStatistics"], "TopSoldArticle.Name", "TopTurnoverArticle.Name", "TopTurnoverArticle.Turnover",
                    "TopSoldArticleLastYear.Name", "TopSoldArticleLastYear.SoldAmount", "SoldCount"));
            Assert.Equal(new[] { "Statistik Top GmbH", sameYear ? "503000" : "500000", sameYear ? "2000" : "5000", "2", "1" },
                values(dashboard["CustomerDashboardStatistics"], "CustomerTopTurnoverCurrentYear.Name", "CustomerTopTurnoverCurrentYear.Turnover",
                    "CustomerTopTurnoverLastYear.Turnover", "CustomersWithTurnover", "NewCustomersWithTurnover"));
            // Open invoices are 96001 alone, at 500000 net. Today's revenue is 500000 + 1000 from
            // invoice 96003 = 501000.
            Assert.Equal(new[] { "1", "700", "1", "300", "1", "500000", "1", "1", "50", "1", "800", "1", "501000" },
                values(dashboard["SalesDashboardStatistics"], "OpenOffersCount", "OpenOffersValue", "OpenOrdersCount", "OpenOrdersValue", "OpenInvoicesCount",
                    "OpenInvoicesValue", "OpenInvoicesPrintCount", "OpenQuoteRequestsCount", "OpenQuoteRequestsValue", "OpenPurchaseCount", "OpenPurchaseValue",
                    "OrderProposalCount", "CurrentYear.Today"));
            Assert.Equal(501000m, revenue(dashboard["SalesDashboardStatistics"]["CurrentYear"]["RevenueOfMonths"], new DateTime(today.Year, today.Month, 1)));
            // The total is cash 150 plus bank 1000, minus liabilities 952, plus claims 500000.
            Assert.Equal(new[] { "150", "Hausbank", "952", "500000", (1150 - 952 + 500000).ToString(), "1", "1", "1" },
                values(dashboard["FinanceDashboardStatistics"], "PosAccountBalance", "BankAccountName", "OpenLiabilitiesAmount", "OpenClaimsAmount",
                    "TotalNetIncluded", "OpenLiabilitiesCount", "OpenClaimsCount", "OpenBanktransfersCount"));
            // The top supplier amount is only the booked purchase of 800. The quote request of 50
            // is counted separately above.
            Assert.Equal(new[] { "Lieferant Statistik", "800", "1", "Lieferant Statistik", "100" },
                values(dashboard["SupplierDashboardStatistics"], "TopSupplierCurrentYear.Name", "TopSupplierCurrentYear.Amount", "NewSupplierWithPurchase",
                    "AccuratestSupplier.Name", "AccuratestSupplier.Accuracy"));

            // Each section's own endpoint must return exactly the section found in the Complete
            // answer.
            foreach (var section in new[] { "Product", "Customer", "Finance", "Sales", "Supplier" })
                Assert.True(JToken.DeepEquals(dashboard[section + "DashboardStatistics"], get("api/Dashboard/" + section + "Statistics")), section);
        }

        [Fact]
        public void DashboardLeavesEmptyWhatTheRightsDoNotReach()
        {
            // Without Dashboard_View: the procedures' figures only; finance and supplier stay empty.
            var dashboard = get("api/Dashboard/Complete", host.LoginWithout("dashboard-ohne", 9612, DashboardRights.View.Id));
            Assert.Equal(new[] { "Statistik-Artikel Top", null, null, "2", null, null, "0", "501000", null },
                values(dashboard, "ProductDashboardStatistics.TopTurnoverArticle.Name", "ProductDashboardStatistics.TopSoldArticleLastYear.Name",
                    "ProductDashboardStatistics.SoldCount", "CustomerDashboardStatistics.CustomersWithTurnover",
                    "CustomerDashboardStatistics.CustomerTopTurnoverCurrentYear.Name", "FinanceDashboardStatistics.PosAccountBalance",
                    "SalesDashboardStatistics.OpenOrdersCount", "SalesDashboardStatistics.CurrentYear.Today", "SupplierDashboardStatistics.Count"));

            // Without offers, finance and turnover statistics: those parts alone stay empty.
            dashboard = get("api/Dashboard/Complete", host.LoginWithout("dashboard-teilweise", 9613,
                SalesRights.Offers.Id, FinanceRights.View.Id, StatisticsRights.Turnover.Id));
            // Only the parts behind the missing rights are null or zero. Open orders and the
            // supplier count stay filled.
            Assert.Equal(new[] { "0", "1", null, null, null, "2" },
                values(dashboard, "SalesDashboardStatistics.OpenOffersCount", "SalesDashboardStatistics.OpenOrdersCount",
                    "FinanceDashboardStatistics.OpenClaimsAmount", "CustomerDashboardStatistics.CustomerTopTurnoverCurrentYear.Name",
                    "SupplierDashboardStatistics.TopSupplierCurrentYear.Name", "SupplierDashboardStatistics.Count"));
        }
    }
}
