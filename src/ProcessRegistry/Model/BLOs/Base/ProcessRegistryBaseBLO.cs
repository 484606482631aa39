using Welnevel.EventSystem.Model;
using Welnevel.Model.Core.BLOs;

namespace Welnevel.ProcessRegistry.Model.BLOs.Base
{
    public abstract class ProcessRegistryBaseBLO : BLOBase
    {
        /// <summary>
        /// Stays null when no unit of work is supplied.
        /// </summary>
        private readonly ProcessRegistryUnitOfWork _unitOfWork;

        public ProcessRegistryBaseBLO()
        {
        }

        protected ProcessRegistryBaseBLO(ProcessRegistryUnitOfWork unitOfWork = null)
        {
            _unitOfWork = unitOfWork;
        }

        protected ProcessRegistryUnitOfWork GetUnitOfWork()
        {
            // Without an injected unit of work, each call builds a new one over a fresh context,
            // so separate calls share no change tracking. An injected one is shared, and the using
            // blocks of the calls leave it open for its owner.
            return _unitOfWork != null ? new ProcessRegistryUnitOfWork(_unitOfWork) : new ProcessRegistryUnitOfWork(new ProcessRegistryDbContext());
        }
    }
}
