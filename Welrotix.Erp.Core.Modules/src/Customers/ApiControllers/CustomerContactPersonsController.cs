/*
 * Serves Web API actions for contact persons that belong to customers, each in a single-item and a
 * list form for read, create, update and delete. Every action first checks the caller's identity
 * for the matching right claim and answers 403 if the claim is missing. Create and update also
 * reject an invalid model with 400. Every action that writes calls Init before crudService is
 * used. Reads and updates keep only rows whose ContactId matches a customer, while creation checks
 * this with a count query on BAS_CUSTOMERS. The list forms of create and update run the private
 * single-item helpers over each item.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Welrotix.Erp.Core.Data;
using Welrotix.Erp.Core.Modules.Customers.Constants;
using Welrotix.Erp.Core.Modules.Customers.Entities;
using Welrotix.Erp.Core.Modules.Contacts.Entities;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Enums;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Modules.Customers.ApiControllers
{
    public class CustomerContactPersonsController : CrudApiController
    {
        /// <summary>
        /// Hands the base controller the View, New, Edit and Delete right claims.
        /// </summary>
        public CustomerContactPersonsController()
            : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {
        }

        [HttpGet]
        [Authorize]
        [ActionName("Single")]
        public CustomerContactPerson Read(int id)
        {
            var claim = UserRights.View.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            using (var context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request)))
            {
                // Returns null when no row has this id, or when the row's ContactId matches no
                // customer, so contact persons of other contact types are not returned here.
                return context.CustomerContactPersons.FirstOrDefault(e => e.Id == id && context.Customers.Any(s => s.Id == e.ContactId));
            }
        }

        [HttpGet]
        [Authorize]
        [ActionName("List")]
        public IQueryable<CustomerContactPerson> Read()
        {
            var claim = UserRights.View.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            // The context is not wrapped in using because the query is returned unexecuted and
            // still needs the context when it is enumerated.
            var context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request));

            return context.CustomerContactPersons.Where(e => context.Customers.Any(s => s.Id == e.ContactId));
        }

        [HttpPost]
        [Authorize]
        [ActionName("Single")]
        public CustomerContactPerson Create(ContactPersonItem contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var claim = UserRights.New.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            return addContactPerson(contactPersonItem);
        }

        [HttpPost]
        [Authorize]
        [ActionName("List")]
        public Task<IQueryable<CustomerContactPerson>> Create(IEnumerable<ContactPersonItem> contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var claim = UserRights.New.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            // Each item goes through addContactPerson, the same path as the single create, and the
            // results are passed through TrimNull.
            return Task.Run(() => contactPersonItem.Select(addContactPerson).TrimNull().AsQueryable());
        }

        [HttpPut]
        [Authorize]
        [ActionName("Single")]
        public CustomerContactPerson Update(ContactPersonItem customerContactItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var claim = UserRights.Edit.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            return updateContactPerson(customerContactItem);
        }

        [HttpPut]
        [Authorize]
        [ActionName("List")]
        public Task<IQueryable<CustomerContactPerson>> Update(IEnumerable<ContactPersonItem> contactPersonItem)
        {
            if (!ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var claim = UserRights.Edit.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            // updateContactPerson returns null for ids that are missing or that belong to a
            // non-customer, and those results are passed through TrimNull.
            return Task.Run(() => contactPersonItem.Select(updateContactPerson).TrimNull().AsQueryable());
        }

        [HttpDelete]
        [Authorize]
        [ActionName("Single")]
        public HttpResponseMessage Delete(int id)
        {
            var claim = UserRights.Delete.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            crudService.Delete<CustomerContactPerson>(id);

            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        [HttpDelete]
        [Authorize]
        [ActionName("List")]
        public HttpResponseMessage Delete(IEnumerable<int> ids)
        {
            var claim = UserRights.Delete.ToClaim();
            if (!Identity.HasClaim(claim.Type, claim.Value))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            Init();

            // The ids are cast to object and turned into a queryable for crudService.Delete, and
            // Wait blocks until that delete task finishes before 204 is sent.
            crudService.Delete<CustomerContactPerson>(ids.Cast<object>().AsQueryable()).Wait();

            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        private CustomerContactPerson addContactPerson(ContactPersonItem contactPersonItem)
        {
            // The audit fields are stamped on the item before any check runs, replacing whatever
            // values the client sent.
            contactPersonItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactPersonItem.EditDate = DateTime.Now;
            contactPersonItem.Location = 1000;

            // A negative ContactId is refused before any database query runs.
            if (contactPersonItem.ContactId < 0)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            using (var connection = DatabaseConnectionsService.GetConnection(Request))
            {
                var queryService = new QueryService(connection);

                // The count is 1 only when a BAS_CUSTOMERS row has this id and the customer
                // contact type. A count of zero, meaning no such row or a row of another type,
                // ends in 400.
                var checkCustomerType = string.Format("SELECT COUNT(ID) FROM BAS_CUSTOMERS WHERE ID = {0} AND CONTACTTYPE = {1}", contactPersonItem.ContactId, (short)ContactType.Customer);

                if (queryService.QueryToInt(checkCustomerType) != 1)
                    throw new HttpResponseException(HttpStatusCode.BadRequest);

                // The new primary key is taken from the BAS_CUST_CONT_PRIMARYKEY generator,
                // advanced by one, before the row is created.
                contactPersonItem.Id = queryService.QueryToInt("SELECT GEN_ID(BAS_CUST_CONT_PRIMARYKEY, 1) FROM RDB$DATABASE");
            }

            var contactPerson = crudService.Create(contactPersonItem);
            // The created row is read back as a CustomerContactPerson, and the AppId from the
            // object that Create returned is copied onto it. The caller therefore gets the saved
            // row carrying that AppId.
            var customerContactPerson = crudService.Read<CustomerContactPerson>(contactPerson.Id);
            customerContactPerson.AppId = contactPerson.AppId;

            return customerContactPerson;
        }

        private CustomerContactPerson updateContactPerson(ContactPersonItem contactPersonItem)
        {
            contactPersonItem.EditUser = Identity.GetUserId(Request.DatabaseId());
            contactPersonItem.EditDate = DateTime.Now;
            contactPersonItem.Location = 1000;

            using (var context = new CoreDataContext(DatabaseConnectionsService.GetConnection(Request)))
            {
                var entity = context.ContactPersonItems.Find(contactPersonItem.Id);

                // Only contact persons of customers are updated here, as only those are read.
                if (entity == null || !context.Customers.Any(s => s.Id == entity.ContactId))
                    return null;

                // The stored ContactId overwrites the client's value, so an update cannot move the
                // person to another contact.
                contactPersonItem.ContactId = entity.ContactId;

                // SetValues copies matching property values from the item onto the tracked entity.
                // SaveChanges then writes them, and the row is read back through crudService.
                context.Entry(entity).CurrentValues.SetValues(contactPersonItem);
                context.SaveChanges();

                return crudService.Read<CustomerContactPerson>(contactPersonItem.Id);
            }
        }
    }
}
