/*
 * Tests core ERP services one by one: how PricelistService picks a customer's prices, the crypto
 * round trip, rights and user groups read from claims, UserRightsService against a row written
 * into database 1, mobile access kept on an ErpClaimsIdentity, dashboard data under a blocking
 * synchronization context, and QueryService's handling of SQL NULL. Tests that need the database
 * open connection 1 through DatabaseConnectionsService. The rights test deletes its row in a
 * finally block, so a failed assertion leaves no grant behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Customers.Entities;
using Welrotix.Erp.Core.Modules.Customers.Services;
using Welrotix.Erp.Core.Modules.Products.Entities;
using Welrotix.Erp.Core.Modules.Products.Services;
using Welrotix.Erp.Core.Modules.Security.Models;
using Welrotix.Erp.Core.Modules.Security.Services;
using Welrotix.Erp.Core.Modules.UserRights.Services;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Claims;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Exceptions;
using Xunit;
using CustomerRights = Welrotix.Erp.Core.Modules.Customers.Constants.UserRights;
using DashboardRights = Welrotix.Erp.Core.Modules.Dashboard.Constants.UserRights;

namespace Welrotix.Tests
{
    public class PricelistServiceTests
    {
        static ProductPrice price(int customerId, int priceListId)
        {
            return new ProductPrice { CustomerId = customerId, PriceListId = priceListId };
        }

        static Product product(params ProductPrice[] prices)
        {
            return new Product { Prices = prices.ToList() };
        }

        /// <summary>
        /// Joins the kept prices as CustomerId/PriceListId, separated by spaces, e.g. "7/3 -100/3";
        /// since the order is that of the result, each expected string also fixes the order.
        /// </summary>
        static string keys(IEnumerable<ProductPrice> prices)
        {
            return string.Join(" ", prices.Select(p => p.CustomerId + "/" + p.PriceListId));
        }

        [Fact]
        public void CustomerWithOwnPricesKeepsThemAndTheGeneralOnesOfItsList()
        {
            // Customer 7 on list 3: of the five prices only 7/3 and the -100 price of list 3 are
            // kept, in input order; -100/0 (another list), 8/3 (another customer) and 7/0 (own
            // price on another list) are dropped.
            var prices = product(price(-100, 0), price(7, 3), price(-100, 3), price(8, 3), price(7, 0));

            var result = new PricelistService().GetPrices(new Customer { Id = 7, PriceListId = 3 }, prices);

            Assert.Equal("7/3 -100/3", keys(result));
        }

        [Fact]
        public void WithoutOwnPricesOnlyTheGeneralPricesOfList0Remain()
        {
            // Customer 7 has no price of its own here, so the result falls back to the -100 price
            // of list 0 even though the customer is on list 3; a null customer gets the same.
            var prices = product(price(-100, 0), price(-100, 3), price(8, 3));
            var service = new PricelistService();

            Assert.Equal("-100/0", keys(service.GetPrices(new Customer { Id = 7, PriceListId = 3 }, prices)));
            Assert.Equal("-100/0", keys(service.GetPrices(null, prices)));
        }

        [Fact]
        public void MissingProductOrPriceListIsRefused()
        {
            var service = new PricelistService();

            // Both a null product and a product whose Prices were never set throw
            // HttpArgumentNullException rather than giving an empty result.
            Assert.Throws<HttpArgumentNullException>(() => service.GetPrices(null, null));
            Assert.Throws<HttpArgumentNullException>(() => service.GetPrices(null, new Product()));
        }
    }

    public class WelrotixCryptoServiceTests
    {
        [Fact]
        public void DecryptingWithTheKeyGivesTheTextBackAnotherKeyDoesNot()
        {
            // Umlauts and ß check that non-ASCII text survives the round trip.
            const string text = "Kundendaten äöü ß 12345";
            var service = new WelrotixCryptoService();
            string encrypted = service.EncryptData("Schluessel", text);

            // A new instance decrypts it, so nothing but the key string carries over between
            // encryption and decryption.
            Assert.Equal(text, new WelrotixCryptoService().DecryptData("Schluessel", encrypted));

            // A wrong key may throw CryptographicException or return other text; both pass, as
            // long as the original text does not come back.
            string otherKeyResult;
            try
            {
                otherKeyResult = new WelrotixCryptoService().DecryptData("Anderer", encrypted);
            }
            catch (CryptographicException)
            {
                otherKeyResult = null;
            }
            Assert.NotEqual(text, otherKeyResult);
        }
    }

    public class UserRightsTests
    {
        [Fact]
        public void RightsNeedEveryClaimAndTheUserGroupIsThatOfTheDatabase()
        {
            // Claims for two databases: user group 3 under UserGroupId(1) and 7 under
            // UserGroupId(2).
            var identity = new ClaimsIdentity("Bearer");
            identity.AddClaim(CustomerRights.View.ToClaim());
            identity.AddClaim(DashboardRights.View.ToClaim());
            identity.AddClaim(new Claim(ErpClaimTypes.UserGroupId(1), "3"));
            identity.AddClaim(new Claim(ErpClaimTypes.UserGroupId(2), "7"));
            IIdentity user = identity;

            // HasUserRights is true only when every right passed has a claim; CustomerRights.New
            // has none, so the second call is false.
            Assert.True(user.HasUserRights(CustomerRights.View, DashboardRights.View));
            Assert.False(user.HasUserRights(CustomerRights.View, CustomerRights.New));
            // GetUserGroup reads the claim of the database asked for, so database 2 gives 7, not
            // the 3 of database 1.
            Assert.Equal(7, user.GetUserGroup(2));
        }

        [Fact]
        public void GrantsOfTheUserGroupSetCopiesOfTheModulesRights()
        {
            const int userGroup = 987654;
            // Grants only CustomerRights.Edit to a group number that the finally block deletes by.
            execute("INSERT INTO SYS_USERGROUPRIGHTS (USERGROUP, USERRIGHT) VALUES (" + userGroup + ", " + CustomerRights.Edit.Id + ")");
            try
            {
                // Get for database 1 lists the modules' rights with IsSet marking the group's
                // grants: Edit is the only one set, and Dashboard View is listed though unset.
                var rights = new UserRightsService().Get(userGroup, 1, false).ToList();

                Assert.Equal(new[] { CustomerRights.Edit.Name }, rights.Where(r => r.IsSet).Select(r => r.Name));
                Assert.Contains(rights, r => r.Name == DashboardRights.View.Name);
                // The shared CustomerRights.View still reports IsSet true while the returned View
                // is unset, so Get sets IsSet on copies and leaves the module constants alone.
                Assert.True(CustomerRights.View.IsSet);
            }
            finally
            {
                execute("DELETE FROM SYS_USERGROUPRIGHTS WHERE USERGROUP = " + userGroup);
            }
        }

        static void execute(string sql)
        {
            // Each statement opens and disposes its own connection to database 1 and returns
            // nothing.
            using (var connection = DatabaseConnectionsService.GetConnection(1, false))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }

    public class ErpClaimsIdentityTests
    {
        [Fact]
        public void MobileAccessSetOnTheIdentityIsReadBack()
        {
            var identity = new ErpClaimsIdentity("max");
            // Mobile access is kept per database number and read back as an int: true gives 1,
            // false gives 0.
            identity.SetHasMobileAccess(1, true);
            identity.SetHasMobileAccess(2, false);

            Assert.Equal(1, identity.GetHasMobileAccess(1));
            Assert.Equal(0, identity.GetHasMobileAccess(2));
        }
    }

    public class CustomerDashboardTests
    {
        /// <summary>
        /// A request context as some hosts have: what is posted to it runs only after the request's
        /// own code has returned.
        /// </summary>
        class RequestContext : SynchronizationContext
        {
            /// <summary>
            /// Post discards every callback, so any continuation that resumes on this context never
            /// runs and code waiting for it hangs.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
            }
        }

        [Fact]
        public void DashboardDataDoesNotWaitForTheCallersContext()
        {
            var request = new HttpRequestMessage();
            request.Headers.Add("x-databaseid", "1");
            var identity = new ClaimsIdentity("Bearer");
            identity.AddClaim(new Claim(ErpClaimTypes.UserGroupId(1), "3"));

            // Runs on a pool thread so that the context and principal set inside apply only there;
            // if GetDashboardData blocked on work resuming on the captured context, this task
            // would never finish.
            var dashboard = Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new RequestContext());
                // The principal carries user group 3 for database 1, matching the x-databaseid
                // header of 1.
                Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
                return new CustomerStatisticsService().GetDashboardData(request);
            });

            // A false here would mean the call is stuck behind the discarded continuation.
            Assert.True(dashboard.Wait(TimeSpan.FromSeconds(30)));
            Assert.NotNull(dashboard.Result.CustomerCount);
        }
    }

    public class DatabaseConnectionsServiceTests
    {
        [Fact]
        public void QueriesGiveZeroOrNullForSqlNullAndAnUnknownDatabaseIsRefused()
        {
            // RDB$DATABASE has one row, so each query returns at most one row; WHERE 1 = 0 makes
            // the aggregates run over no rows and yield SQL NULL.
            using (var connection = DatabaseConnectionsService.GetConnection(1, false))
            {
                var query = new QueryService(connection);

                // MAX over no rows is NULL: QueryToInt gives 0, QueryToDateTime gives null and
                // QueryToObject the raw DBNull.
                Assert.Equal(0, query.QueryToInt("SELECT MAX(1) FROM RDB$DATABASE WHERE 1 = 0"));
                Assert.Null(query.QueryToDateTime("SELECT CAST(NULL AS DATE) FROM RDB$DATABASE"));
                Assert.IsType<DBNull>(query.QueryToObject("SELECT CAST(NULL AS INTEGER) FROM RDB$DATABASE"));
                // An aggregate still returns one row; its NULL SUM must read as 0 or null, because
                // Convert.ToDecimal turns null into 0m but throws on DBNull.
                var row = query.QueryToRow("SELECT COUNT(*) ANZAHL, SUM(1) UMSATZ FROM RDB$DATABASE WHERE 1 = 0");
                Assert.Equal(0m, Convert.ToDecimal(row["UMSATZ"]));
                // A query that returns no row still gives a row object, whose column reads null.
                Assert.Null(query.QueryToRow("SELECT FIRST 1 1 AS NAME FROM RDB$DATABASE WHERE 1 = 0")["NAME"]);
            }

            // An unknown database number is refused with an HttpResponseException carrying 400.
            var refused = Assert.Throws<HttpResponseException>(() => DatabaseConnectionsService.GetConnection(99, false));
            Assert.Equal(HttpStatusCode.BadRequest, refused.Response.StatusCode);
        }
    }
}
