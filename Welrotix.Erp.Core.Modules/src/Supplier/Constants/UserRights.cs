/*
 * Defines the supplier permissions as shared static UserRight objects with ids 1200 to 1203 and
 * 1206, each with IsSet true. Get returns those five in declaration order as a queryable built
 * from a fresh list on each call. No right here uses 1204 or 1205.
 */
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.Supplier.Constants
{
    public static class UserRights
    {
        public static UserRight View = new UserRight() { Id = 1200, Name = "Suppliers_View", IsSet = true };
        public static UserRight New = new UserRight() { Id = 1201, Name = "Suppliers_New", IsSet = true };
        public static UserRight Edit = new UserRight() { Id = 1202, Name = "Suppliers_Edit", IsSet = true };
        public static UserRight Delete = new UserRight() { Id = 1203, Name = "Suppliers_Delete", IsSet = true };

        public static UserRight ViewStatistics = new UserRight() { Id = 1206, Name = "Suppliers_ViewStatistics", IsSet = true };

        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>()
            {
                View,
                New,
                Edit,
                Delete,
                ViewStatistics
            }
            .AsQueryable();
        }
    }
}
