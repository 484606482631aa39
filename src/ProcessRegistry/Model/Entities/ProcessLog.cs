using System;
using Welnevel.ProcessRegistry.Model.Enums;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    /// <summary>
    /// One stored log message, written by ProcessLogTarget.
    /// </summary>
    public class ProcessLog : BaseEntity, IRecordBaseEntity, IBaseEntity
    {
        /// <summary>
        /// Timestamp of log's record creation in DB
        /// </summary>
        public DateTime Created { get; set; }

        public DateTime? Edited { get; set; }

        /// <summary>
        /// Log record level
        /// </summary>
        public ProcessLogLevelEnum Level { get; set; }

        /// <summary>
        /// Log record - log content. Type nvarchar(max) is set in DbModel
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Referenced log's Process identification
        /// </summary>
        public int ProcessId { get; set; }
        /// <summary>
        /// This property is not virtual, so EF does not lazy-load it.
        /// </summary>
        public Process Process { get; set; }

        /// <summary>
        /// Copied from ProcessRegistryAppContext.CurrentLogRelatedId when the message is written.
        /// </summary>
        public int? RelatedId { get; set; }
        /// <summary>
        /// Name of machine where log entry was written
        /// </summary>
        public string Machine { get; set; }

        public override string ToString()
        {
            return string.Format("[{0}]: Id={1}, Machine={2}, Level={3}", this.GetType().Name, this.Id, this.Machine, this.Level);
        }
    }//ProcessLog
}//ns
