// Stand-in for SQL Server: SQLite's provider manifest with SQL Server's "rowversion" store type
// added, an 8 byte binary that the database fills (see the schema's RowVersion triggers).
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite.EF6;
using System.IO;
using System.Xml;

namespace SqlServerStandIn
{
    public class RowVersionProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string RowVersionType =
            "<Type Name=\"rowversion\" PrimitiveTypeKind=\"Binary\"><FacetDescriptions>" +
            "<MaxLength DefaultValue=\"8\" Constant=\"true\" /><FixedLength DefaultValue=\"true\" Constant=\"true\" />" +
            "</FacetDescriptions></Type></Types>";

        public RowVersionProviderManifest(DbProviderManifest sqlite) : base(ReadManifest())
        {
            Sqlite = sqlite;
        }

        /// <summary>
        /// SQLite's own manifest, which answers for every other type.
        /// </summary>
        public DbProviderManifest Sqlite { get; }

        private static XmlReader ReadManifest()
        {
            using (var reader = new StreamReader(typeof(SQLiteProviderFactory).Assembly.GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml")))
            {
                return XmlReader.Create(new StringReader(reader.ReadToEnd().Replace("</Types>", RowVersionType)));
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (storeType.EdmType.Name == "rowversion")
                return TypeUsage.CreateBinaryTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Binary), true, 8);

            return Sqlite.GetEdmType(storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            return Sqlite.GetStoreType(edmType);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return Sqlite.GetInformation(informationType);
        }
    }//RowVersionProviderManifest
}//ns
