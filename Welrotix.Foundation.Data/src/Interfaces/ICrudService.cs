/*
 * Declares CRUD contracts in two shapes: one fixed to a single entity type, one generic per call.
 * Single-item methods are synchronous; batch methods take an IQueryable and return a Task.
 */
using System.Linq;
using System.Threading.Tasks;

using Welrotix.Foundation.Data.Enums;

namespace Welrotix.Foundation.Data.Interfaces
{
    /// <summary>
    /// The entity type is fixed by the implementer, so no class constraint applies here.
    /// </summary>
    public interface ICrudService<TEntity>
    {
        //CRUD operations
        TEntity Create(TEntity entity);
        Task<IQueryable<TEntity>> Create(IQueryable<TEntity> entities);
        TEntity Read(object id);
        IQueryable<TEntity> Read();
        TEntity Update(TEntity entity);
        Task<IQueryable<TEntity>> Update(IQueryable<TEntity> entities);
        void Delete(object id);
        Task Delete(IQueryable<object> ids);
    }

    /// <summary>
    /// Implemented by MultiTypeCrudService; each call chooses its entity type, which must be a
    /// reference type.
    /// </summary>
    public interface IMultiTypeCrudService
    {
        //CRUD operations
        TEntity Create<TEntity>(TEntity entity) where TEntity : class;
        Task<IQueryable<TEntity>> Create<TEntity>(IQueryable<TEntity> entities) where TEntity : class;
        TEntity Read<TEntity>(object id) where TEntity : class;
        IQueryable<TEntity> Read<TEntity>() where TEntity : class;
        TEntity Update<TEntity>(TEntity entity) where TEntity : class;
        Task<IQueryable<TEntity>> Update<TEntity>(IQueryable<TEntity> entities) where TEntity : class;
        void Delete<TEntity>(object id) where TEntity : class;
        Task Delete<TEntity>(IQueryable<object> ids) where TEntity : class;
    }
}
