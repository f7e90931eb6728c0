/*
 * Declares the purchase-invoice rights as shared static instances with ids 5700 to 5704 and
 * returns all five, in declaration order, as a queryable list.
 */
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.PurchaseInvoices.Constants
{
    public static class UserRights
    {
        public static UserRight View = new UserRight() { Id = 5700, Name = "PurchaseInvoices_View", IsSet = true };

        public static UserRight New = new UserRight() { Id = 5701, Name = "PurchaseInvoices_New", IsSet = true };

        public static UserRight Edit = new UserRight() { Id = 5702, Name = "PurchaseInvoices_Edit", IsSet = true };

        public static UserRight Delete = new UserRight() { Id = 5703, Name = "PurchaseInvoices_Delete", IsSet = true };

        public static UserRight ViewStatistics = new UserRight() { Id = 5704, Name = "PurchaseInvoices_View", IsSet = true };

        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>() {
                View,
                New,
                Edit,
                Delete,
                ViewStatistics
            }.AsQueryable();
        }
    }
}
