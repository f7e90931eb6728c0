/*
 * Wraps a MultiTypeCrudService over a CoreDataContext to look up employees by login name and to
 * update their mobile-access flag, singly or in bulk. The connection comes either from the HTTP
 * request through DatabaseConnectionsService or from the caller. Only the request-built connection
 * is kept in the field, so Dispose closes that one and leaves a caller-passed connection to its
 * caller.
 */
using Welrotix.Erp.Core.Data;
using Welrotix.Erp.Core.Modules.Employees.Entities;
using Welrotix.Foundation.Data.EntityFramework.Services;
using System;
using System.Linq;
using System.Net.Http;
using Welrotix.Erp.Foundation.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Welrotix.Erp.Core.Modules.Employees.Services
{
    public class EmployeeService : IDisposable
    {
        readonly MultiTypeCrudService crudService;
        readonly DbConnection connection;

        public EmployeeService(HttpRequestMessage message)
        {
            connection = DatabaseConnectionsService.GetConnection(message);
            crudService = new MultiTypeCrudService(new CoreDataContext(connection));
        }

        public EmployeeService(DbConnection connection)
        {
            crudService = new MultiTypeCrudService(new CoreDataContext(connection));
        }

        public Employee FindByLoginName(string name)
        {
            // Returns null when no login name matches; with duplicates, whichever matching row the
            // query yields first is returned, as no order is set.
            return crudService.Read<Employee>().FirstOrDefault(e => e.LoginName == name);
        }

        public EmployeeMobileAccess UpdateMobileAccess(EmployeeMobileAccess employee)
        {
            return crudService.Update(employee);
        }

        public async Task<IQueryable<EmployeeMobileAccess>> UpdateMobileAccess(IQueryable<EmployeeMobileAccess> employees)
        {
            return await crudService.Update(employees);
        }

        public void Dispose()
        {
            // A null field means the instance was built from a caller's connection, so there is
            // nothing of this service's own to close.
            if (connection == null)
            {
                return;
            }

            connection.Close();
            connection.Dispose();
        }
    }
}
