/*
 * Exposes create, read, update and delete of one entity type over Web API, with a Single action
 * for one item and a List action for several under each verb. Every action calls Init to open the
 * request's database and crud service before it uses crudService. Writes first reject an invalid
 * model state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;

namespace Welrotix.Erp.Core.Utilities
{
	/// <summary>
	/// GET, POST, PUT and DELETE of one entity type (action Single) or of several (action List)
	/// through the crud service.
	/// </summary>
	public abstract class CrudApiController<TEntity> : CrudApiController where TEntity : class
	{
		protected CrudApiController(Claim viewClaim, Claim createClaim, Claim editClaim, Claim deleteClaim)
			: base(viewClaim, createClaim, editClaim, deleteClaim)
		{
		}

		[HttpGet, Authorize, ActionName("Single")]
		public TEntity Read(int id)
		{
			Init();
			return crudService.Read<TEntity>(id);
		}

		[HttpGet, Authorize, ActionName("List")]
		public IQueryable<TEntity> Read()
		{
			Init();
			// The query is returned unexecuted as IQueryable; its rows are read only when it is
			// enumerated.
			return crudService.Read<TEntity>();
		}

		[HttpPost, Authorize, ActionName("Single")]
		public TEntity Create(TEntity entity)
		{
			// Validation runs before Init, so a body that fails model binding gets 400 without
			// opening a database connection.
			validate();
			Init();
			return crudService.Create(entity);
		}

		[HttpPost, Authorize, ActionName("List")]
		public Task<IQueryable<TEntity>> Create(IEnumerable<TEntity> entities)
		{
			validate();
			Init();
			// ToList reads the entities from the request body once before they are handed on as a
			// queryable.
			return crudService.Create<TEntity>(entities.ToList().AsQueryable());
		}

		[HttpPut, Authorize, ActionName("Single")]
		public TEntity Update(TEntity entity)
		{
			validate();
			Init();
			return crudService.Update(entity);
		}

		[HttpPut, Authorize, ActionName("List")]
		public Task<IQueryable<TEntity>> Update(IEnumerable<TEntity> entities)
		{
			validate();
			Init();
			return crudService.Update<TEntity>(entities.ToList().AsQueryable());
		}

		[HttpDelete, Authorize, ActionName("Single")]
		public HttpResponseMessage Delete(int id)
		{
			Init();
			crudService.Delete<TEntity>(id);
			return Request.CreateResponse(HttpStatusCode.NoContent);
		}

		[HttpDelete, Authorize, ActionName("List")]
		public HttpResponseMessage Delete(IEnumerable<int> ids)
		{
			Init();
			// Wait blocks until the deletes finish, so the 204 follows them; a failure surfaces as
			// an AggregateException.
			crudService.Delete<TEntity>(ids.Cast<object>().AsQueryable()).Wait();
			return Request.CreateResponse(HttpStatusCode.NoContent);
		}

		void validate()
		{
			if (!ModelState.IsValid)
			{
				throw new HttpResponseException(HttpStatusCode.BadRequest);
			}
		}
	}
}
