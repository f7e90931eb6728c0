/*
 * Declares the view rights for the sales document kinds. SalesStatisticsService checks each one
 * before filling the matching open-document figures of the dashboard, so a missing right leaves
 * those figures at zero.
 */
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.Sales.Constants
{
    public static class UserRights
    {
        public static UserRight Offers = new UserRight() { Id = 3100, Name = "Offers_View", IsSet = true };

        public static UserRight Orders = new UserRight() { Id = 3200, Name = "Orders_View", IsSet = true };

        public static UserRight Invoices = new UserRight() { Id = 3400, Name = "Invoices_View", IsSet = true };

        public static UserRight QuoteRequests = new UserRight() { Id = 4400, Name = "QuoteRequests_View", IsSet = true };

        /// <summary>
        /// Purchases also gates the order-proposal count, not only the open purchase figures.
        /// </summary>
        public static UserRight Purchases = new UserRight() { Id = 4200, Name = "Purchases_View", IsSet = true };

        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>() {
                Offers,
                Orders,
                Invoices,
                QuoteRequests,
                Purchases
            }.AsQueryable();
        }
    }
}
