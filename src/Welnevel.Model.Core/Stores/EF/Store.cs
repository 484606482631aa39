using System;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Stores.API;

namespace Welnevel.Model.Core.Stores.EF
{
    /// <summary>
    /// Store over one DbSet of the unit of work's context.
    /// </summary>
    public class Store<T> : IStoreAsync<T> where T : class
    {
        /// <summary>
        /// References to the parts of T's row split off into their own entities; EF stores such a
        /// row only with all its parts, so they are added and removed with the entity.
        /// </summary>
        private static readonly PropertyInfo[] _splitParts = typeof(T).GetProperties().Where(p => typeof(SplitBaseEntity).IsAssignableFrom(p.PropertyType)).ToArray();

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

        /// <summary>
        /// A split part the entity lacks is added empty.
        /// </summary>
        public void Add(T entity)
        {
            foreach (var part in _splitParts.Where(p => p.GetValue(entity) == null))
                part.SetValue(entity, Activator.CreateInstance(part.PropertyType));

            _context.Set<T>().Add(entity);
        }

        public void Remove(T entity)
        {
            foreach (var part in _splitParts)
            {
                var reference = _context.Entry(entity).Reference(part.Name);
                if (!reference.IsLoaded)
                    reference.Load();
                if (reference.CurrentValue != null)
                    _context.Set(part.PropertyType).Remove(reference.CurrentValue);
            }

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
