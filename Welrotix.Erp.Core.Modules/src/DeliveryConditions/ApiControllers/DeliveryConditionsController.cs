/*
 * Exposes delivery conditions through the generic CRUD controller base, handing it the four
 * delivery-condition rights converted to claims.
 */
using Welrotix.Erp.Core.Modules.DeliveryConditions.Constants;
using Welrotix.Erp.Core.Modules.DeliveryConditions.Entities;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.DeliveryConditions.ApiControllers
{
    public class DeliveryConditionsController : CrudApiController<DeliveryCondition>
    {
        /// <summary>
        /// The claims are passed in View, New, Edit, Delete order, matching the base constructor's
        /// parameter order.
        /// </summary>
        public DeliveryConditionsController()
            : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {
        }
    }
}
