/*
 * Claims identity for an ERP user that stores the employee id, user group id and mobile access as
 * claims. Each claim type is built from a database id, so one identity can hold separate values
 * for several databases. The constructor adds the Employee role claim. The setters go through
 * AddOrUpdateClaim, so they replace an earlier value for the same database instead of adding a
 * second one.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Claims;
using Welrotix.Erp.Foundation.Extensions;
using Welrotix.Foundation.Security.Models;

namespace Welrotix.Erp.Core.Modules.Security.Models {
    public class ErpClaimsIdentity : WelrotixClaimsIdentity {

        public ErpClaimsIdentity(String userName) : base(userName) {
            AddOrUpdateClaim(ClaimTypes.Role, "Employee");
        }

        public int GetEmployeeId(int databaseId) {
            return Convert.ToInt32(GetClaimValue(ErpClaimTypes.EmployeeId(databaseId)));
        }

        public void SetEmployeeId(int databaseId, int employeeId) {
            AddOrUpdateClaim(ErpClaimTypes.EmployeeId(databaseId), Convert.ToString(employeeId));
        }

        public int GetUserGroupId(int databaseId) {
            return Convert.ToInt32(GetClaimValue(ErpClaimTypes.UserGroupId(databaseId)));
        }

        public void SetUserGroupId(int databaseId, int userGroupId) {
            AddOrUpdateClaim(ErpClaimTypes.UserGroupId(databaseId), Convert.ToString(userGroupId));
        }

        /// <summary>
        /// Returns 1 when the claim value parses as true and 0 otherwise, rather than a bool.
        /// Convert.ToBoolean accepts any letter case, so both "true" and "True" count.
        /// </summary>
        public int GetHasMobileAccess(int databaseId) {
            return Convert.ToInt32(Convert.ToBoolean(GetClaimValue(ErpClaimTypes.HasMobileAccess(databaseId))));
        }

        public void SetHasMobileAccess(int databaseId, bool hasMobileAccess) {
            AddOrUpdateClaim(ErpClaimTypes.HasMobileAccess(databaseId), hasMobileAccess.ToString().ToLower());
        }
    }
}
