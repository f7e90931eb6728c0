/*
 * Fixed set of statistics permissions, each a UserRight with an Id from 7000 upward, a Name and
 * IsSet set to true. Get builds a new list of the nine fields on every call and returns it as
 * IQueryable. The list therefore reflects whatever the fields hold at that moment, since the
 * fields are public and not readonly.
 */
using System.Collections.Generic;
using System.Linq;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.Statistics.Constants {

    public static class UserRights {

        /* METHODS
        /**********/

        public static IQueryable<UserRight> Get() {
            return new List<UserRight> { View, GeneralDevelopment, Turnover, IncomingOrders, GrossProfit, Investment, Cost, ProductionList, Suitors }.AsQueryable();
        }

        /* FIELDS
        /*********/

        public static UserRight View = new UserRight {
            Id = 7000,
            Name = "Finance_View",
            IsSet = true
        };

        public static UserRight GeneralDevelopment = new UserRight {
            Id = 7001,
            Name = "Finance_New",
            IsSet = true
        };

        public static UserRight Turnover = new UserRight {
            Id = 7002,
            Name = "Finance_Edit",
            IsSet = true
        };

        public static UserRight IncomingOrders = new UserRight {
            Id = 7003,
            Name = "Finance_Delete",
            IsSet = true
        };

        /// <summary>
        /// This field and the four after it share one Name and differ only in Id.
        /// </summary>
        public static UserRight GrossProfit = new UserRight {
            Id = 7004,
            Name = "Finance_ViewStatistics",
            IsSet = true
        };

        public static UserRight Investment = new UserRight {
            Id = 7005,
            Name = "Finance_ViewStatistics",
            IsSet = true
        };

        public static UserRight Cost = new UserRight {
            Id = 7006,
            Name = "Finance_ViewStatistics",
            IsSet = true
        };

        public static UserRight ProductionList = new UserRight {
            Id = 7007,
            Name = "Finance_ViewStatistics",
            IsSet = true
        };

        public static UserRight Suitors = new UserRight {
            Id = 7009,
            Name = "Finance_ViewStatistics",
            IsSet = true
        };
    }
}
