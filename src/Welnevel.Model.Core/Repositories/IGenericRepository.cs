/*
 * Contract that GenericRepository implements over a store; GetStore and GetRepository reach other
 * entity types through the same unit of work, so their changes save together.
 */
using System.Linq;
using Welnevel.Model.Core.Infrastructure.API;
using Welnevel.Model.Core.Stores.API;

namespace Welnevel.Model.Core.Repositories
{
    /// <summary>
    /// Repository of one entity type within a unit of work.
    /// </summary>
    public interface IGenericRepository<T> where T : class, IBaseEntity
    {
        /// <summary>
        /// With supressDefaultFilter true, rows the default filter hides, such as soft deleted
        /// ones, are included.
        /// </summary>
        IQueryable<T> All(bool supressDefaultFilter = false);
        T GetById(int id, bool supressDefaultFilter = false);
        void Create(T entity);
        void Update(T entity, bool supressDefaultFilter = false);
        void Delete(T entity);
        void Delete(int id);
        void Reload(T entity);

        IStoreAsync<T2> GetStore<T2>() where T2 : class;
        IGenericRepository<T2> GetRepository<T2>() where T2 : class, IBaseEntity;
    }//IGenericRepository
}//ns
