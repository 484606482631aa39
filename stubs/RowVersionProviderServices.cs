// Stand-in for SQL Server: SQLite's EF6 provider services, handed every call, with a manifest that
// also knows SQL Server's "rowversion" store type, which the mappers' IsRowVersion() asks for.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;

namespace SqlServerStandIn
{
    public class RowVersionProviderServices : DbProviderServices
    {
        private readonly DbProviderServices _sqlite;

        public RowVersionProviderServices(DbProviderServices sqlite)
        {
            _sqlite = sqlite;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return _sqlite.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new RowVersionProviderManifest(_sqlite.GetProviderManifest(manifestToken));
        }

        /// <summary>
        /// SQLite builds the command with its own manifest, which it casts to its own type.
        /// </summary>
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return _sqlite.CreateCommandDefinition(((RowVersionProviderManifest)providerManifest).Sqlite, commandTree);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            _sqlite.SetParameterValue(parameter, parameterType, value);
        }
    }//RowVersionProviderServices
}//ns
