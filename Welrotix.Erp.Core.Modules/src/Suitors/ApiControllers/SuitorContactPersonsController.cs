/*
 * An ASP.NET Web API controller that reads, creates, updates and deletes contact persons whose
 * parent contact is a suitor. Reads keep only rows whose ContactId matches an Id in Suitors.
 * Creation checks the parent with a count query, takes a new Id from a database generator, and
 * inserts through crudService. Updates load the stored row, keep its ContactId and copy the
 * incoming values over it. The list actions run the single-item helpers on each element, and each
 * write action calls Init before any crudService use.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;
using System.Web.Http;
using System.Net.Http;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Core.Modules.Suitors.Constants;
using Welrotix.Erp.Core.Data;
using Welrotix.Erp.Core.Modules.Suitors.Entities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Erp.Core.Modules.Contacts.Entities;

namespace Welrotix.Erp.Core.Modules.Suitors.ApiControllers
{
    public class SuitorContactPersonsController : CrudApiController
    {
        /// <summary>
        /// Hands the View, New, Edit and Delete rights, as claims, to the CrudApiController base.
        /// </summary>
        public SuitorContactPersonsController() : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim()) { }

        #region actions

        [HttpGet]
        [Authorize]
        [ActionName("Single")]
        public SuitorContactPerson Read(int id)
        {
            // The View claim is checked on ClaimsPrincipal.Current before any connection is
            // opened, so a caller without it gets 403.
            if (!ClaimsPrincipal.Current.HasClaim(UserRights.View.ToClaim().Type, UserRights.View.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            using (CoreDataContext context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request)))
            {
                // Yields null when the id does not exist or when its ContactId is not a suitor.
                return context.SuitorContactPersons.FirstOrDefault(e => e.Id == id && context.Suitors.Any(s => s.Id == e.ContactId));
            }
        }

        [HttpGet]
        [Authorize]
        [ActionName("List")]
        public IQueryable<SuitorContactPerson> Read()
        {
            if (!ClaimsPrincipal.Current.HasClaim(UserRights.View.ToClaim().Type, UserRights.View.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            CoreDataContext context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request));
            // The query is returned unexecuted, so the context stays undisposed: the Suitors
            // filter runs only when the result is enumerated.
            return context.SuitorContactPersons.Where(e => context.Suitors.Any(s => s.Id == e.ContactId));
        }

        [HttpPost]
        [Authorize]
        [ActionName("Single")]
        public SuitorContactPerson Create(ContactPersonItem contactPersonItem)
        {
            // Model validation comes before the rights check, so an invalid body returns 400 even
            // to a caller lacking the New claim.
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            if (!Identity.HasClaim(UserRights.New.ToClaim().Type, UserRights.New.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            // Init runs before addContactPerson because that helper writes through crudService.
            Init();
            return addContactPerson(contactPersonItem);
        }

        [HttpPost]
        [Authorize]
        [ActionName("List")]
        public Task<IQueryable<SuitorContactPerson>> Create(IEnumerable<ContactPersonItem> contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            if (!Identity.HasClaim(UserRights.New.ToClaim().Type, UserRights.New.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();
            return Task.Run(() =>
            {
                // Items are handled one at a time by addContactPerson, and the first rejected item
                // throws an HttpResponseException.
                return contactPersonItem.Select(c => addContactPerson(c)).TrimNull().AsQueryable();
            });
        }

        [HttpPut]
        [Authorize]
        [ActionName("Single")]
        public SuitorContactPerson Update(ContactPersonItem contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            if (!Identity.HasClaim(UserRights.Edit.ToClaim().Type, UserRights.Edit.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();
            return updateContactPerson(contactPersonItem);
        }

        [HttpPut]
        [Authorize]
        [ActionName("List")]
        public Task<IQueryable<SuitorContactPerson>> Update(IEnumerable<ContactPersonItem> contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            if (!Identity.HasClaim(UserRights.Edit.ToClaim().Type, UserRights.Edit.ToClaim().Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();
            return Task.Run(() =>
            {
                // updateContactPerson returns null for unknown ids or non-suitor parents, and
                // TrimNull drops those results. For example, three items with one unknown Id give
                // two results.
                return contactPersonItem.Select(c => updateContactPerson(c)).TrimNull().AsQueryable();
            });
        }

        [HttpDelete]
        [Authorize]
        [ActionName("Single")]
        public HttpResponseMessage Delete(int id)
        {
            Init();
            crudService.Delete<SuitorContactPerson>(id);
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [HttpDelete]
        [Authorize]
        [ActionName("List")]
        public HttpResponseMessage Delete(IEnumerable<int> ids)
        {
            Init();
            // The ids are boxed to object for crudService's queryable overload, and Wait blocks
            // until the delete task finishes.
            crudService.Delete<SuitorContactPerson>(ids.Cast<object>().AsQueryable()).Wait();
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        #endregion

        #region private

        SuitorContactPerson addContactPerson(ContactPersonItem contactPersonItem)
        {
            // These stamps change the caller's item, and Location is set to 1000 on every created
            // row.
            contactPersonItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactPersonItem.EditDate = DateTime.Now;
            contactPersonItem.Location = 1000;

            // A negative ContactId gives 400 without opening a connection, while zero passes here
            // and is left to the count check.
            if (contactPersonItem.ContactId < 0)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            using (DbConnection connection = DatabaseConnectionsService.GetConnection(Request))
            {
                QueryService queryService = new QueryService(connection);

                string query = $"SELECT COUNT(ID) FROM BAS_CUSTOMERS WHERE ID = {contactPersonItem.ContactId} AND CONTACTTYPE = 5";

                // The parent must appear exactly once in BAS_CUSTOMERS with CONTACTTYPE 5,
                // otherwise the result is 400.
                if (queryService.QueryToInt(query) != 1)
                    throw new HttpResponseException(HttpStatusCode.BadRequest);

                // GEN_ID increments the generator BAS_CUST_CONT_PRIMARYKEY and reads it through
                // the Firebird RDB$DATABASE table. Any Id sent in the body is overwritten before
                // the insert.
                contactPersonItem.Id = queryService.QueryToInt("SELECT GEN_ID(BAS_CUST_CONT_PRIMARYKEY, 1) FROM RDB$DATABASE");
            }

            ContactPersonItem newContactPerson = crudService.Create<ContactPersonItem>(contactPersonItem);
            // The row is read back as SuitorContactPerson under the same Id, and AppId is copied
            // from the created item onto that result.
            SuitorContactPerson newSuitorContactPerson = crudService.Read<SuitorContactPerson>(newContactPerson.Id);
            newSuitorContactPerson.AppId = newContactPerson.AppId;

            return newSuitorContactPerson;
        }

        SuitorContactPerson updateContactPerson(ContactPersonItem contactPersonItem)
        {
            contactPersonItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactPersonItem.EditDate = DateTime.Now;
            contactPersonItem.Location = 1000;

            using (CoreDataContext context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request)))
            {
                // Find looks up the stored row by the Id in the body, so that Id picks which row
                // is changed.
                ContactPersonItem dbContactPerson = context.ContactPersonItems.Find(contactPersonItem.Id);

                if (dbContactPerson == null) return null;

                var parentId = dbContactPerson.ContactId;
                // The suitor check uses the stored ContactId, not the one in the body.
                if (!context.Suitors.Any(s => s.Id == parentId)) return null;

                // The stored parent is forced back in, so SetValues cannot move the person to
                // another contact. SetValues copies every matching property, including the new
                // edit stamps.
                contactPersonItem.ContactId = dbContactPerson.ContactId;
                context.Entry(dbContactPerson).CurrentValues.SetValues(contactPersonItem);
                context.SaveChanges();
                // The result is read back after SaveChanges, so it reflects the committed values.
                return crudService.Read<SuitorContactPerson>(contactPersonItem.Id);
            }
        }

        #endregion
    }
}
