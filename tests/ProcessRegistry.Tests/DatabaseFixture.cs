using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Welnevel.EventSystem.Model;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.Entities;
using Xunit;

namespace Welnevel.ProcessRegistry.Tests
{
    /// <summary>
    /// Creates a fresh database from the library's schema file once for all tests.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            var builder = new SQLiteConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ProcessRegistryConnection"].ConnectionString);
            File.Delete(builder.DataSource);
            using (var connection = new SQLiteConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProcessRegistry.sql")), connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a process type through the unit of work, with a name no other test uses.
        /// </summary>
        public static ProcessType CreateProcessType(string name, int? parentProcessTypeId = null)
        {
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var type = new ProcessType { Name = name + "-" + Guid.NewGuid().ToString("N"), ParentProcessTypeId = parentProcessTypeId };
                uow.GetRepository<ProcessType>().Create(type);
                uow.SaveChanges();
                return type;
            }
        }
    }//DatabaseFixture

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }
}//ns
