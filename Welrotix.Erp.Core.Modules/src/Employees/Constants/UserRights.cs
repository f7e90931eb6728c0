/*
 * Defines the employee rights, ids 1700 to 1703, as static UserRight instances; Get returns them
 * in View, New, Edit, Delete order.
 */
using System.Collections.Generic;
using System.Linq;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.Employees.Constants
{
    public static class UserRights
    {
        /// <summary>
        /// A fresh list per call, but it holds the shared instances, so editing an element such as
        /// IsSet changes the static field's object itself.
        /// </summary>
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight> { View, New, Edit, Delete }.AsQueryable();
        }
        
        public static UserRight View = new UserRight
        {
            Id = 1700,
            Name = "Employees_View",
            IsSet = true
        };

        public static UserRight New = new UserRight
        {
            Id = 1701,
            Name = "Employees_New",
            IsSet = true
        };

        public static UserRight Edit = new UserRight
        {
            Id = 1702,
            Name = "Employees_Edit",
            IsSet = true
        };

        public static UserRight Delete = new UserRight
        {
            Id = 1703,
            Name = "Employees_Delete",
            IsSet = true
        };
        
    }
}
