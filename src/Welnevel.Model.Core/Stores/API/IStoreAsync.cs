using System.Linq;

namespace Welnevel.Model.Core.Stores.API
{
    /// <summary>
    /// Persistent store of one entity type, bound to the unit of work that created it.
    /// </summary>
    public interface IStoreAsync<T> where T : class
    {
        Welnevel.Model.Core.UnitOfWork.EF.UnitOfWork UnitOfWork { get; }

        T Find(int id);
        IQueryable<T> Queryable();

        void Add(T entity);
        void Remove(T entity);
        void Attach(T entity);
        void Reload(T entity);
    }//IStoreAsync
}//ns
