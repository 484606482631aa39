// Stand-in for SQL Server: code-based EF6 configuration that runs the registry on SQLite.
// A program names it in its config: <entityFramework codeConfigurationType="SqlServerStandIn.SqlServerStandInConfiguration, SqlServerStandIn" />
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SqlServerStandIn
{
    /// <summary>
    /// Registers SQLite's ADO.NET factories and its EF6 services, wrapped so that SQL Server's
    /// rowversion store type is known.
    /// </summary>
    public class SqlServerStandInConfiguration : DbConfiguration
    {
        public SqlServerStandInConfiguration()
        {
            var services = new RowVersionProviderServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));

            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
        }
    }//SqlServerStandInConfiguration
}//ns
