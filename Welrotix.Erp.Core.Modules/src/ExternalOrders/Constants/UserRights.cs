/*
 * Defines the four External Orders access rights, Ids 10000 to 10003, each with IsSet true; Get
 * wraps them in a new queryable list whose items are these shared static objects.
 */
using System.Linq;
using System.Collections.Generic;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.ExternalOrders.Constants
{
    public static class UserRights
    {
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>() {
                View,
                New,
                Edit,
                Delete
            }.AsQueryable();
        }

        public static UserRight View = new UserRight() { Id = 10000, Name = "ExternalOrders_View", IsSet = true };
        public static UserRight New = new UserRight() { Id = 10001, Name = "ExternalOrders_New", IsSet = true };
        public static UserRight Edit = new UserRight() { Id = 10002, Name = "ExternalOrders_Edit", IsSet = true };
        public static UserRight Delete = new UserRight() { Id = 10003, Name = "ExternalOrders_Delete", IsSet = true };
    }
}
