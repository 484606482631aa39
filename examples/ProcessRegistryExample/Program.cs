/*
 * Runs the process registry end to end against a SQLite database. It creates the database from the
 * schema file when it is missing and makes sure the example process type exists with its Greeting
 * parameter. Then it registers and starts a process, logs, reads the parameter, reports busy and
 * alive, and kills the process. Finally it reads back, through a fresh unit of work, the log rows
 * stored for that process id in id order.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using NLog;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.BLOs;
using Welnevel.ProcessRegistry.Model.Entities;

namespace ProcessRegistryExample
{
    /// <summary>
    /// A program using the process registry: it registers and starts its process, logs into the
    /// registry, reads its parameter, reports busy and alive, and kills its process.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Setup runs first so that the later registry calls find both the schema and the
            // process type named by the app context.
            CreateDatabase();
            EnsureProcessType(ProcessRegistryAppContext.ProcessTypeName);

            var processBLO = new ProcessBLO();
            // The returned process's Id is kept because the log readback at the end filters on it.
            var process = processBLO.RegisterAndStart(ProcessRegistryAppContext.ProcessTypeName);
            Console.WriteLine($"Registration {ProcessRegistryAppContext.ProcessRegistrationdId} on {process.Machine}, started process {process.Id} '{process.Name}'");

            var logger = LogManager.GetLogger("Example");
            logger.Debug("starting");
            logger.Info("working");
            logger.Warn("almost done");

            // The second argument is returned when no value can be found or converted, as
            // ConfigTests checks with its Missing and Flag cases.
            var greeting = new ProcessConfigBLO().GetParameterValue<string>("Greeting", "(no greeting)");
            Console.WriteLine($"Parameter Greeting: {greeting}");

            processBLO.SetBusy(true);
            Console.WriteLine($"Busy: {processBLO.IsBusy()}");
            processBLO.Alive();
            Console.WriteLine("Alive reported");

            processBLO.Kill();
            Console.WriteLine($"Process {process.Id} killed, context process id now {ProcessRegistryAppContext.ProcessId}");
            // NLog's Shutdown flushes and closes its targets, so any buffered messages are written
            // before the log rows are read below.
            LogManager.Shutdown();

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                foreach (var log in uow.GetRepository<ProcessLog>().All().Where(l => l.ProcessId == process.Id).OrderBy(l => l.Id))
                    Console.WriteLine($"Logged: {log.Level} {log.Content}");
            }
        }

        /// <summary>
        /// Makes the database from the library's schema file when its file is missing.
        /// </summary>
        private static void CreateDatabase()
        {
            // The connection string's Data Source names the database file; any existing file, even
            // an empty one, is left untouched and no schema runs.
            var connectionString = ConfigurationManager.ConnectionStrings["ProcessRegistryConnection"].ConnectionString;
            if (File.Exists(new SQLiteConnectionStringBuilder(connectionString).DataSource))
                return;

            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                // The whole schema script is sent as one command, and SQLite runs each of its
                // statements; the script is read from the program's base directory.
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProcessRegistry.sql")), connection))
                    command.ExecuteNonQuery();
            }
            Console.WriteLine("Database created from the schema");
        }

        /// <summary>
        /// The process type and its one parameter, created once.
        /// </summary>
        private static void EnsureProcessType(string typeName)
        {
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var types = uow.GetRepository<ProcessType>();
                // Only the type name is checked, so if the type already exists its Greeting
                // parameter is not checked or recreated.
                if (types.All().Any(t => t.Name == typeName))
                    return;

                var type = new ProcessType { Name = typeName, Description = "Example program" };
                types.Create(type);
                // The type is saved first so that EF fills in its database key, which the
                // parameter needs as its ProcessTypeId.
                uow.SaveChanges();
                uow.GetRepository<ProcessParameter>().Create(new ProcessParameter { ProcessTypeId = type.Id, Name = "Greeting", Value = "Hello from the registry" });
                uow.SaveChanges();
                Console.WriteLine($"Process type {typeName} created");
            }
        }
    }//Program
}//ns
