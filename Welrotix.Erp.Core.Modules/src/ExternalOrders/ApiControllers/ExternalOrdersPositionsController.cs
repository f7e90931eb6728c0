/*
 * Exposes ExternalOrderPosition entities through the same generic CRUD base with the same four
 * External Orders rights as the order controller, so positions need no rights of their own.
 */
using Welrotix.Erp.Core.Modules.ExternalOrders.Entities;
using Welrotix.Erp.Core.Modules.ExternalOrders.Constants;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.ApiControllers
{
    public class ExternalOrdersPositionsController : CrudApiController<ExternalOrderPosition>
    {
        public ExternalOrdersPositionsController() : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim()) { }
    }
}
