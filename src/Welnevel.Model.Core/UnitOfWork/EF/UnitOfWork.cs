using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Linq;
using Welnevel.Model.Core.Infrastructure.API;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.Model.Core.Stores.EF;

namespace Welnevel.Model.Core.UnitOfWork.EF
{
    /// <summary>
    /// Unit of work over one DbContext: every repository and store it hands out works on that
    /// context, and SaveChanges saves them all together.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        /// <summary>
        /// Repository class found for each entity type, GenericRepository when the entity has none.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> _repositoryTypes = new ConcurrentDictionary<Type, Type>();

        private readonly DbContext _context;

        /// <summary>
        /// Set for a unit of work that shares another one's context, which its owner disposes.
        /// </summary>
        private readonly bool _sharesContext;

        public UnitOfWork(DbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// A unit of work on the given one's context; disposing it leaves that context open.
        /// </summary>
        protected UnitOfWork(UnitOfWork shared)
        {
            _context = shared._context;
            _sharesContext = true;
        }

        /// <summary>
        /// Hands out the entity's own repository class (a non-abstract subclass of GenericRepository
        /// of that entity, from the entity's assembly) or a plain GenericRepository.
        /// </summary>
        public IGenericRepository<T> GetRepository<T>() where T : class, IBaseEntity
        {
            var repositoryType = _repositoryTypes.GetOrAdd(typeof(T), entityType =>
                entityType.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && typeof(GenericRepository<T>).IsAssignableFrom(t))
                ?? typeof(GenericRepository<T>));

            return (IGenericRepository<T>)Activator.CreateInstance(repositoryType, this.GetStore<T>());
        }//GetRepository

        public IStoreAsync<T> GetStore<T>() where T : class
        {
            return new Store<T>(this, _context);
        }//GetStore

        public int SaveChanges()
        {
            return _context.SaveChanges();
        }

        public void Dispose()
        {
            if (!_sharesContext) _context.Dispose();
        }
    }//UnitOfWork
}//ns
