/*
 * Defines the suitor permissions as shared static UserRight objects with ids 5900 to 5903 and
 * 5906, each with IsSet true. Get returns those five in declaration order as a queryable built
 * from a new list on every call. No right here uses 5904 or 5905.
 */
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.Suitors.Constants
{
    public static class UserRights
    {
        public static UserRight View = new UserRight() { Id = 5900, Name = "Suitor_View", IsSet = true };
        public static UserRight New = new UserRight() { Id = 5901, Name = "Suitor_New", IsSet = true };
        public static UserRight Edit = new UserRight() { Id = 5902, Name = "Suitor_Edit", IsSet = true };
        public static UserRight Delete = new UserRight() { Id = 5903, Name = "Suitor_Delete", IsSet = true };

        public static UserRight ViewStatistics = new UserRight() { Id = 5906, Name = "Suitor_ViewStatistics", IsSet = true };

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
