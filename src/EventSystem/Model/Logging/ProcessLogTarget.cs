/*
 * Persists rendered NLog events as ProcessLog rows in the process registry database. Write picks
 * the owning process id, renders the layout, maps the NLog level with LogLevelToEnum and saves one
 * record through a new context and unit of work. The machine name and the related id come from the
 * static ProcessRegistryAppContext.
 */
using System;
using Welnevel.Model.Core.UnitOfWork.EF;
using NLog;
using NLog.Config;
using NLog.Targets;
using Welnevel.EventSystem.Model;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Enums;

namespace Welnevel.EventSystem.Model.Logging
{
    /// <summary>
    /// NLog configuration refers to this target by the name given in the Target attribute.
    /// </summary>
    [Target("ProcessRegistryLogTarget")]
    public sealed class ProcessLogTarget : TargetWithLayout
    {
        /// <summary>
        /// The database insert finishes before Write returns, and an exception there is reported
        /// back to NLog.
        /// </summary>
        protected override void Write(LogEventInfo logEvent)
        {
            var processId = ProcessRegistry.Model.ProcessRegistryAppContext.ProcessId;
            // A ProcessId property on the event overrides the app-wide id. For example, with a
            // context id of 7, a property of "42" logs to process 42, while a property of "0"
            // drops the event even though 7 is set. A value that Convert.ToInt32 cannot parse
            // throws.
            if (logEvent.Properties.ContainsKey("ProcessId"))
                processId = Convert.ToInt32(logEvent.Properties["ProcessId"]);

            if (processId <= 0) return;


            string msg = this.Layout.Render(logEvent);
            ProcessLog record = new ProcessLog()
            {
                Level = LogLevelToEnum(logEvent.Level),
                Machine = ProcessRegistry.Model.ProcessRegistryAppContext.CurrentMachine,
                Content = msg,
                ProcessId = processId,
                RelatedId = ProcessRegistry.Model.ProcessRegistryAppContext.CurrentLogRelatedId
            };

                // Each event gets its own context and unit of work, and both are disposed when the
                // block ends.
                using (var context = new ProcessRegistryDbContext())
                {
                    using (var uow = new UnitOfWork(context))
                    {
                        uow.GetRepository<ProcessLog>().Create(record);
                        uow.SaveChanges();
                        return;
                    }
                }

        }//Write

        private ProcessLogLevelEnum LogLevelToEnum(LogLevel logLevel)
        {
            // Matching uses the upper-cased level name, so any level outside the six listed, such
            // as Off, throws.
            switch (logLevel.Name.ToUpper())
            {
                case "TRACE":
                    return ProcessLogLevelEnum.Trace;
                case "DEBUG":
                    return ProcessLogLevelEnum.Debug;
                case "INFO":
                    return ProcessLogLevelEnum.Info;
                case "WARN":
                    return ProcessLogLevelEnum.Warn;
                case "ERROR":
                    return ProcessLogLevelEnum.Error;
                case "FATAL":
                    return ProcessLogLevelEnum.Fatal;

                default: throw new NotSupportedException("Unsupported log level conversion!");
            }

        }//LogLevelToEnum

    }//ProcessLogTarget
}//ns
