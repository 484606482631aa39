/*
 * Repository for process registrations that passes its base a filter hiding soft-deleted rows,
 * with an extension that finds a registration by process type and machine.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.ProcessRegistry.Model.Repositories
{
    /// <summary>
    /// GenericRepository for entity ProcessRegistration
    /// </summary>
    public class ProcessRegistrationRepository : GenericRepository<ProcessRegistration>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="store">Persistent store as data source</param>
        public ProcessRegistrationRepository(IStoreAsync<ProcessRegistration> store) : base(store, e => !e.IsDeleted) { }

        
    }//ProcessRegistrationRepository


    public static class ProcessRegistrationRepositoryExtensions
    {
        public static ProcessRegistration GetByProcessTypeIdByMachineName(this IGenericRepository<ProcessRegistration> repository, int? processTypeId, string machineName)
        {
            // Machine names are compared ignoring case, so the upper-cased CurrentMachine matches
            // a name stored in any case; the first match or null is returned.
            return repository.All().FirstOrDefault(e => e.ProcessTypeId == processTypeId && e.Machine.Equals(machineName, StringComparison.CurrentCultureIgnoreCase));
        }
    }//ProcessRegistrationRepositoryExtensions
}//ns
