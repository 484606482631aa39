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
            // so separate calls share no change tracking.
            return _unitOfWork ?? new ProcessRegistryUnitOfWork(new ProcessRegistryDbContext());
        }
    }
}
