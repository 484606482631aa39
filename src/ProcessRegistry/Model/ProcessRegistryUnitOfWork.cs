using Welnevel.Model.Core.UnitOfWork.EF;
using Welnevel.EventSystem.Model;
using Welnevel.ProcessRegistry.Model.Entities;


namespace Welnevel.ProcessRegistry.Model
{
    /// <summary>
    /// Unit of work bound to the process registry context; the parameterless constructor creates
    /// its own context.
    /// </summary>
    public class ProcessRegistryUnitOfWork : UnitOfWork
    {
        #region Contructors
        /// <summary>
        /// Explicit Constructor, excepts created instance of context class.
        /// </summary>
        /// <param name="dataContext"></param>
        public ProcessRegistryUnitOfWork(ProcessRegistryDbContext dataContext) : base(dataContext) { }

        /// <summary>
        /// Implicit Constructor, it automatically creates instance of context class.
        /// </summary>
        public ProcessRegistryUnitOfWork() : base(new ProcessRegistryDbContext()) { }

        /// <summary>
        /// Shares the context of the given unit of work and leaves it open when disposed.
        /// </summary>
        /// <param name="shared"></param>
        public ProcessRegistryUnitOfWork(ProcessRegistryUnitOfWork shared) : base(shared) { }
        #endregion

    }
}
