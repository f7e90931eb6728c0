/*
 * Defines the customer module's user rights as shared static UserRight values and exposes all five
 * through a queryable list. Other code can enumerate the list or check a single right directly, as
 * the statistics service does with ViewStatistics.
 */
using System.Collections.Generic;
using Welrotix.Erp.Foundation.Entities;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.Customers.Constants
{
    public static class UserRights
    {
        /// <summary>
        /// Builds a new list on each call from the static fields, in declaration order. The ids run
        /// 1100 to 1103 and then 1106.
        /// </summary>
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>
            {
            View,
            New,
            Edit,
            Delete,
            ViewStatistics
            }.AsQueryable();
        }

        public static UserRight View = new UserRight { Id = 1100, Name = "Customers_View", IsSet = true };
        public static UserRight New = new UserRight { Id = 1101, Name = "Customers_New", IsSet = true };
        public static UserRight Edit = new UserRight { Id = 1102, Name = "Customers_Edit", IsSet = true };
        public static UserRight Delete = new UserRight { Id = 1103, Name = "Customers_Delete", IsSet = true };
        public static UserRight ViewStatistics = new UserRight { Id = 1106, Name = "Customers_ViewStatistics", IsSet = true };
    }
}
