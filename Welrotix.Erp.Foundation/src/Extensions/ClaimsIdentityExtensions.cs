using System;
using System.Security.Claims;
using Welrotix.Erp.Foundation.Claims;

namespace Welrotix.Erp.Foundation.Extensions
{
    public static class ClaimsIdentityExtensions
    {
        /// <summary>
        /// The employee id of the identity in this database (0 without one).
        /// </summary>
        public static int GetUserId(this ClaimsIdentity identity, int databaseId)
        {
            return Convert.ToInt32(identity.FindFirst(ErpClaimTypes.EmployeeId(databaseId))?.Value);
        }

        /// <summary>
        /// The user group of the identity in this database (0 without one).
        /// </summary>
        public static int GetUserGroup(this ClaimsIdentity identity, int databaseId)
        {
            return Convert.ToInt32(identity.FindFirst(ErpClaimTypes.UserGroupId(databaseId))?.Value);
        }
    }
}
