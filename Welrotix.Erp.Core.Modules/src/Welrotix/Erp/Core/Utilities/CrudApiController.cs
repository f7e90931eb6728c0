using System.Data.Common;
using System.Security.Claims;
using System.Web.Http;
using Welrotix.Erp.Core.Data;
using Welrotix.Erp.Foundation.Data;
using Welrotix.Foundation.Data.EntityFramework.Services;

namespace Welrotix.Erp.Core.Utilities
{
	/// <summary>
	/// Base of the CRUD controllers: the four claims guard view, create, edit and delete of the
	/// crud service that Init opens on the request's database.
	/// </summary>
	public abstract class CrudApiController : ApiController
	{
		readonly Claim viewClaim;
		readonly Claim createClaim;
		readonly Claim editClaim;
		readonly Claim deleteClaim;

		DbConnection connection;
		CoreDataContext dataContext;

		protected MultiTypeCrudService crudService;

		protected CrudApiController(Claim viewClaim, Claim createClaim, Claim editClaim, Claim deleteClaim)
		{
			this.viewClaim = viewClaim;
			this.createClaim = createClaim;
			this.editClaim = editClaim;
			this.deleteClaim = deleteClaim;
		}

		/// <summary>
		/// The identity of the request's user.
		/// </summary>
		protected ClaimsIdentity Identity
		{
			get { return (ClaimsIdentity)User.Identity; }
		}

		/// <summary>
		/// Opens the request's database and the crud service over it; both live until the
		/// controller is disposed at the end of the request.
		/// </summary>
		protected void Init()
		{
			connection = DatabaseConnectionsService.GetConnection(Request);
			dataContext = new CoreDataContext(connection);
			crudService = new MultiTypeCrudService(dataContext, viewClaim, createClaim, editClaim, deleteClaim);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (dataContext != null)
					dataContext.Dispose();
				if (connection != null)
					connection.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
