/*
 * Defines the product rights as static UserRight instances with IsSet true; Get returns all five,
 * the four CRUD rights followed by ViewStatistics.
 */
using System.Collections.Generic;
using System.Linq;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.Products.Constants
{
    public static class UserRights
    {
        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight> { View, New, Edit, Delete, ViewStatistics }.AsQueryable();
        }
        
        public static UserRight View = new UserRight
        {
            Id = 1300,
            Name = "Products_View",
            IsSet = true
        };

        public static UserRight New = new UserRight
        {
            Id = 1301,
            Name = "Products_New",
            IsSet = true
        };

        public static UserRight Edit = new UserRight
        {
            Id = 1302,
            Name = "Products_Edit",
            IsSet = true
        };

        public static UserRight Delete = new UserRight
        {
            Id = 1303,
            Name = "Products_Delete",
            IsSet = true
        };

        /// <summary>
        /// ViewStatistics uses id 1306, apart from the CRUD rights at 1300 to 1303.
        /// </summary>
        public static UserRight ViewStatistics = new UserRight
        {
            Id = 1306,
            Name = "Products_ViewStatistics",
            IsSet = true
        };
    }
}
