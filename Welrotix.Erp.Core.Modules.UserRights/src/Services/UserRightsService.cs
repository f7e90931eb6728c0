/*
 * Lists every module's user rights and marks the ones a user group holds in one company database.
 * Get first reads the granted right ids into a set with a parameterised query. It then walks the
 * flattened module rights and copies each one, taking IsSet from that set.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Core.Modules.UserRights.Services
{
    /// <summary>
    /// The rights of every module, each marked as set when the database grants it to the user group.
    /// </summary>
    public class UserRightsService
    {
        /// <summary>
        /// Ids that are granted but known to no module are dropped, and the output follows module
        /// order. For example, rights 1, 2 and 3 with granted ids {2, 7} give IsSet false, true,
        /// false.
        /// </summary>
        public IEnumerable<UserRight> Get(int userGroupId, int databaseId, bool relayAccess)
        {
            // The database is read first, and its connection is closed before any right is built;
            // an unknown databaseId ends the call with 400 from GetConnection.
            var grantedIds = readGrantedIds(userGroupId, databaseId, relayAccess);

            // Copies, so the modules' own right objects stay untouched.
            return allRights()
                .Select(right => new UserRight { Id = right.Id, Name = right.Name, IsSet = grantedIds.Contains(right.Id) })
                .ToList();
        }

        IEnumerable<UserRight> allRights()
        {
            // The modules' lists are flattened in this order, so a right listed by two modules
            // appears twice.
            return new[]
            {
                Customers.Constants.UserRights.Get(),
                Dashboard.Constants.UserRights.Get(),
                Debit.Constants.UserRights.Get(),
                DeliveryConditions.Constants.UserRights.Get(),
                Employees.Constants.UserRights.Get(),
                ExternalOrders.Constants.UserRights.Get(),
                Finance.Constants.UserRights.Get(),
                GlobalConfigurations.Constants.UserRights.Get(),
                PaymentConditions.Constants.UserRights.Get(),
                Products.Constants.UserRights.Get(),
                PurchaseInvoices.Constants.UserRights.Get(),
                Sales.Constants.UserRights.Get(),
                Statistics.Constants.UserRights.Get(),
                Suitors.Constants.UserRights.Get(),
                Supplier.Constants.UserRights.Get()
            }.SelectMany(rights => rights);
        }

        HashSet<int> readGrantedIds(int userGroupId, int databaseId, bool relayAccess)
        {
            // A set, so duplicate rows count once and Get's Contains check for each right stays
            // cheap.
            var grantedIds = new HashSet<int>();

            using (DbConnection connection = DatabaseConnectionsService.GetConnection(databaseId, relayAccess))
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT USERRIGHT FROM SYS_USERGROUPRIGHTS WHERE USERGROUP = @USERGROUP";
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "USERGROUP";
                parameter.Value = userGroupId;
                command.Parameters.Add(parameter);

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The first column must read as a 32-bit integer; each row adds one
                        // granted id.
                        grantedIds.Add(reader.GetInt32(0));
                    }
                }
            }

            return grantedIds;
        }
    }
}
