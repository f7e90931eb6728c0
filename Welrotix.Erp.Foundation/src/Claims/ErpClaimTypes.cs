namespace Welrotix.Erp.Foundation.Claims
{
    /// <summary>
    /// Claim types of the employee data, one per company database.
    /// </summary>
    public static class ErpClaimTypes
    {
        public static string EmployeeId(int databaseId)
        {
            return "Welrotix.Erp.EmployeeId." + databaseId;
        }

        public static string UserGroupId(int databaseId)
        {
            return "Welrotix.Erp.UserGroupId." + databaseId;
        }

        public static string HasMobileAccess(int databaseId)
        {
            return "Welrotix.Erp.HasMobileAccess." + databaseId;
        }
    }
}
