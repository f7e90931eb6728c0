/*
 * Declares the dashboard's single user right, Dashboard_View with id 2000, and returns it as a
 * one-item queryable list. The customer statistics service requires it for top-customer data.
 */
using System.Collections.Generic;
using Welrotix.Erp.Foundation.Entities;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.Dashboard.Constants
{
    public static class UserRights
    {
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>
            {
            View
            }.AsQueryable();
        }

        public static UserRight View = new UserRight { Id = 2000, Name = "Dashboard_View", IsSet = true };
    }
}
