using System.Data.Entity;
using System.Linq;
using Welnevel.Model.Core.Stores.API;

namespace Welnevel.Model.Core.Stores.EF
{
    /// <summary>
    /// Store over one DbSet of the unit of work's context.
    /// </summary>
    public class Store<T> : IStoreAsync<T> where T : class
    {
        private readonly DbContext _context;

        public Store(Welnevel.Model.Core.UnitOfWork.EF.UnitOfWork unitOfWork, DbContext context)
        {
            UnitOfWork = unitOfWork;
            _context = context;
        }

        public Welnevel.Model.Core.UnitOfWork.EF.UnitOfWork UnitOfWork { get; }

        public T Find(int id)
        {
            return _context.Set<T>().Find(id);
        }

        public IQueryable<T> Queryable()
        {
            return _context.Set<T>();
        }

        public void Add(T entity)
        {
            _context.Set<T>().Add(entity);
        }

        public void Remove(T entity)
        {
            _context.Set<T>().Remove(entity);
        }

        /// <summary>
        /// An entity this context does not track yet is attached as modified.
        /// </summary>
        public void Attach(T entity)
        {
            var entry = _context.Entry(entity);
            if (entry.State == EntityState.Detached)
                entry.State = EntityState.Modified;
        }

        public void Reload(T entity)
        {
            _context.Entry(entity).Reload();
        }
    }//Store
}//ns
