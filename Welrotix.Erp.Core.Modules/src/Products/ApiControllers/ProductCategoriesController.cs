/*
 * Gives ProductCategory entities the shared CrudApiController behaviour, passing claims built from
 * the View, New, Edit and Delete user rights to the base constructor in that order.
 */
using Welrotix.Erp.Core.Modules.Products.Entities;
using Welrotix.Erp.Core.Modules.Products.Constants;
using Welrotix.Erp.Core.Utilities;

namespace Welrotix.Erp.Core.Modules.Products.ApiControllers
{
    public class ProductCategoriesController : CrudApiController<ProductCategory>
    {
        public ProductCategoriesController():base(
            UserRights.View.ToClaim(),
            UserRights.New.ToClaim(),
            UserRights.Edit.ToClaim(),
            UserRights.Delete.ToClaim())
        {
        }    
    }
}
