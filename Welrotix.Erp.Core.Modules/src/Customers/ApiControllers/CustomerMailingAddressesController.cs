/*
 * Exposes customer mailing addresses through CrudApiController typed on CustomerMailingAddress.
 * The class adds no members of its own and only hands its base the View, New, Edit and Delete
 * right claims.
 */
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Customers.Constants;
using Welrotix.Erp.Core.Modules.Customers.Entities;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Data;

namespace Welrotix.Erp.Core.Modules.Customers.ApiControllers
{
    public class CustomerMailingAddressesController : CrudApiController<CustomerMailingAddress>
    {
        public CustomerMailingAddressesController():
            base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {}        
    }
}
