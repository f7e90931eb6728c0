/*
 * Defines the Debit module's five access rights with fixed Ids 5200 to 5204, each created with
 * IsSet true, and lists them through Get.
 */
using System.Linq;
using System.Collections.Generic;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.Debit.Constants
{
    public static class UserRights
    {
        /// <summary>
        /// Builds a new list on each call, but its items are the shared static UserRight objects,
        /// so changing one item changes the field itself.
        /// </summary>
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>() {
                View,
                New,
                Edit,
                Delete,
                Process
            }.AsQueryable();
        }

        public static UserRight View = new UserRight() { Id = 5200, Name = "Debit_View"       , IsSet = true };
        public static UserRight New = new UserRight() { Id = 5201, Name = "Debit_New"         , IsSet = true };
        public static UserRight Edit = new UserRight() { Id = 5202, Name = "Debit_Edit"        , IsSet = true };
        public static UserRight Delete = new UserRight() { Id = 5203, Name = "Debit_Delete"      , IsSet = true };
        public static UserRight Process = new UserRight() { Id = 5204, Name = "Debit_ViewStatistics", IsSet = true };
    }
}
