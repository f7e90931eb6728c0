/*
 * Declares the company-settings rights View and Edit as shared static instances and returns both,
 * View first, as a queryable list. GlobalConfigurationsService.ReadAll turns View into a claim to
 * gate option reads.
 */
using Welrotix.Erp.Foundation.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.Constants
{
    public static class UserRights
    {
        public static UserRight View = new UserRight() { Id = 1500, Name = "CompanySettings_View", IsSet = true };

        public static UserRight Edit = new UserRight() { Id = 1500, Name = "CompanySettings_Edit", IsSet = true };

        public static IQueryable<UserRight> Get()
        {
            return new List<UserRight>() {
                View,
                Edit,
            }.AsQueryable();
        }
    }
}
