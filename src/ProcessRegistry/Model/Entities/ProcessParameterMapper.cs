using System.Data.Entity;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    public class ProcessParameterMapper : IEntityMapper
    {
        /// <summary>
        /// Configure DB model for context
        /// </summary>
        /// <param name="modelBuilder"></param>
        public void Map(DbModelBuilder modelBuilder)
        {
            // Parameter and blob share one row, so every parameter needs its blob entity even when
            // the value inside it is null.
            modelBuilder.Entity<ProcessParameter>()
                .HasRequired(c => c.Blob)
                .WithRequiredPrincipal();

            //primary key definition
            modelBuilder.Entity<ProcessParameter>().HasKey(pk => pk.Id).ToTable("ProcessParameters");

            //pouhý řádek @RowVersion (atribut TimeStamp)
            modelBuilder.Entity<ProcessParameter>()
                .Property(x => x.RowVersion)
                .IsRowVersion();

            //blob column name
            modelBuilder.Entity<ProcessParameterBlob>()
                .Property(e => e.Value)
                .HasColumnName("BlobValue");


            //primary key definition
            modelBuilder.Entity<ProcessParameterBlob>().HasKey(pk => pk.Id).ToTable("ProcessParameters");

            //pouhý řádek @RowVersion (atribut TimeStamp)
            modelBuilder.Entity<ProcessParameter>()
                .Property(x => x.RowVersion)
                .IsRowVersion();

        }//Map
    }//ProcessParameterMapper
}//ns
