/*
 * Web API controller that reads, creates, updates and deletes suitors, which are stored as contact
 * items with the suitor contact type. Create and update actions reject an invalid model state with
 * 400, and every write action needs the matching New, Edit or Delete claim or returns 403. Before
 * saving, each contact item is normalised: the editor and date are stamped, location and type are
 * fixed, CustomerKind is derived and the country name is replaced by a code. Creates also draw a
 * primary key and the next interest number under a shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Contacts.Entities;
using Welrotix.Erp.Core.Modules.Suitors.Constants;
using Welrotix.Erp.Core.Modules.Suitors.Entities;
using Welrotix.Erp.Core.Modules.System.Enums;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Enums;
using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Erp.Foundation.Utilities;

namespace Welrotix.Erp.Core.Modules.Suitors.ApiControllers {

    public class SuitorsController : CrudApiController {

        /// <summary>
        /// Static, so every controller instance in the process shares this one lock.
        /// </summary>
        static readonly object numberLock = new object();

        /* CONSTRUCTOR 
        /**************/

        public SuitorsController()
            : base(Constants.UserRights.View.ToClaim(), Constants.UserRights.New.ToClaim(), Constants.UserRights.Edit.ToClaim(), Constants.UserRights.Delete.ToClaim()) { }

        /* METHODS
        /**********/

        [HttpGet, Authorize, ActionName("Single")]
        public Suitor Read(int id) {
            Init();
            return crudService.Read<Suitor>(id);
        }

        [HttpGet, Authorize, ActionName("List")]
        public IQueryable<Suitor> Read() {
            Init();
            return crudService.Read<Suitor>();
        }

        [HttpPost, Authorize, ActionName("Single")]
        public Suitor Create(ContactItem contactItem) {

            // Model state is checked before the rights, so a malformed request from an
            // unauthorised caller gets 400, not 403.
            if (!ModelState.IsValid) {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var claim = Constants.UserRights.New.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            return addSuitor(contactItem);
        }

        [HttpPost, Authorize, ActionName("List")]
        public Task<IQueryable<Suitor>> Create(IEnumerable<ContactItem> contactItems) {

            if (!ModelState.IsValid) {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var claim = Constants.UserRights.New.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            // Each item gets its own key, interest number and insert through addSuitor, one at a
            // time under its lock.
            return Task.Run(() => {
                return contactItems.Select(addSuitor).TrimNull().AsQueryable();
            });
        }

        [HttpPut, Authorize, ActionName("Single")]
        public Suitor Update(ContactItem contactItem) {

            if (!ModelState.IsValid) {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var claim = Constants.UserRights.Edit.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            return updateSuitor(contactItem);
        }

        [HttpPut, Authorize, ActionName("List")]
        public Task<IQueryable<Suitor>> Update(IEnumerable<ContactItem> contactItems) {

            if (!ModelState.IsValid) {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            var claim = Constants.UserRights.Edit.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            return Task.Run(() => {
                return contactItems.Select(updateSuitor).TrimNull().AsQueryable();
            });
        }

        [HttpDelete, Authorize, ActionName("Single")]
        public HttpResponseMessage Delete(int id) {

            var claim = Constants.UserRights.Delete.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            crudService.Delete<Suitor>(id);
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [HttpDelete, Authorize, ActionName("List")]
        public HttpResponseMessage Delete(IEnumerable<int> ids) {

            var claim = Constants.UserRights.Delete.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value)) {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            Init();
            // Wait blocks until the batch delete has finished, so 204 is sent only after it
            // completes. A failure surfaces as an AggregateException.
            crudService.Delete<Suitor>(ids.Cast<object>().AsQueryable()).Wait();
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        private Suitor addSuitor(ContactItem contactItem) {

            contactItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactItem.EditDate = DateTime.Now;
            // Location and contact type are forced on every create and update, whatever the client
            // sent.
            contactItem.Location = 1000;
            contactItem.ContactType = ContactType.Suitor;

            // CustomerKind is 1 without a company name. With one, LastName takes the company name
            // and CustomerKind is 0.
            if (string.IsNullOrWhiteSpace(contactItem.CompanyName)) {
                contactItem.CustomerKind = 1;
            } else {
                contactItem.LastName = contactItem.CompanyName;
                contactItem.CustomerKind = 0;
            }

            // New suitors start with no delivery or payment condition, standard price kind, price
            // list 0 and no VAT-free flag or discount. Updates keep whatever was sent for these.
            contactItem.DefaultDeliveryCondition = null;
            contactItem.DefaultPayCondition = null;
            contactItem.DefaultPriceKind = PriceKind.Standard;
            contactItem.PriceListId = 0;
            contactItem.VatFree = null;
            contactItem.Discount = null;

            // Number and insert run under one lock, so two concurrent creates cannot read the same
            // highest number.
            ContactItem newContactItem;
            lock (numberLock) {
                using (var connection = DatabaseConnectionsService.GetConnection(Request)) {

                    var queryService = new QueryService(connection);
                    // GEN_ID with step 1 advances the Firebird generator and returns its new
                    // value, which becomes the primary key before the insert.
                    contactItem.Id = queryService.QueryToInt("SELECT GEN_ID(BAS_CUST_PRIMARYKEY, 1) FROM RDB$DATABASE");
                    // Continues the numbering within this contact type; for example, if the
                    // highest INTERESTEDNO among suitors is 41, the new suitor gets 42.
                    contactItem.InteresstNumber = 1 + queryService.QueryToInt("SELECT MAX(INTERESTEDNO) FROM BAS_CUSTOMERS WHERE CONTACTTYPE = " + ((short)contactItem.ContactType).ToString());

                    using var command = connection.CreateCommand();
                    // Finds the first country whose lower-case name contains the given text; for
                    // example, "Austria" is searched as "austria", and the matching row's CODE is
                    // taken.
                    command.CommandText = "SELECT FIRST 1 CODE FROM SUP_COUNTRIES WHERE LOWER(COUNTRY) LIKE '%' || @COUNTRY || '%'";
                    command.Parameters.Add(new FirebirdSql.Data.FirebirdClient.FbParameter("COUNTRY", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar, 50) { Value = (contactItem.Country ?? string.Empty).ToLower() });

                    string country = command.ExecuteScalar()?.ToString();
                    // A blank Country becomes "D". Otherwise it becomes the looked-up code, or
                    // null when no row matches.
                    contactItem.Country = string.IsNullOrWhiteSpace(contactItem.Country) ? "D" : country;
                }

                newContactItem = crudService.Create(contactItem);
            }
            // The stored row is read back as a Suitor. AppId comes from the item that Create
            // returned, not from this read.
            var suitor = crudService.Read<Suitor>(newContactItem.Id);
            suitor.AppId = newContactItem.AppId;
            return suitor;
        }

        /// <summary>
        /// Applies the same normalisation as addSuitor except the default terms, then overwrites
        /// the stored contact with the sent values. Returns null when no contact has that Id.
        /// </summary>
        private Suitor updateSuitor(ContactItem contactItem) {
            contactItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactItem.EditDate = DateTime.Now;
            contactItem.Location = 1000;
            contactItem.ContactType = ContactType.Suitor;

            if (string.IsNullOrWhiteSpace(contactItem.CompanyName)) {
                contactItem.CustomerKind = 1;
            } else {
                contactItem.LastName = contactItem.CompanyName;
                contactItem.CustomerKind = 0;
            }

            using (var connection = DatabaseConnectionsService.GetConnection(Request)) {
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT FIRST 1 CODE FROM SUP_COUNTRIES WHERE LOWER(COUNTRY) LIKE '%' || @COUNTRY || '%'";
                command.Parameters.Add(new FirebirdSql.Data.FirebirdClient.FbParameter("COUNTRY", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar, 50) { Value = (contactItem.Country ?? string.Empty).ToLower() });

                string country = command.ExecuteScalar()?.ToString();
                contactItem.Country = string.IsNullOrWhiteSpace(contactItem.Country) ? "D" : country;

                using (var context = new Core.Data.CoreDataContext(connection)) {
                    var existing = context.ContactItems.Find(contactItem.Id);
                    if (existing == null) { return null; }
                    // The interest number always comes from the stored row, so an update cannot
                    // change the one assigned at creation.
                    contactItem.InteresstNumber = existing.InteresstNumber;

                    var entry = context.Entry(existing);
                    // SetValues copies each matching property of contactItem onto the tracked
                    // entity, so SaveChanges writes only the values that differ.
                    entry.CurrentValues.SetValues(contactItem);

                    context.SaveChanges();

                    return crudService.Read<Suitor>(contactItem.Id);
                }
            }
        }
    }
}
