/*
 * Provides the employee CRUD controller, built on the generic base with the four employee rights
 * as claims. It also provides an authorized controller that holds an EmployeeService created
 * lazily from the current request.
 */
using Welrotix.Erp.Core.Modules.Employees.Constants;
using Welrotix.Erp.Core.Modules.Employees.Entities;
using Welrotix.Erp.Core.Modules.Employees.Services;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Exceptions;
using System.Web.Http;
using Welrotix.Erp.Foundation.Data;
using System.Data.Common;
using System;

namespace Welrotix.Erp.Core.Modules.Employees.ApiControllers
{
    public class EmployeesController : CrudApiController<Employee>
    {
        public EmployeesController()
            : base(UserRights.View.ToClaim(), UserRights.New.ToClaim(), UserRights.Edit.ToClaim(), UserRights.Delete.ToClaim())
        {
        }
    }

    /// <summary>
    /// Web API's Authorize attribute rejects unauthenticated callers before any action on this
    /// controller runs.
    /// </summary>
    [Authorize]
    public class EmployeesMobileAccessController : ApiController
    {
        /// <summary>
        /// Lazy means the service, and the database connection it obtains from the request, are
        /// created only when first read.
        /// </summary>
        readonly Lazy<EmployeeService> employeesService;

        public EmployeesMobileAccessController()
        {
            // The service is built from Request on first use, since Request is not yet set during
            // construction.
            employeesService = new Lazy<EmployeeService>(() => new EmployeeService(Request));
        }
    }
}
