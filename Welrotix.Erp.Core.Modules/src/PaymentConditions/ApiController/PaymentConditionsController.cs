/*
 * Exposes payment conditions through the generic CRUD controller base, handing it the four
 * payment-condition rights as claims.
 */
using Welrotix.Erp.Core.Modules.PaymentConditions.Constants;
using Welrotix.Erp.Core.Modules.PaymentConditions.Entities;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.PaymentConditions.ApiController
{
    public class PaymentConditionsController : CrudApiController<PaymentCondition>
    {
        public PaymentConditionsController()
            : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {
        }
    }
}
