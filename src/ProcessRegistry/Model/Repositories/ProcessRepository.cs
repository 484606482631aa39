/*
 * Repository and query helpers for the process tree. The repository passes a filter hiding
 * soft-deleted processes and loads a process by id together with its registration and process
 * type. The extensions list direct child ids, collect a whole subtree with one query per visited
 * process, and resolve a process's type even when that process is soft-deleted.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.ProcessRegistry.Model.Repositories
{
    /// <summary>
    /// GenericRepository for entity Process
    /// </summary>
    public class ProcessRepository : GenericRepository<Process>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="store">Persistent store as data source</param>
        public ProcessRepository(IStoreAsync<Process> store) : base(store, e => !e.IsDeleted) { }

        public override Process GetById(int id, bool supressDefaultFilter = false)
        {
            // Passing supressDefaultFilter as true lets soft-deleted processes be found; the
            // include path loads both ProcessRegistration and its ProcessType.
            var process = this.All(supressDefaultFilter)
                .Include(e => e.ProcessRegistration.ProcessType)
                .FirstOrDefault(e => e.Id == id);

            if (process == null)
            {
                return null;
            }

            this.Reload(process);
            
            return process;
        }//GetById

    }//ProcessRepository

    public static class ProcessRepositoryExtensions
    {
        public static IList<int> GetChildProcessIds(this IGenericRepository<Process> repository, int parentProcessId)
        {
            return repository.All()
                .Where(p => p.ParentProcessId == parentProcessId)
                .Select(p => p.Id).ToList();
        }//GetChildProcessIds

        /// <summary>
        /// Example: parent 1 has children 2 and 3, and 2 has child 4. The first query gives 2 and
        /// 3, and the recursion adds 4, so the result is 2, 3, 4. With includeChildsChildren false
        /// only 2 and 3 come back, and an unknown parent gives an empty list.
        /// </summary>
        public static IList<Process> GetAllChildProcesses(this IGenericRepository<Process> repository, int parentProcessId, bool includeChildsChildren = true)
        {
            //Process tree root
            var parentProcess = repository.GetById(parentProcessId);
            if (parentProcess == null)
            {
                //Parent process d-n-e, return empty list
                return new List<Process>();
            }

            var allSubProcesses = repository.GetRepository<Process>().All()
                .Include(x => x.ParentProcess)
                .Where(x => x.ParentProcessId == parentProcessId).ToList();

            if (!includeChildsChildren)
                return allSubProcesses;

            //enrich allSubProcesses by child process tree of depth >1
            GetChildProcesses(repository, parentProcessId, ref allSubProcesses);

            return allSubProcesses;

        }//GetAllChildProcesses

        private static void GetChildProcesses(IGenericRepository<Process> repository, int parentProcessId, ref List<Process> processes)
        {
            foreach (var subProcess in repository.All().Where(x => x.ParentProcessId == parentProcessId).ToList())
            {
                // The Id check only keeps entries unique; descent still follows every child, so
                // ParentProcessId links must form a tree for the recursion to end.
                if (!processes.Any(x => x.Id == subProcess.Id))
                    processes.Add(subProcess);

                // ? process-tree always up to down, not can be cycles
                GetChildProcesses(repository, subProcess.Id, ref processes);
            }

        }//GetChildProcesses

        public static ProcessType GetProcessType(this IGenericRepository<Process> repository, int processId)
        {
            // All(true) includes soft-deleted processes; returns null when no process has this id.
            return repository.All(true)
                .Include(x => x.ProcessRegistration.ProcessType)
                .Where(x => x.Id == processId)
                .Select(x => x.ProcessRegistration.ProcessType)
                .FirstOrDefault();
        }//GetProcessType

    }//ProcessRepositoryExtensions
}//ns
