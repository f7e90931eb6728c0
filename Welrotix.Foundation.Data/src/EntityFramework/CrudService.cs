/*
 * Create, read, update and delete for one entity type, by passing each call to a
 * MultiTypeCrudService built once in the constructor over the given context, with TEntity as the
 * type argument.
 */
using System.Linq;
using System.Threading.Tasks;
using Welrotix.Foundation.Data.Interfaces;
using Welrotix.Foundation.Data.EntityFramework.Services;

namespace Welrotix.Foundation.Data.EntityFramework
{
    public class CrudService<TEntity> : ICrudService<TEntity> where TEntity : class
    {
        /// <summary>
        /// Assigned only through setDataContext, so every method here shares one inner service and
        /// one context.
        /// </summary>
        private IMultiTypeCrudService _innerCrudService;


        public CrudService(DbContext<TEntity> context)
        {
            setDataContext(context);
        }


        private void setDataContext(DbContext<TEntity> context)
        {
            _innerCrudService = new MultiTypeCrudService(context);
        }
        

        /// <summary>
        /// Because id is dynamic, the call to the inner Read is bound at run time, and its result
        /// is converted to TEntity there.
        /// </summary>
        public TEntity Read(dynamic id)
        {
            return _innerCrudService.Read<TEntity>(id);
        }


        public IQueryable<TEntity> Read()
        {
            return _innerCrudService.Read<TEntity>();
        }


        public TEntity Create(TEntity entity)
        {
            return _innerCrudService.Create<TEntity>(entity);
        }

        /// <summary>
        /// Awaits the inner task and passes its result back unchanged; the other batch methods do
        /// the same.
        /// </summary>
        public async Task<IQueryable<TEntity>> Create(IQueryable<TEntity> entities)
        {
            return await _innerCrudService.Create<TEntity>(entities);
        }



        public TEntity Update(TEntity entity)
        {
            return _innerCrudService.Update<TEntity>(entity);
        }

        public async Task<IQueryable<TEntity>> Update(IQueryable<TEntity> entities)
        {
            return await _innerCrudService.Update<TEntity>(entities);
        }


        public void Delete(dynamic id)
        {
            _innerCrudService.Delete<TEntity>(id);
        }

        public async Task Delete(IQueryable<object> ids)
        {
            await _innerCrudService.Delete<TEntity>(ids);
        }
    }
}
