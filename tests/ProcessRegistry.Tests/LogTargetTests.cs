/*
 * Checks the custom NLog target that stores log events as ProcessLog rows. The constructor loads
 * an XML configuration that adds the registry assembly as an extension and routes every level to
 * the target, the same way a program would set it up. xUnit creates a new instance for each test,
 * so the configuration is loaded again for every test. Shutdown or Flush runs before each read, so
 * the target has finished writing when the database is queried.
 */
using System.Linq;
using NLog;
using NLog.Config;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.BLOs;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Enums;
using Xunit;

namespace Welnevel.ProcessRegistry.Tests
{
    [Collection("Database")]
    public class LogTargetTests
    {
        private readonly Logger _logger;

        /// <summary>
        /// NLog configured as a program configures it, naming the target in its XML.
        /// </summary>
        public LogTargetTests()
        {
            // throwConfigExceptions makes a wrong target type or a missing assembly fail here
            // instead of logging nothing, and the layout puts the level name before a bar.
            LogManager.Configuration = XmlLoggingConfiguration.CreateFromXmlString(
                "<nlog xmlns='http://www.nlog-project.org/schemas/NLog.xsd' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' throwConfigExceptions='true'>" +
                "<extensions><add assembly='Welnevel.ProcessRegistry' /></extensions>" +
                "<targets><target name='registry' xsi:type='ProcessRegistryLogTarget' layout='${level}|${message}' /></targets>" +
                "<rules><logger name='*' minlevel='Trace' writeTo='registry' /></rules></nlog>");
            _logger = LogManager.GetLogger("LogTargetTests");
        }

        /// <summary>
        /// The match is on the end of Content because the layout puts the level name first, and
        /// ordering by Id gives the order of writing.
        /// </summary>
        private static ProcessLog[] ReadLogs(string content)
        {
            using (var uow = new ProcessRegistryUnitOfWork())
                return uow.GetRepository<ProcessLog>().All().Where(l => l.Content.EndsWith(content)).OrderBy(l => l.Id).ToArray();
        }

        [Fact]
        public void EveryLevelIsStoredForTheContextOrEventProcess()
        {
            var blo = new ProcessBLO();
            var type = DatabaseFixture.CreateProcessType("Log");
            var process = blo.RegisterAndStart(type.Name);
            var other = blo.RegisterAndStart(type.Name, "other", process.Id, false);
            // The related id on the context must be copied onto every stored row.
            ProcessRegistryAppContext.CurrentLogRelatedId = 7;

            // AllLoggingLevels goes from Trace to Fatal without Off, so six rows are written in
            // that order.
            foreach (var level in LogLevel.AllLoggingLevels)
                _logger.Log(level, "stored");
            // A ProcessId property on the event replaces the context's process, so this row goes
            // to the child.
            _logger.WithProperty("ProcessId", other.Id).Info("for the other process");
            // Shutdown flushes the target before the reads, and the related id is reset so it does
            // not carry over into later tests.
            LogManager.Shutdown();
            ProcessRegistryAppContext.CurrentLogRelatedId = null;

            var logs = ReadLogs("|stored").Where(l => l.ProcessId == process.Id).ToArray();
            Assert.Equal(new[] { ProcessLogLevelEnum.Trace, ProcessLogLevelEnum.Debug, ProcessLogLevelEnum.Info, ProcessLogLevelEnum.Warn, ProcessLogLevelEnum.Error, ProcessLogLevelEnum.Fatal }, logs.Select(l => l.Level));
            // logs[3] is Warn, and Content holds the rendered layout: the level name, a bar, then
            // the message.
            Assert.Equal("Warn|stored", logs[3].Content);
            Assert.All(logs, l => Assert.Equal(ProcessRegistryAppContext.CurrentMachine, l.Machine));
            Assert.All(logs, l => Assert.Equal(7, l.RelatedId));
            Assert.Equal(other.Id, ReadLogs("for the other process").Single().ProcessId);
        }

        [Fact]
        public void MessageWithoutAProcessIsDropped()
        {
            // With no process in the context and none on the event, the target must skip the
            // write.
            ProcessRegistryAppContext.ProcessId = 0;

            _logger.Error("dropped without a process");
            LogManager.Flush();

            Assert.Empty(ReadLogs("dropped without a process"));
        }

        [Fact]
        public void AFailedWriteGoesToNLogAndLoggingGoesOn()
        {
            new ProcessBLO().RegisterAndStart(DatabaseFixture.CreateProcessType("LogFail").Name);

            // A ProcessId that is not a number makes this write fail, yet the next message must
            // still be stored.
            _logger.WithProperty("ProcessId", "not a number").Error("not stored");
            _logger.Info("stored after the failure");
            LogManager.Flush();

            Assert.Empty(ReadLogs("not stored"));
            Assert.Single(ReadLogs("stored after the failure"));
        }
    }//LogTargetTests
}//ns
