/*
 * Integration tests that send HTTP calls to the running services through the shared HostFixture
 * and check the JSON replies, and often the rows in database 1 by direct SQL. They cover login,
 * customers and customer contact persons. Every call carries the fixture employee's token unless a
 * test first logs in a restricted employee through LoginWithout. Tests create the customers and
 * contact persons they work on, and they also read current maxima and generator values from the
 * shared database.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Welrotix.Tests
{
    /// <summary>
    /// Every class in the "Host" collection gets the same HostFixture instance, and xUnit runs the
    /// tests of one collection one at a time, so the MAX and generator readings below see no
    /// inserts from other classes in between.
    /// </summary>
    [Collection("Host")]
    public class LoginTests
    {
        private readonly HostFixture host;

        public LoginTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void LoginGivesEncryptedTokenAndWrongPasswordIsRefused()
        {
            // RequestToken sends the MD5 hash of the password, as a client does, so this checks
            // the server's comparison against the seeded PASSHASH.
            var response = host.RequestToken(HostFixture.UserName, HostFixture.Password);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith("za.", (string)HostFixture.Json(response)["access_token"]);

            var refused = host.RequestToken(HostFixture.UserName, "falsch");
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            // A refused password gives 400 with the OAuth error code "invalid_grant", not 401.
            Assert.Equal("invalid_grant", (string)HostFixture.Json(refused)["error"]);
        }

        [Fact]
        public void CallWithoutTokenIsUnauthorized()
        {
            // Client.GetAsync is used directly because Send always adds a Bearer header, so this
            // request carries no Authorization header at all.
            Assert.Equal(HttpStatusCode.Unauthorized, host.Client.GetAsync("api/Customers/List").Result.StatusCode);
        }
    }

    [Collection("Host")]
    public class CustomersTests
    {
        private readonly HostFixture host;

        public CustomersTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Internal static so the contact person tests can create their parent customers; a failed
        /// create stops the calling test right here.
        /// </summary>
        internal static JToken CreateCustomer(HostFixture host, object customer)
        {
            var response = host.Send(HttpMethod.Post, "api/Customers/Single", customer);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return HostFixture.Json(response);
        }

        [Fact]
        public void CreatedCustomerGetsNextNumberGeneratorIdAndDefaults()
        {
            // Makes sure a country with code "F" exists, so the partial name "frank" below can
            // resolve to it; MATCHING (CODE) updates the row instead of duplicating it on reruns.
            HostFixture.Query("UPDATE OR INSERT INTO SUP_COUNTRIES (CODE, COUNTRY) VALUES (@P0, @P1) MATCHING (CODE)", "F", "Frankreich");
            // COALESCE gives 0 on a table with no customers, so the first customer is expected to
            // get number 1; with a highest number of 41 the next one must be 42.
            int highestNumber = Convert.ToInt32(HostFixture.Query("SELECT COALESCE(MAX(CUSTNO), 0) FROM BAS_CUSTOMERS WHERE CONTACTTYPE = 0"));
            // GEN_ID with step 0 reads the generator's current value without advancing it.
            long generatorBefore = Convert.ToInt64(HostFixture.Query("SELECT GEN_ID(BAS_CUST_PRIMARYKEY, 0) FROM RDB$DATABASE"));

            // VatFree 5 and Discount 150.5 are out of range, and the company name is expected to
            // replace the given LastName.
            var company = CreateCustomer(host, new { CompanyName = "Testfirma GmbH", LastName = "Muster", Country = "frank", VatFree = 5, Discount = 150.5m });

            Assert.Equal(highestNumber + 1, (int)company["Number"]);
            // The new Id must be above the generator value read before the call and no higher than
            // its value after it.
            Assert.InRange((long)company["Id"], generatorBefore + 1, Convert.ToInt64(HostFixture.Query("SELECT GEN_ID(BAS_CUST_PRIMARYKEY, 0) FROM RDB$DATABASE")));
            Assert.Equal("F", (string)company["Country"]);
            Assert.Equal("Testfirma GmbH", (string)company["LastName"]);
            Assert.Equal(1, (int)company["VatFree"]);
            Assert.Equal(100m, (decimal)company["Discount"]);

            // Here the opposite bounds: an empty country falls back to "D", and negative VatFree
            // and Discount become 0.
            var person = CreateCustomer(host, new { FirstName = "Erika", LastName = "Muster", Country = "", VatFree = -3, Discount = -1m });

            Assert.Equal("D", (string)person["Country"]);
            Assert.Equal("Muster", (string)person["LastName"]);
            Assert.Equal(0, (int)person["VatFree"]);
            Assert.Equal(0m, (decimal)person["Discount"]);

            // A country name that matches no country leaves the country empty, on create and update.
            int unknownId = (int)CreateCustomer(host, new { LastName = "Fern", Country = "Atlantis" })["Id"];
            // The update sends the same unknown country name, so the update path is checked as
            // well as the create path.
            var updated = host.Send(HttpMethod.Put, "api/Customers/Single", new { Id = unknownId, LastName = "Fern", Country = "Atlantis" });
            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Null((string)HostFixture.Json(updated)["Country"]);
        }

        [Fact]
        public void ConcurrentCreatesGetDistinctNumbers()
        {
            // Eight creates run at once through PLINQ; if two requests read the same maximum, two
            // customers would share a number and the distinct count would drop below 8.
            var numbers = Enumerable.Range(1, 8).AsParallel().WithDegreeOfParallelism(8)
                .Select(i => (int)CreateCustomer(host, new { LastName = "Gleichzeitig " + i })["Number"]).ToList();

            Assert.Equal(8, numbers.Distinct().Count());
        }

        [Fact]
        public void CustomerIsReadUpdatedAndDeletedSingleAndAsList()
        {
            int id = (int)CreateCustomer(host, new { LastName = "Lesbar", City = "Köln" })["Id"];
            int number = (int)HostFixture.Json(host.Send(HttpMethod.Get, "api/Customers/Single/" + id))["Number"];
            Assert.Contains(HostFixture.Json(host.Send(HttpMethod.Get, "api/Customers/List")), customer => (int)customer["Id"] == id);

            // The update asks for a number 1000 higher, but the reply must keep the old number, so
            // Number cannot be changed by an update.
            var updated = HostFixture.Json(host.Send(HttpMethod.Put, "api/Customers/Single", new { Id = id, Number = number + 1000, LastName = "Lesbar", City = "Bonn" }));
            Assert.Equal(number, (int)updated["Number"]);
            Assert.Equal("Bonn", (string)updated["City"]);

            Assert.Equal(HttpStatusCode.NoContent, host.Send(HttpMethod.Delete, "api/Customers/Single/" + id).StatusCode);
            // Reading a deleted id gives a JSON null body; the status code is not checked.
            Assert.Equal(JTokenType.Null, HostFixture.Json(host.Send(HttpMethod.Get, "api/Customers/Single/" + id)).Type);

            var ids = new[] { (int)CreateCustomer(host, new { LastName = "Liste 1" })["Id"], (int)CreateCustomer(host, new { LastName = "Liste 2" })["Id"] };
            // The list delete takes the ids as a JSON array in the request body.
            Assert.Equal(HttpStatusCode.NoContent, host.Send(HttpMethod.Delete, "api/Customers/List", ids).StatusCode);
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS WHERE ID IN (@P0, @P1)", ids[0], ids[1])));
        }

        [Fact]
        public void CustomersAreCreatedAndUpdatedAsList()
        {
            var created = HostFixture.Json(host.Send(HttpMethod.Post, "api/Customers/List", new[] { new { LastName = "Nord" }, new { LastName = "Süd" } }));
            Assert.Equal(2, created.Count());
            Assert.All(created, customer => Assert.True((int)customer["Number"] > 0));
            var ids = created.Select(customer => (int)customer["Id"]).ToArray();
            Assert.Equal(2, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS WHERE ID IN (@P0, @P1)", ids[0], ids[1])));

            var updated = host.Send(HttpMethod.Put, "api/Customers/List", new[] { new { Id = ids[0], LastName = "Nord!" }, new { Id = ids[1], LastName = "Süd!" } });
            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            // LIKE '%!' counts only rows whose NAME1 ends with "!", which shows that LastName is
            // stored in NAME1 and that both updates reached the database.
            Assert.Equal(2, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS WHERE ID IN (@P0, @P1) AND NAME1 LIKE '%!'", ids[0], ids[1])));
        }

        [Fact]
        public void CreateWithoutTheNewRightIsForbidden()
        {
            // Each restricted login gets its own user group (9002 here, 9003 and 9004 below, 9001
            // for the fixture), because SeedEmployee first deletes all rights of the group it
            // seeds.
            string token = host.LoginWithout("hosttest-ohne-neu", 9002, Erp.Core.Modules.Customers.Constants.UserRights.New.Id);

            var response = host.Send(HttpMethod.Post, "api/Customers/Single", new { LastName = "Verboten" }, token);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }
    }

    [Collection("Host")]
    public class CustomerContactPersonsTests
    {
        private readonly HostFixture host;

        public CustomerContactPersonsTests(HostFixture host)
        {
            this.host = host;
        }

        private JToken createContactPerson(int customerId, string lastName)
        {
            var response = host.Send(HttpMethod.Post, "api/CustomerContactPersons/Single", new { ContactId = customerId, FirstName = "Max", LastName = lastName });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return HostFixture.Json(response);
        }

        [Fact]
        public void ContactPersonIsCreatedOnlyForACustomer()
        {
            int customerId = (int)CustomersTests.CreateCustomer(host, new { LastName = "Mit Ansprechpartner" })["Id"];

            var contactPerson = createContactPerson(customerId, "Ansprech");
            Assert.Equal(customerId, (int)contactPerson["ContactId"]);
            Assert.Equal("Ansprech", (string)contactPerson["LastName"]);

            // One above the highest customer ID belongs to no customer, so the create must be
            // refused with 400.
            int noCustomerId = 1 + Convert.ToInt32(HostFixture.Query("SELECT COALESCE(MAX(ID), 0) FROM BAS_CUSTOMERS"));
            var refused = host.Send(HttpMethod.Post, "api/CustomerContactPersons/Single", new { ContactId = noCustomerId, LastName = "Niemand" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }

        [Fact]
        public void CreatingContactPersonsNeedsTheNewRightNotTheEditRight()
        {
            int customerId = (int)CustomersTests.CreateCustomer(host, new { LastName = "Neu ohne Bearbeiten" })["Id"];
            string withoutEdit = host.LoginWithout("ansprech-ohne-bearbeiten", 9003, Erp.Core.Modules.Customers.Constants.UserRights.Edit.Id);
            string withoutNew = host.LoginWithout("ansprech-ohne-neu", 9004, Erp.Core.Modules.Customers.Constants.UserRights.New.Id);

            // Neither the single create nor the list create needs the Edit right.
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Post, "api/CustomerContactPersons/Single", new { ContactId = customerId, LastName = "Einzeln" }, withoutEdit).StatusCode);
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Post, "api/CustomerContactPersons/List", new[] { new { ContactId = customerId, LastName = "Liste" } }, withoutEdit).StatusCode);
            // Without the New right the list create is refused as a whole.
            Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Post, "api/CustomerContactPersons/List", new[] { new { ContactId = customerId, LastName = "Verboten" } }, withoutNew).StatusCode);
            // The refused request must have written no contact person either.
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS_CONTACTS WHERE CUSTID = @P0 AND CONTNAME1 = @P1", customerId, "Verboten")));
        }

        [Fact]
        public void ContactPersonIsUpdatedUnderItsCustomerAndDeletedSingleAndAsList()
        {
            int customerId = (int)CustomersTests.CreateCustomer(host, new { LastName = "Kunde A" })["Id"];
            int otherCustomerId = (int)CustomersTests.CreateCustomer(host, new { LastName = "Kunde B" })["Id"];
            int id = (int)createContactPerson(customerId, "Vorher")["Id"];

            // The update names a different customer in ContactId, yet the reply keeps the original
            // one, so an update cannot move a contact person to another customer.
            var updated = HostFixture.Json(host.Send(HttpMethod.Put, "api/CustomerContactPersons/Single", new { Id = id, ContactId = otherCustomerId, LastName = "Nachher" }));
            Assert.Equal(customerId, (int)updated["ContactId"]);
            Assert.Equal("Nachher", (string)updated["LastName"]);

            // A suitor's contact person is not a customer's: it is neither read nor written here.
            int suitorId = (int)HostFixture.Json(host.Send(HttpMethod.Post, "api/Suitors/Single", new { LastName = "Interessent" }))["Id"];
            int suitorPersonId = (int)HostFixture.Json(host.Send(HttpMethod.Post, "api/SuitorContactPersons/Single", new { ContactId = suitorId, LastName = "Interessiert" }))["Id"];
            // Suitor contact persons sit in the same table, BAS_CUSTOMERS_CONTACTS, so updating
            // one through the customer endpoint must give JSON null and leave CONTNAME1 unchanged.
            Assert.Equal(JTokenType.Null, HostFixture.Json(host.Send(HttpMethod.Put, "api/CustomerContactPersons/Single", new { Id = suitorPersonId, LastName = "Überschrieben" })).Type);
            Assert.Equal("Interessiert", (string)HostFixture.Query("SELECT CONTNAME1 FROM BAS_CUSTOMERS_CONTACTS WHERE ID = @P0", suitorPersonId));

            Assert.Equal(HttpStatusCode.NoContent, host.Send(HttpMethod.Delete, "api/CustomerContactPersons/Single/" + id).StatusCode);
            var ids = new[] { (int)createContactPerson(customerId, "Liste 1")["Id"], (int)createContactPerson(customerId, "Liste 2")["Id"] };
            Assert.Equal(HttpStatusCode.NoContent, host.Send(HttpMethod.Delete, "api/CustomerContactPersons/List", ids).StatusCode);
            // One count covers the single delete and the list delete together.
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS_CONTACTS WHERE ID IN (@P0, @P1, @P2)", id, ids[0], ids[1])));
        }
    }
}
