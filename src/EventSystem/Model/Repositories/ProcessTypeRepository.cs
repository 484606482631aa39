using System.Linq.Expressions;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.EventSystem.Model.Repositories
{
    /// <summary>
    /// GenericRepository for entity ProcessType
    /// </summary>
    public class ProcessTypeRepository : GenericRepository<ProcessType>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="store">Persistent store as data source</param>
        public ProcessTypeRepository(IStoreAsync<ProcessType> store) : base(store, e => !e.IsDeleted) { }
    }//ProcessTypeRepository
}//ns
