/*
 * Defines the finance module's user rights as shared static UserRight instances and returns all
 * seven of them as a queryable list through Get.
 */
using System.Linq;
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;

namespace Welrotix.Erp.Core.Modules.Finance.Constants
{
    public static class UserRights
    {
        public static IQueryable<UserRight> Get()
        {
            // The list is rebuilt on every call, so it holds whatever the public static fields
            // currently reference.
            return new List<UserRight>
            {
                UserRights.View,
                UserRights.New,
                UserRights.Edit,
                UserRights.Delete,
                UserRights.ViewStatistics,
                UserRights.ManualBooking,
                UserRights.OPList
            }.AsQueryable();
        }

        /// <summary>
        /// FinanceStatisticsService requires this right, together with the dashboard's View right,
        /// before it adds anything beyond an empty result.
        /// </summary>
        public static UserRight View = new UserRight { Id = 5100, Name = "Finance_View", IsSet = true };
        public static UserRight New = new UserRight { Id = 5101, Name = "Finance_New", IsSet = true };
        public static UserRight Edit = new UserRight { Id = 5102, Name = "Finance_Edit", IsSet = true };
        public static UserRight Delete = new UserRight { Id = 5103, Name = "Finance_Delete", IsSet = true };
        public static UserRight ViewStatistics = new UserRight { Id = 5106, Name = "Finance_ViewStatistics", IsSet = true };
        public static UserRight ManualBooking = new UserRight { Id = 5600, Name = "Finance_ViewStatistics", IsSet = true };
        /// <summary>
        /// FinanceStatisticsService checks this right for the open-claims count and, with the
        /// purchase-invoice ViewStatistics right, for TotalNetIncluded.
        /// </summary>
        public static UserRight OPList = new UserRight { Id = 5601, Name = "Finance_ViewStatistics", IsSet = true };
    }
}
