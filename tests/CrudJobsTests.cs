/*
 * Integration tests that drive the hosted Web API through HostFixture: each test creates, reads,
 * changes and deletes records over HTTP and checks the stored rows directly with
 * HostFixture.Query. The call helper sends without a token argument and fails the test on any
 * non-success status, while host.Send is used directly where a refusal or another login's token is
 * expected. host.LoginWithout is given the ids of rights, and the tests use its token as a login
 * lacking those rights to show which right an action needs. The class is in the "Host" collection,
 * so xUnit runs these tests one after another against one shared fixture.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Welrotix.Erp.Core.Modules.Employees.Entities;
using Welrotix.Erp.Core.Modules.Employees.Services;
using Welrotix.Erp.Foundation.Data;
using Xunit;

namespace Welrotix.Tests
{
    /// <summary>
    /// Suitors, the generic CRUD controllers, external orders and the global configuration over HTTP.
    /// </summary>
    [Collection("Host")]
    public class CrudJobsTests
    {
        /// <summary>
        /// The Host collection's fixture, handed in by xUnit's constructor injection and shared by
        /// all tests here, so rows left by one test are visible to the next.
        /// </summary>
        private readonly HostFixture host;

        public CrudJobsTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Asserts success with method, path, status and body in the failure message, then parses
        /// the body; an empty body, as DELETE gives, returns C# null, while a body of JSON null
        /// returns a JToken of type Null.
        /// </summary>
        private JToken call(HttpMethod method, string path, object body = null)
        {
            var response = host.Send(method, path, body);
            string content = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, method + " " + path + ": " + response.StatusCode + " " + content);
            return content.Length == 0 ? null : JToken.Parse(content);
        }

        /// <summary>
        /// Each row gives a controller, an entity in the relaxed JSON that JObject.Parse accepts
        /// (unquoted names, single quotes), one property to change and its new value; the value is
        /// an object so 12.75 can go in as a number.
        /// </summary>
        [Theory]
        [InlineData("CustomerMailingAddresses", "{ContactId: 1, Kind: 2, LastName: 'Lieferung', City: 'Köln'}", "City", "Bonn")]
        [InlineData("Employees", "{UserGroupId: 3, FirstName: 'Eva', LastName: 'Crud', LoginName: 'crudtest', IsActive: true, HasMobileAccess: false}", "LastName", "Neu")]
        [InlineData("DeliveryConditions", "{Label: 'Frei Haus', OfferText: 'Lieferung frei Haus'}", "Label", "Ab Werk")]
        [InlineData("PaymentConditions", "{Label: '14 Tage', DueDays: 14, CashDiscountPercent: 2.5, Payed: false, DunningDisabled: true}", "Label", "30 Tage")]
        [InlineData("Products", "{Number: 'A-100', Description: 'Schraube', DefaultPrice: 1.25, StockAmount: 10}", "Description", "Mutter")]
        [InlineData("ProductPrices", "{ProductId: 1, PriceListId: 1, CustomerId: -100, Amount: 1, Price: 9.5}", "Price", 12.75)]
        [InlineData("Pricelists", "{Label: 'Händler'}", "Label", "Endkunden")]
        [InlineData("ProductCategories", "{Label: 'Kleinteile'}", "Label", "Werkzeug")]
        public void GenericCrudControllerCreatesReadsUpdatesAndDeletes(string controller, string entity, string property, object newValue)
        {
            // POST to Single answers with the stored entity including its new Id, which every
            // later step addresses.
            var created = call(HttpMethod.Post, "api/" + controller + "/Single", JObject.Parse(entity));
            int id = (int)created["Id"];
            Assert.True(id > 0);

            var read = call(HttpMethod.Get, "api/" + controller + "/Single/" + id);
            // DeepEquals compares JSON values, so the value read must equal the one answered on
            // create, e.g. City 'Köln'.
            Assert.True(JToken.DeepEquals(created[property], read[property]));
            Assert.Contains(call(HttpMethod.Get, "api/" + controller + "/List"), item => (int)item["Id"] == id);

            // The whole object read goes back with one property changed, so PUT receives every
            // field, not only the changed one.
            read[property] = JToken.FromObject(newValue);
            call(HttpMethod.Put, "api/" + controller + "/Single", read);
            Assert.True(JToken.DeepEquals(read[property], call(HttpMethod.Get, "api/" + controller + "/Single/" + id)[property]));

            // DELETE answers with an empty body, turned into null by call; the GET after it
            // answers with JSON null rather than a failure status.
            Assert.Null(call(HttpMethod.Delete, "api/" + controller + "/Single/" + id));
            Assert.Equal(JTokenType.Null, call(HttpMethod.Get, "api/" + controller + "/Single/" + id).Type);
        }

        [Fact]
        public void MobileAccessIsUpdatedThroughTheProcedure()
        {
            // HasMobileAccess false is posted and then set true through EmployeeService on a
            // direct connection, so the GET shows whether the API reads what UpdateMobileAccess
            // wrote.
            int id = (int)call(HttpMethod.Post, "api/Employees/Single", new { LoginName = "mobiltest", IsActive = true, HasMobileAccess = false })["Id"];
            using (var connection = DatabaseConnectionsService.GetConnection(HostFixture.DatabaseId, false))
                new EmployeeService(connection).UpdateMobileAccess(new EmployeeMobileAccess { Id = id, HasMobileAccess = true });

            Assert.True((bool)call(HttpMethod.Get, "api/Employees/Single/" + id)["HasMobileAccess"]);
            call(HttpMethod.Delete, "api/Employees/Single/" + id);

            // The mobile access controller has no actions of its own, but is built for any call.
            Assert.Equal(HttpStatusCode.NotFound, host.Send(HttpMethod.Get, "api/EmployeesMobileAccess/List").StatusCode);
        }

        [Fact]
        public void EmployeesAreEditedAndDeletedWithTheirOwnRightsWithoutTheNewRight()
        {
            // The employee is created with call; the token is from a login built without the
            // Employees New right's id.
            int id = (int)call(HttpMethod.Post, "api/Employees/Single", new { LoginName = "rechtetest", LastName = "Vorher", IsActive = true })["Id"];
            string token = host.LoginWithout("mitarbeiter-ohne-neu", 9603, Erp.Core.Modules.Employees.Constants.UserRights.New.Id);

            // With that token PUT gives 200 and the following read shows LastName Nachher, so
            // editing needs no New right; DELETE with the token succeeds too.
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Put, "api/Employees/Single", new { Id = id, LoginName = "rechtetest", LastName = "Nachher", IsActive = true }, token).StatusCode);
            Assert.Equal("Nachher", (string)call(HttpMethod.Get, "api/Employees/Single/" + id)["LastName"]);
            Assert.True(host.Send(HttpMethod.Delete, "api/Employees/Single/" + id, null, token).IsSuccessStatusCode);
            Assert.Equal(JTokenType.Null, call(HttpMethod.Get, "api/Employees/Single/" + id).Type);
        }

        [Fact]
        public void GenericCrudControllerWritesLists()
        {
            // Two pricelists in one POST to List come back as an array; two distinct positive ids
            // show both were stored as separate rows.
            var created = call(HttpMethod.Post, "api/Pricelists/List", new[] { new { Label = "Liste 1" }, new { Label = "Liste 2" } });
            var ids = created.Select(item => (int)item["Id"]).ToArray();
            Assert.Equal(2, ids.Distinct().Count(id => id > 0));

            // The PUT body holds only Id and Label per item; the count checks both labels changed,
            // with @P0 to @P2 taking the arguments in order.
            call(HttpMethod.Put, "api/Pricelists/List", ids.Select(id => new { Id = id, Label = "Geändert" }));
            Assert.Equal(2, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_RATELISTS WHERE LABEL = @P0 AND ID IN (@P1, @P2)", "Geändert", ids[0], ids[1])));

            // DELETE to List takes the bare id array as body; a count of 0 confirms both rows are
            // gone.
            call(HttpMethod.Delete, "api/Pricelists/List", ids);
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_RATELISTS WHERE ID IN (@P0, @P1)", ids[0], ids[1])));
        }

        [Fact]
        public void MissingRightInTheCrudServiceIsForbidden()
        {
            // Login built without the Products View and New right ids.
            string token = host.LoginWithout("crud-ohne-produkte", 9601, Erp.Core.Modules.Products.Constants.UserRights.View.Id,
                Erp.Core.Modules.Products.Constants.UserRights.New.Id);

            // Both the product list and creating a product category give 403, and the count of 0
            // shows the refused POST wrote no category.
            Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Get, "api/Products/List", null, token).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Post, "api/ProductCategories/Single", new { Label = "Verboten" }, token).StatusCode);
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_ARTICLES_CATEGORIES WHERE CATEGORY = @P0", "Verboten")));
        }

        [Fact]
        public void SuitorGetsNextInterestNumberAndIsReadUpdatedAndDeleted()
        {
            // Highest interest number among CONTACTTYPE 5 rows before the POST; COALESCE turns an
            // empty table into 0, so the first suitor would get 1.
            int highest = Convert.ToInt32(HostFixture.Query("SELECT COALESCE(MAX(INTERESTEDNO), 0) FROM BAS_CUSTOMERS WHERE CONTACTTYPE = 5"));

            var suitor = call(HttpMethod.Post, "api/Suitors/Single", new { CompanyName = "Interessent GmbH", City = "Köln" });
            int id = (int)suitor["Id"];
            // The new suitor gets highest + 1, e.g. 41 when the highest was 40.
            Assert.Equal(highest + 1, (int)suitor["Number"]);
            // DisplayName is taken from CompanyName, a suitor posted without a country gets 'D',
            // and the row carries the CONTACTTYPE 5 that the number query counts.
            Assert.Equal("Interessent GmbH", (string)suitor["DisplayName"]);
            Assert.Equal("D", (string)suitor["Country"]);
            Assert.Equal(5, Convert.ToInt32(HostFixture.Query("SELECT CONTACTTYPE FROM BAS_CUSTOMERS WHERE ID = @P0", id)));
            Assert.Contains(call(HttpMethod.Get, "api/Suitors/List"), item => (int)item["Id"] == id);

            // The PUT sends no Number and no CompanyName, yet the answered number stays highest +
            // 1, and DisplayName then reads first and last name joined by a space.
            var updated = call(HttpMethod.Put, "api/Suitors/Single", new { Id = id, FirstName = "Ida", LastName = "Interessiert" });
            Assert.Equal(highest + 1, (int)updated["Number"]);
            Assert.Equal("Ida Interessiert", (string)call(HttpMethod.Get, "api/Suitors/Single/" + id)["DisplayName"]);

            // A country name that matches no country leaves the country empty, on create and update.
            int unknownId = (int)call(HttpMethod.Post, "api/Suitors/Single", new { LastName = "Fern", Country = "Atlantis" })["Id"];
            Assert.Null((string)call(HttpMethod.Put, "api/Suitors/Single", new { Id = unknownId, LastName = "Fern", Country = "Atlantis" })["Country"]);

            // Suitors are deleted through List with an id array.
            call(HttpMethod.Delete, "api/Suitors/List", new[] { id });
            Assert.Equal(JTokenType.Null, call(HttpMethod.Get, "api/Suitors/Single/" + id).Type);
        }

        [Fact]
        public void SuitorContactPersonIsWrittenOnlyUnderASuitor()
        {
            // Parent suitor: contact persons posted under it keep its Id as ContactId.
            int suitorId = (int)call(HttpMethod.Post, "api/Suitors/Single", new { LastName = "Mit Ansprechpartner" })["Id"];

            var contactPerson = call(HttpMethod.Post, "api/SuitorContactPersons/Single", new { ContactId = suitorId, FirstName = "Max", LastName = "Vorher" });
            int id = (int)contactPerson["Id"];
            Assert.Equal(suitorId, (int)contactPerson["ContactId"]);
            Assert.Contains(call(HttpMethod.Get, "api/SuitorContactPersons/List"), item => (int)item["Id"] == id);

            // PUT with only Id and LastName answers with the changed person, and the GET shows it
            // stored.
            Assert.Equal("Nachher", (string)call(HttpMethod.Put, "api/SuitorContactPersons/Single", new { Id = id, LastName = "Nachher" })["LastName"]);
            Assert.Equal("Nachher", (string)call(HttpMethod.Get, "api/SuitorContactPersons/Single/" + id)["LastName"]);

            call(HttpMethod.Delete, "api/SuitorContactPersons/List", new[] { id });
            // Counted straight in BAS_CUSTOMERS_CONTACTS, where the contact persons are stored.
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS_CONTACTS WHERE ID = @P0", id)));

            int customerId = (int)call(HttpMethod.Post, "api/Customers/Single", new { LastName = "Kunde, kein Interessent" })["Id"];
            // A ContactId of a plain customer is refused with 400 and no contact row with that
            // CUSTID exists afterwards; Send is used because call would fail on the refusal.
            var refused = host.Send(HttpMethod.Post, "api/SuitorContactPersons/Single", new { ContactId = customerId, LastName = "Falsch" });
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM BAS_CUSTOMERS_CONTACTS WHERE CUSTID = @P0", customerId)));

            // Creating needs the suitors' New right, not the customers' Edit right.
            string token = host.LoginWithout("interessent-ohne-kunden", 9604, Erp.Core.Modules.Customers.Constants.UserRights.Edit.Id);
            // Both the Single and the List POST must pass with this token, so neither path checks
            // the customers' Edit right.
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Post, "api/SuitorContactPersons/Single", new { ContactId = suitorId, LastName = "Neu" }, token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Post, "api/SuitorContactPersons/List", new[] { new { ContactId = suitorId, LastName = "Liste" } }, token).StatusCode);
        }

        [Fact]
        public void ExternalOrderWithPositionsIsWrittenThroughTheProceduresAndReadBack()
        {
            // One POST carries the order and its positions; the totals agree: 10 + 20 = 30 net,
            // and 30 × 1.19 = 35.7 gross at the positions' 19 % VAT.
            var order = call(HttpMethod.Post, "api/ExternalOrders/Single", new
            {
                CustomerId = 1, PurchaseDate = new DateTime(2026, 3, 14), PaymentCondition = "Sofort", TotalNet = 30m, TotalGross = 35.7m, OrderType = 1,
                Positions = new[]
                {
                    new { ArtNo = "A-1", Amount = 2m, Description = "Schraube", PosNo = 1, VatPercent = 19m, TotalNet = 10m },
                    new { ArtNo = "A-2", Amount = 1m, Description = "Mutter", PosNo = 2, VatPercent = 19m, TotalNet = 20m }
                }
            });
            int id = (int)order["Id"];
            Assert.True(id > 0);
            // The row is found by the returned Id and the posted payment condition, so both
            // reached EXT_ORDERS.
            Assert.Equal(id, Convert.ToInt32(HostFixture.Query("SELECT ID FROM EXT_ORDERS WHERE ID = @P0 AND PAYCONDITION = @P1", id, "Sofort")));

            var read = call(HttpMethod.Get, "api/ExternalOrders/Single/" + id);
            Assert.Equal(35.7m, (decimal)read["TotalGross"]);
            // All positions are listed and then filtered by ExternalOrderId and sorted by PosNo,
            // so positions[0] is Schraube and positions[1] is Mutter.
            var positions = call(HttpMethod.Get, "api/ExternalOrdersPositions/List").Where(item => (int)item["ExternalOrderId"] == id).OrderBy(item => (int)item["PosNo"]).ToList();
            Assert.Equal(new[] { "Schraube", "Mutter" }, positions.Select(item => (string)item["Description"]));
            // In the table the position's order id is held in the DRAFTID column.
            Assert.Equal("Mutter", (string)HostFixture.Query("SELECT DESCRIPTION FROM EXT_ORDERS_POSITIONS WHERE DRAFTID = @P0 AND POSNO = 2", id));

            // Order and position are updated by separate PUTs; TotalNet 40 no longer matches the
            // positions' 30, and reading back 40 shows the total is stored as sent.
            read["TotalNet"] = 40m;
            call(HttpMethod.Put, "api/ExternalOrders/Single", read);
            positions[0]["Amount"] = 5m;
            // Amount of position 1 goes from 2 to 5, sent as the whole object read from the list.
            call(HttpMethod.Put, "api/ExternalOrdersPositions/Single", positions[0]);
            Assert.Equal(40m, (decimal)call(HttpMethod.Get, "api/ExternalOrders/Single/" + id)["TotalNet"]);
            Assert.Equal(5m, (decimal)call(HttpMethod.Get, "api/ExternalOrdersPositions/Single/" + positions[0]["Id"])["Amount"]);

            // Deleting position 2 leaves one row; deleting the order then removes the remaining
            // position as well, so the final count is 0.
            call(HttpMethod.Delete, "api/ExternalOrdersPositions/Single/" + positions[1]["Id"]);
            Assert.Equal(1, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM EXT_ORDERS_POSITIONS WHERE DRAFTID = @P0", id)));
            call(HttpMethod.Delete, "api/ExternalOrders/Single/" + id);
            Assert.Equal(0, Convert.ToInt32(HostFixture.Query("SELECT COUNT(*) FROM EXT_ORDERS_POSITIONS WHERE DRAFTID = @P0", id)));
            Assert.Equal(JTokenType.Null, call(HttpMethod.Get, "api/ExternalOrders/Single/" + id).Type);
        }

        [Fact]
        public void GlobalConfigurationIsReadAndAllOptionsNeedTheCompanySettingsRight()
        {
            // Each object[] becomes Query's params array itself, so its id and value fill @P0 and
            // @P1; UPDATE OR INSERT ... MATCHING (ID) writes the option whether or not its row
            // exists.
            foreach (var option in new[] { new object[] { 1, "5.2" }, new object[] { 2, "CHF" }, new object[] { 6, "1" }, new object[] { 8, "19.00" }, new object[] { 60, "True" } })
                HostFixture.Query("UPDATE OR INSERT INTO SYS_OPTIONS (ID, OPTIONVALUE) VALUES (@P0, @P1) MATCHING (ID)", option);

            // Get turns option values into typed fields: '5.2' and 'CHF' stay text, '1' becomes
            // the int 1, '19.00' the decimal 19 and 'True' a bool.
            var configuration = call(HttpMethod.Get, "api/GlobalConfigurations/Get");
            Assert.Equal("5.2", (string)configuration["DatabaseVersion"]);
            Assert.Equal("CHF", (string)configuration["CurrencyCode"]);
            Assert.Equal(1, (int)configuration["DefaultPriceKind"]);
            Assert.Equal(19m, (decimal)configuration["VatCode1"]);
            Assert.True((bool)configuration["SwissRounding"]);

            // GetAll lists the raw options, here option 60 with its text value 'True'.
            Assert.Contains(call(HttpMethod.Get, "api/GlobalConfigurations/GetAll"), option => (int)option["Id"] == 60 && (string)option["OptionValue"] == "True");

            // Login built without the GlobalConfigurations View right id: GetAll is refused with
            // 403, while Get still answers 200.
            string token = host.LoginWithout("crud-ohne-einstellungen", 9602, Erp.Core.Modules.GlobalConfigurations.Constants.UserRights.View.Id);
            Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Get, "api/GlobalConfigurations/GetAll", null, token).StatusCode);
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Get, "api/GlobalConfigurations/Get", null, token).StatusCode);
        }
    }
}
