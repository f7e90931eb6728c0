/*
 * Defines the delivery-condition rights as static UserRight instances, each created once with
 * IsSet true, and lists them through Get. Get wraps the current field values, so a reassigned
 * field or an edited instance shows up in later Get results.
 */
using System.Collections.Generic;
using System.Linq;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.DeliveryConditions.Constants
{
    public static class UserRights
    {
        /// <summary>
        /// Builds a new list on each call, in View, New, Edit, Delete order; AsQueryable runs over
        /// that list in memory, not against a database.
        /// </summary>
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight> { View, New, Edit, Delete }.AsQueryable();
        }
        
        public static UserRight View = new UserRight
        {
            Id = 1600,
            Name = "DeliveryConditions_View",
            IsSet = true
        };

        public static UserRight New = new UserRight
        {
            Id = 1600,
            Name = "DeliveryConditions_New",
            IsSet = true
        };

        public static UserRight Edit = new UserRight
        {
            Id = 1600,
            Name = "DeliveryConditions_Edit",
            IsSet = true
        };

        public static UserRight Delete = new UserRight
        {
            Id = 1600,
            Name = "DeliveryConditions_Delete",
            IsSet = true
        };
    }
}
