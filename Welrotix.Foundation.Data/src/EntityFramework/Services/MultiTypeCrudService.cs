/*
 * Performs create, read, update and delete on any entity class through one Entity Framework
 * context, checking each operation against an optional claim of the current thread principal. The
 * constructors store the claims and pass the context to setDataContext, which also opens a
 * ReadCommitted transaction. Each write marks entities in the change tracker, then commit saves,
 * commits and opens a fresh transaction. Any exception instead goes to rollback, which drops that
 * transaction and the pending tracked changes before opening another. Lookups by id go through the
 * ObjectContext, using a key built by getEntityKey.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Welrotix.Foundation.Data.Enums;
using Welrotix.Foundation.Data.Interfaces;

using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Data.Entity.Core;


namespace Welrotix.Foundation.Data.EntityFramework.Services
{
    public class MultiTypeCrudService : IMultiTypeCrudService
    {
        #region Private Fields

        /// <summary>
        /// Opened in setDataContext and replaced with a new one at the end of commit and rollback,
        /// so the next operation runs inside an open transaction.
        /// </summary>
        DbContextTransaction _transaction;
        DbContext _dataContext;
        /// <summary>
        /// The same context seen through the ObjectContext API, used for lookups by entity key.
        /// </summary>
        ObjectContext _objectContext;

        /// <summary>
        /// A null claim turns off the check for its operation; the single-argument constructor
        /// leaves all four null.
        /// </summary>
        readonly Claim readDataClaim;
        readonly Claim createDataClaim;
        readonly Claim updateDataClaim;
        readonly Claim deleteDataClaim;

        #endregion

        #region Constructors

        /// <summary>
        /// With no claims stored, checkClaim lets every operation through.
        /// </summary>
        public MultiTypeCrudService(DbContext dataContext)
        {
            readDataClaim = null;
            createDataClaim = null;
            updateDataClaim = null;
            deleteDataClaim = null;

            setDataContext(dataContext);
        }

        public MultiTypeCrudService(DbContext dataContext, Claim readDataClaim, Claim createDataClaim, Claim updateDataClaim, Claim deleteDataClaim)
        {
            this.readDataClaim = readDataClaim;
            this.createDataClaim = createDataClaim;
            this.updateDataClaim = updateDataClaim;
            this.deleteDataClaim = deleteDataClaim;

            setDataContext(dataContext);
        }

        /// <summary>
        /// Runs once per instance: it sets both views of the context and begins the first
        /// transaction, which later saves join.
        /// </summary>
        void setDataContext(DbContext context)
        {
            _dataContext = context;
            _objectContext = ((IObjectContextAdapter)_dataContext).ObjectContext;
            _transaction = _dataContext.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        #endregion

        #region Private Functions

        ObjectSet<TEntity> getObjectSet<TEntity>() where TEntity : class
        {
            return _objectContext.CreateObjectSet<TEntity>();
        }

        /// <summary>
        /// Builds a key from the container and entity set names; for example, container Shop and
        /// set Orders give "Shop.Orders". That name is paired with the first key member's name and
        /// keyValue. Only one key member is used, so keyValue must be the value of that member.
        /// </summary>
        EntityKey getEntityKey<TEntity>(ObjectSet<TEntity> objectSet, object keyValue) where TEntity : class
        {
            string entitySetName = _objectContext.DefaultContainerName + "." + objectSet.EntitySet.Name;
            string keyFieldName = objectSet.EntitySet.ElementType.KeyMembers[0].ToString();
            return new EntityKey(entitySetName,
                                new[] { new EntityKeyMember(keyFieldName, keyValue) });
        }

        /// <summary>
        /// SaveChanges writes inside the open transaction, so nothing lasts until Commit; a new
        /// transaction is begun afterward so the next call still has one.
        /// </summary>
        void commit()
        {
            _dataContext.SaveChanges();
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = _dataContext.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Same sequence as commit, but the save is awaited; the commit and the new transaction
        /// stay synchronous.
        /// </summary>
        async Task commitAsync()
        {
            await _dataContext.SaveChangesAsync();
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = _dataContext.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Undoes everything written since the last commit, not only the work of the failing call.
        /// </summary>
        void rollback()
        {
            _transaction.Rollback();
            _transaction.Dispose();
            // The failed write's entries leave the context, or the next SaveChanges repeats them.
            foreach (var entry in _dataContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList()) entry.State = EntityState.Detached;
            _transaction = _dataContext.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Maps the operation to its stored claim; a null claim, or an operation outside the four
        /// cases, passes without a check.
        /// </summary>
        void checkClaim(CrudOperation operation)
        {
            Claim claim = null;

            switch (operation)
            {
                case CrudOperation.Create:
                    claim = createDataClaim;
                    break;
                case CrudOperation.Read:
                    claim = readDataClaim;
                    break;
                case CrudOperation.Update:
                    claim = updateDataClaim;
                    break;
                case CrudOperation.Delete:
                    claim = deleteDataClaim;
                    break;
            }

            if (claim == null)
                return;

            // The current principal's identity is cast to ClaimsIdentity and must hold a claim
            // with the same type and value; otherwise the caller gets HTTP 403.
            if (!((ClaimsIdentity)Thread.CurrentPrincipal.Identity).HasClaim(claim.Type, claim.Value))
                throw new HttpException(403, "Forbidden");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when no row matches the key; a 403 from checkClaim is not caught here and
        /// reaches the caller.
        /// </summary>
        public TEntity Read<TEntity>(object id) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Read);
                var entities = getObjectSet<TEntity>();
                dynamic key = getEntityKey(entities, id);
                // GetObjectByKey returns an entity already tracked by the context if there is one,
                // and otherwise queries the store.
                var entity = _objectContext.GetObjectByKey(key);
                return (TEntity)entity;
            }
            catch (ObjectNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// The claim is checked when the query is requested; the returned DbSet does not run until
        /// the caller enumerates it.
        /// </summary>
        public IQueryable<TEntity> Read<TEntity>() where TEntity : class
        {
            checkClaim(CrudOperation.Read);
            return _dataContext.Set<TEntity>();
        }

        /// <summary>
        /// Marks the entity Added and commits at once; any failure, including a 403, rolls back the
        /// open transaction and rethrows.
        /// </summary>
        public TEntity Create<TEntity>(TEntity entity) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Create);
                _dataContext.Entry(entity).State = EntityState.Added;
                commit();
                return entity;
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        /// <summary>
        /// Enumerates the query once to mark each element Added, then returns the same IQueryable
        /// rather than a materialized list.
        /// </summary>
        public async Task<IQueryable<TEntity>> Create<TEntity>(IQueryable<TEntity> entities) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Create);
                foreach (TEntity entity in entities)
                {
                    _dataContext.Entry(entity).State = EntityState.Added;
                }
                await commitAsync();
                return entities;
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        /// <summary>
        /// Setting the state to Modified makes SaveChanges write every mapped property, not only
        /// the changed ones.
        /// </summary>
        public TEntity Update<TEntity>(TEntity entity) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Update);
                _dataContext.Entry(entity).State = EntityState.Modified;
                commit();
                return entity;
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        public async Task<IQueryable<TEntity>> Update<TEntity>(IQueryable<TEntity> entities) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Update);
                foreach (TEntity entity in entities)
                {
                    _dataContext.Entry(entity).State = EntityState.Modified;
                }
                await _dataContext.SaveChangesAsync();
                commit();
                return entities;
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        /// <summary>
        /// Loads the entity by key before deleting it, so a missing id throws
        /// ObjectNotFoundException, which rolls back and rethrows rather than returning quietly.
        /// </summary>
        public void Delete<TEntity>(object id) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Delete);
                var entities = getObjectSet<TEntity>();
                dynamic key = getEntityKey(entities, id);
                dynamic entity = _objectContext.GetObjectByKey(key);
                _dataContext.Entry(entity).State = EntityState.Deleted;
                commit();
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        public async Task Delete<TEntity>(IQueryable<object> ids) where TEntity : class
        {
            try
            {
                checkClaim(CrudOperation.Delete);
                var entities = getObjectSet<TEntity>();
                // ToList materializes the ids before the loop. If any id is missing, rollback
                // detaches the entities already marked Deleted, and none of them are deleted.
                ids.ToList().ForEach(id =>
                {
                    var key = getEntityKey(entities, id);
                    dynamic entity = _objectContext.GetObjectByKey(key);
                    _dataContext.Entry(entity).State = EntityState.Deleted;
                });
                await commitAsync();
            }
            catch (Exception)
            {
                rollback();
                throw;
            }
        }

        #endregion
    }
}
