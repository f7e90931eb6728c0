/*
 * Authenticates a user against every configured database and keeps the per-database claims up to
 * date. GetIdentity runs the login and password-hash query on each database and collects the
 * employee id and mobile-access flag wherever a row matches. From these it builds an
 * ErpClaimsIdentity, or returns null when nothing matches or, with toolCloudAccess, when no match
 * grants mobile access. UpdateIdentity reloads three claims for one database by login alone. An
 * error is logged and that database is skipped, except for HttpResponseException, which is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Claims;
using System.Web;
using System.Web.Http;
using Welrotix.Erp.Core.Modules.Security.Models;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Claims;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Utilities;
using Welrotix.Tools.Logger;

namespace Welrotix.Erp.Core.Modules.Security.Services{
    public class IdentityService{

        public ErpClaimsIdentity GetIdentity(string userName, string password, bool toolCloudAccess) {
            var employeeIds = new Dictionary<Int32, Int32>();
            var mobileAccess = new Dictionary<int, bool>();
            var databaseIds = DatabaseConnectionsService.GetDatabaseIds();

            foreach (var databaseId in databaseIds) {
                try {
                    using (var connection = DatabaseConnectionsService.GetConnection(databaseId, false)) {

                        var command = connection.CreateCommand();
                        // Login matching ignores case because both sides are lower-cased, the
                        // column under the DE_DE collation. The password argument is only
                        // upper-cased and must equal PASSHASH exactly.
                        command.CommandText = "select ID, MOBILEACCESS from BAS_EMPLOYEES where (LOWER(LOGIN COLLATE DE_DE) = @LOGIN) and (PASSHASH = @PASSHASH)";
                        this.addParameter(command, "LOGIN", userName.ToLower());
                        this.addParameter(command, "PASSHASH", password.ToUpper());

                        var reader = command.ExecuteReader();
                        while (reader.Read()) {
                            // The keys are database ids, so a second matching row in the same
                            // database makes Add throw. The catch below logs it, and the first
                            // row's values stay.
                            employeeIds.Add(databaseId, Convert.ToInt32(reader["ID"]));
                            mobileAccess.Add(databaseId, (reader["MOBILEACCESS"] is DBNull ? false : Convert.ToInt32(reader["MOBILEACCESS"]) == 1));
                        }

                    }
                } catch (Exception exception) {
                    Logger.Instance.Error("Error on: " + databaseId.ToString() + " reading Access. Message: " + exception.Message);
                    // Any other error only skips this database, so the login can still succeed on
                    // the others. HttpResponseException aborts the whole lookup.
                    if (exception is HttpResponseException) {
                        throw;
                    }
                }
            }

            if (!employeeIds.Any()) {
                return null;
            }
            // At least one matching database must grant mobile access. Databases without it are
            // still added to the identity.
            if (toolCloudAccess) {
                if (!mobileAccess.Where(ma => ma.Value == true).Any()) {
                    return null;
                }
            }

            var identity = new ErpClaimsIdentity(userName.ToLower());

            foreach (var employeeId in employeeIds) {
                identity.SetEmployeeId(employeeId.Key, employeeId.Value);
            }

            foreach (var access in mobileAccess) {
                identity.SetHasMobileAccess(access.Key, access.Value);
            }
            return identity;
        }

        /// <summary>
        /// Returns true after rewriting the claims for databaseId when a row with the identity's
        /// login exists. Returns false when no row exists or on an error other than
        /// HttpResponseException. No password is checked here.
        /// </summary>
        public bool UpdateIdentity(ClaimsIdentity identity, Int32 databaseId) {
            try {
                using (var connection = DatabaseConnectionsService.GetConnection(databaseId, false)) {

                    var command = connection.CreateCommand();
                    command.CommandText = "select ID, USERGROUP, MOBILEACCESS from BAS_EMPLOYEES where (LOWER(LOGIN COLLATE DE_DE) = @LOGIN)";
                    // Unlike in GetIdentity, the name is not lower-cased here, so it matches
                    // LOWER(LOGIN) only when identity.Name is already in lower case.
                    this.addParameter(command, "LOGIN", identity.Name);

                    DbDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow);
                    if (reader.Read()) {
                        int id = Convert.ToInt32(reader["ID"]);
                        int userGroup = Convert.ToInt32(reader["USERGROUP"]);
                        bool mobileAccess = (reader["MOBILEACCESS"] is DBNull ? false : Convert.ToInt32(reader["MOBILEACCESS"]) == 1);

                        this.addOrUpdateClaim(identity, ErpClaimTypes.EmployeeId(databaseId), Convert.ToString(id));
                        this.addOrUpdateClaim(identity, ErpClaimTypes.UserGroupId(databaseId), Convert.ToString(userGroup));
                        // Convert.ToString writes "True" or "False" here, whereas
                        // ErpClaimsIdentity.SetHasMobileAccess writes lower case.
                        this.addOrUpdateClaim(identity, ErpClaimTypes.HasMobileAccess(databaseId), Convert.ToString(mobileAccess));
                        return true;
                    }
                    return false;
                }
            } catch (Exception exception) {
                Logger.Instance.Error("Error on: " + databaseId.ToString() + " reading Access. Message: " + exception.Message);
                if (exception is HttpResponseException) {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Replaces only the first claim of that type. ClaimsIdentity.AddClaim on its own would
        /// append the new claim beside the old one.
        /// </summary>
        private void addOrUpdateClaim(ClaimsIdentity identity, string name, string value) {
            Claim oldClaim = identity.FindFirst(name);
            if (oldClaim != null) {
                identity.RemoveClaim(oldClaim);
            }
            identity.AddClaim(new Claim(name, value));
        }

        private void addParameter(DbCommand command, string name, object value) {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? (object)DBNull.Value;
            command.Parameters.Add(parameter);
        }

    }
}
