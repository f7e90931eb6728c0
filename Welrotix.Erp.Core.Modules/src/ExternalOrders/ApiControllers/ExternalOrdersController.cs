/*
 * Exposes ExternalOrder entities through the generic CRUD API base class, handing it the four
 * External Orders rights as claims in View, New, Edit, Delete order.
 */
using Welrotix.Erp.Core.Modules.ExternalOrders.Entities;
using Welrotix.Erp.Core.Modules.ExternalOrders.Constants;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.ApiControllers
{
    public class ExternalOrdersController : CrudApiController<ExternalOrder>
    {
        public ExternalOrdersController() : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim()) { }
    }
}
