/*
 * Gives Product entities the shared CrudApiController behaviour, passing claims built from the
 * View, New, Edit and Delete user rights to the base constructor, in the same order as the other
 * product controllers.
 */
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Core.Modules.Products.Entities;
using Welrotix.Erp.Core.Modules.Products.Constants;
using Welrotix.Erp.Foundation.Exceptions;
using Welrotix.Erp.Core.Modules.Security.Extensions;

namespace Welrotix.Erp.Core.Modules.Products.ApiControllers
{
    public class ProductsController : CrudApiController<Product>
    {
        public ProductsController():base(
            UserRights.View.ToClaim(),
            UserRights.New.ToClaim(),
            UserRights.Edit.ToClaim(),
            UserRights.Delete.ToClaim())
        {
        }
    }
}
