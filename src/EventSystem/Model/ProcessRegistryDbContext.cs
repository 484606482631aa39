/*
 * Entity Framework context for the process registry tables, bound to the ProcessRegistryConnection
 * name and exposing one set per entity.
 */
using System.Data.Entity;
using Welnevel.Model.Core.DataContext.EF;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.EventSystem.Model
{
    public class ProcessRegistryDbContext : BaseDbContext
    {

        public ProcessRegistryDbContext()
            : base("ProcessRegistryConnection")
        {
            // A null initializer stops Entity Framework from creating or checking the database for
            // this context type.
            Database.SetInitializer<ProcessRegistryDbContext>(null);

            // set default timeout to 600s. 
            ((System.Data.Entity.Infrastructure.IObjectContextAdapter)this).ObjectContext.CommandTimeout = 600;

        }

        /// <summary>
        /// Meant for derived contexts. Unlike the public constructor it sets no initializer or
        /// timeout, and a null name falls back to ProcessRegistryConnection.
        /// </summary>
        protected ProcessRegistryDbContext(string nameOrConnectionString = "ProcessRegistryConnection") : base(nameOrConnectionString ?? "ProcessRegistryConnection")
        {
        }

        public DbSet<Process> Processes { get; set; }
        public DbSet<ProcessLog> ProcessLogs { get; set; }
        public DbSet<ProcessType> ProcessTypes { get; set; }
        public DbSet<ProcessRegistration> ProcessRegistrations { get; set; }

        public DbSet<ProcessParameter> ProcessParameters { get; set; }
        public DbSet<ProcessParameterValue> ProcessParameterValues { get; set; }
    }
}
