/*
 * Serves HTTP endpoints that read, create, update and delete customers, and read-only customer
 * statistics. Create and update bodies pass a model-state check, then a claim check, and are
 * normalized by setting the customer type and location, deriving the customer kind from the
 * company name, applying defaults and bounds, and mapping the country name to a code before they
 * are stored. Create draws the Id and next number under a shared static lock; update keeps the
 * stored number and overwrites the other fields. Both return the customer re-read through
 * crudService, and the list variants run the single-item path per element inside Task.Run.
 */
using Welrotix.Erp.Core.Modules.Contacts.Entities;
using Welrotix.Erp.Core.Modules.Customers.Constants;
using Welrotix.Erp.Core.Modules.Customers.Entities;
using Welrotix.Erp.Core.Modules.Customers.Services;
using Welrotix.Erp.Core.Modules.Customers.ValueObjects;
using Welrotix.Erp.Core.Modules.System.Enums;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Enums;
using Welrotix.Erp.Foundation.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace Welrotix.Erp.Core.Modules.Customers.ApiControllers
{
    #region Customers
    /// <summary>
    /// Every action calls this.Init() before it uses crudService, and the private helpers are
    /// reached only after Init, so a new action should keep that order.
    /// </summary>
    public class CustomersController : CrudApiController
    {
        /// <summary>
        /// Static so that all controller instances in this process share it; Web API creates a
        /// controller per request, so a per-instance lock would not serialize concurrent creates.
        /// </summary>
        static readonly object numberLock = new object();

        /// <summary>
        /// Hands the view, new, edit and delete claims to the base controller.
        /// </summary>
        public CustomersController()
            : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {
        }

        #region GET
        
        /// <summary>
        /// Liefert einen einzelnen Kunden
        /// </summary>
        /// <param name="id">Interner Schlüssel</param>
        [HttpGet, Authorize, ActionName("Single")]
        public Customer Read(int id)
        {
            // Initialisierung
            this.Init();

            // Ergebnis liefern
            return crudService.Read<Customer>(id);
        }
                
        /// <summary>
        /// Gibt die Liste aller Kunden zurück
        /// </summary>
        [HttpGet, Authorize, ActionName("List")]
        public IQueryable<Customer> Read()
        {
            // Initialisierung
            this.Init();

            // Ergebnis liefern
            return crudService.Read<Customer>();
        }
        
        #endregion

        #region POST
        
        /// <summary>
        /// Speichert einen einzelnen Kunden
        /// </summary>
        /// <param name="contactItem">Der zu speichernde Kunden</param>
        [HttpPost, Authorize, ActionName("Single")]
        public Customer Create(ContactItem contactItem)
        {
            // Validierung
            if (!ModelState.IsValid)
            {
                // The model-state check runs before the rights check, so a malformed body yields
                // 400 even for a caller without the New claim.
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Rechteprüfung
            var claim = UserRights.New.ToClaim();
            // Besides the Authorize attribute, the caller must carry the New claim; without it the
            // request ends with 403 before Init runs.
            if (!Identity.HasClaim(claim.Type, claim.Value))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            // Initialisierung
            this.Init();

            // Ergebnis liefern
            return this.addCustomer(contactItem);
        }

        /// <summary>
        /// Speichert die Massendaten von Kunden
        /// </summary>
        /// <param name="contactItem">Die zu speichernden Kunden</param>
        [HttpPost, Authorize, ActionName("List")]
        public Task<IQueryable<Customer>> Create(IEnumerable<ContactItem> contactItem)
        {
            // Validierung
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Rechteprüfung
            var claim = UserRights.New.ToClaim();
            // A missing New claim rejects the whole batch; otherwise each item goes through
            // addCustomer in turn, so every item takes the lock for its own number.
            if (!Identity.HasClaim(claim.Type, claim.Value))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            // Initialisierung
            this.Init();
            
            // Ergebnis liefern (Task)
            return Task.Run(() => contactItem.Select(this.addCustomer).TrimNull().AsQueryable());
        }

        #endregion

        #region PUT
       
        /// <summary>
        /// Updatet einen Kunden anhand der ID (Feld IDENT)
        /// </summary>
        /// <param name="contactItem">Der zu aktualisierende Kunde</param>
        [HttpPut, Authorize, ActionName("Single")]
        public Customer Update(ContactItem contactItem)
        {
            // Validierung
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Rechteprüfung
            var claim = UserRights.Edit.ToClaim();
            // Updates need the Edit claim rather than New.
            if (!Identity.HasClaim(claim.Type, claim.Value))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            // Initialisierung
            this.Init();

            // Aktualisierung
            return this.updateCustomer(contactItem);
        }

        /// <summary>
        /// Updatet die Massendaten von Kunden anhand der ID (Feld IDENT)
        /// </summary>
        /// <param name="contactItem">Die zu aktualisierenden Kunden</param>
        [HttpPut, Authorize, ActionName("List")]
        public Task<IQueryable<Customer>> Update(IEnumerable<ContactItem> contactItem)
        {
            // Validierung
            if (!ModelState.IsValid)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // Rechteprüfung
            var claim = UserRights.Edit.ToClaim();
            // updateCustomer returns null for an Id that is not stored, and such entries are
            // passed through TrimNull before the list is returned.
            if (!Identity.HasClaim(claim.Type, claim.Value))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            // Initialisierung
            this.Init();

            // Ergebnis liefern (Task)
            return Task.Run(() => contactItem.Select(this.updateCustomer).TrimNull().AsQueryable());
        }
        
        #endregion

        #region DELETE

        /// <summary>
        /// Löscht einen einzelnen Kunden
        /// </summary>
        /// <param name="id">Interner Schlüssel</param>
        [HttpDelete, Authorize, ActionName("Single")]
        public HttpResponseMessage Delete(int id)
        {
            // Initialisierung
            this.Init();

            // Löschen
            crudService.Delete<Customer>(id);

            // Returncode
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }
        
        /// <summary>
        /// Löscht die Massendaten von Kunden
        /// </summary>
        /// <param name="ids">Die Ids der zu löschenden Kunden</param>
        [HttpDelete, Authorize, ActionName("List")]
        public HttpResponseMessage Delete(IEnumerable<int> ids)
        {
            // Initialisierung
            this.Init();

            // Löschen
            crudService.Delete<Customer>(ids.Cast<object>().AsQueryable()).Wait();

            // Returncode
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }
        
        #endregion
        
        #region Private Methoden
        
        /// <summary>
        /// Kunde anlegen
        /// </summary>
        /// <param name="contactItem">Der anzulegende Kunde</param>
        private Customer addCustomer(ContactItem contactItem)
        {
            // Editor and edit time are stamped from the server side, so values sent by the caller
            // are overwritten.
            contactItem.EditUser = Identity.GetUserId(this.Request.DatabaseId());
            contactItem.EditDate = DateTime.Now;
            // Location and ContactType are set whatever the caller sent; the Customer type also
            // selects which CUSTNO range the number query below scans.
            contactItem.Location = 1000;
            contactItem.ContactType = ContactType.Customer;

            // Example: CompanyName "Acme" sets LastName to "Acme" and CustomerKind 0; a blank
            // CompanyName keeps LastName and sets CustomerKind 1.
            if (string.IsNullOrWhiteSpace(contactItem.CompanyName))
            {
                contactItem.CustomerKind = 1;
            }
            else
            {
                contactItem.LastName = contactItem.CompanyName;
                contactItem.CustomerKind = 0;
            }

            // Defaults and bounds go to the extension helpers: -1 for a missing price kind, 0 for
            // the price list, VatFree between 0 and 1, Discount between 0 and 100; updateCustomer
            // repeats these four lines, so a change belongs in both.
            contactItem.DefaultPriceKind = (PriceKind)(((int?)contactItem.DefaultPriceKind).DefaultInt(-1));
            contactItem.PriceListId = contactItem.PriceListId.DefaultInt(0);
            contactItem.VatFree = (short)(contactItem.VatFree.DefaultInt(0).IntInRange(0, 1));
            contactItem.Discount = contactItem.Discount.DefaultDecimal(0.0M).DecimalInRange(0.0M, 100.0M);

            // Number and insert run under one lock, so two concurrent creates cannot read the same
            // highest number.
            ContactItem newCustomer;
            lock (numberLock)
            {
                // A connection is opened per customer and held only for the Id, number and country
                // queries.
                using (var conn = DatabaseConnectionsService.GetConnection(Request))
                {
                    QueryService queryService = new QueryService(conn);
                    // Firebird generators advance outside transactions, so this Id is consumed
                    // even if the later insert fails; the row is then created with this Id.
                    contactItem.Id = queryService.QueryToInt("SELECT GEN_ID(BAS_CUST_PRIMARYKEY, 1) FROM RDB$DATABASE");
                    // The next number is the current highest CUSTNO for customers plus one. On an
                    // empty table MAX returns NULL; the result then depends on how QueryToInt maps
                    // NULL, and may be 1.
                    contactItem.Number = 1 + queryService.QueryToInt("SELECT MAX(CUSTNO) FROM BAS_CUSTOMERS WHERE CONTACTTYPE = " + ((short)contactItem.ContactType.Value).ToString());

                    using var cmd = conn.CreateCommand();
                    // The lowercased input is matched as a substring, so "deutschland" matches any
                    // country whose lowercased name contains it, and FIRST 1 takes one row when
                    // several match.
                    cmd.CommandText = "SELECT FIRST 1 CODE FROM SUP_COUNTRIES WHERE LOWER(COUNTRY) LIKE '%' || @COUNTRY || '%'";
                    cmd.Parameters.Add(new FirebirdSql.Data.FirebirdClient.FbParameter("COUNTRY", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar, 50) { Value = (contactItem.Country ?? "").ToLower() });
                    // ExecuteScalar returns null when no country matches; the country is then left
                    // empty.
                    var countryCode = cmd.ExecuteScalar()?.ToString();
                    // A blank country becomes "D"; otherwise the looked-up code replaces the name
                    // the caller sent.
                    contactItem.Country = string.IsNullOrWhiteSpace(contactItem.Country) ? "D" : countryCode;
                }

                // The insert stays inside the lock so that no other create can read the same
                // highest number before this row is stored.
                newCustomer = crudService.Create<ContactItem>(contactItem);
            }

            // The stored row is re-read as a Customer for the response, and AppId is copied over
            // from the created item so the caller's value comes back with it.
            Customer result = crudService.Read<Customer>(newCustomer.Id);
            result.AppId = newCustomer.AppId;

            return result;
        }

        /// <summary>
        /// Kunde aktualisieren
        /// </summary>
        /// <param name="contactItem">Der zu aktualisierende Kunde</param>
        private Customer updateCustomer(ContactItem contactItem)
        {
            // Normalization matches addCustomer, but no Id or number is generated; the Id in the
            // body selects the row.
            contactItem.EditUser = Identity.GetUserId(this.Request.DatabaseId());
            contactItem.EditDate = DateTime.Now;
            contactItem.Location = 1000;
            contactItem.ContactType = ContactType.Customer;

            if (string.IsNullOrWhiteSpace(contactItem.CompanyName))
            {
                contactItem.CustomerKind = 1;
            }
            else
            {
                contactItem.LastName = contactItem.CompanyName;
                contactItem.CustomerKind = 0;
            }

            contactItem.DefaultPriceKind = (PriceKind)(((int?)contactItem.DefaultPriceKind).DefaultInt(-1));
            contactItem.PriceListId = contactItem.PriceListId.DefaultInt(0);
            contactItem.VatFree = (short)(contactItem.VatFree.DefaultInt(0).IntInRange(0, 1));
            contactItem.Discount = contactItem.Discount.DefaultDecimal(0.0M).DecimalInRange(0.0M, 100.0M);

            using (var conn = DatabaseConnectionsService.GetConnection(Request))
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT FIRST 1 CODE FROM SUP_COUNTRIES WHERE LOWER(COUNTRY) LIKE '%' || @COUNTRY || '%'";
                // Same country lookup as in create: a blank country becomes "D", and an unmatched
                // name leaves the country empty.
                cmd.Parameters.Add(new FirebirdSql.Data.FirebirdClient.FbParameter("COUNTRY", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar, 50) { Value = (contactItem.Country ?? "").ToLower() });
                var countryCode = cmd.ExecuteScalar()?.ToString();
                contactItem.Country = string.IsNullOrWhiteSpace(contactItem.Country) ? "D" : countryCode;

                // The data context works on the same connection that ran the country lookup.
                using (var context = new Core.Data.CoreDataContext(conn))
                {
                    var customer = context.ContactItems.Find(contactItem.Id);

                    if (customer == null)
                    {
                        // An unknown Id saves nothing and yields null, which the list update
                        // removes from its result.
                        return null;
                    }

                    // The stored number is carried over, so an update cannot change the customer
                    // number.
                    contactItem.Number = customer.Number;

                    // SetValues copies every matching property of the body onto the tracked
                    // entity, so a field left null in the request overwrites the stored value;
                    // omitting Phone2, for example, clears it.
                    context.Entry(customer).CurrentValues.SetValues(contactItem);

                    context.SaveChanges();

                    // Read back after SaveChanges so the response shows the stored state.
                    return crudService.Read<Customer>(contactItem.Id);
                }
            }
        }
        #endregion
    }
    #endregion

    #region Customer Statistics
    /// <summary>
    /// Authorize on the class covers both actions; no extra claim is checked here.
    /// </summary>
    [Authorize]
    public class CustomerStatisticsController : ApiController
    {
        #region GET

        /// <summary>
        /// Gibt die Statistik zum Kunden anhand der ID zurück
        /// </summary>
        /// <param name="id">Ident des Kunden</param>
        [HttpGet, ActionName("Single")]
        public CustomerStatistics Single(int id)
        {
            // A new service is created per call and given the request together with the customer
            // Id.
            CustomerStatisticsService service = new CustomerStatisticsService();
            return service.Get(id, this.Request);
        }

        /// <summary>
        /// Gibt die Statistik von allen Kunden zurück
        /// </summary>
        [HttpGet, ActionName("List")]
        public List<CustomerStatistics> List()
        {
            // Same as Single, but returns the statistics of all customers in one list.
            CustomerStatisticsService service = new CustomerStatisticsService();
            return service.GetAll(this.Request);
        }
        #endregion
    }
    #endregion
}
