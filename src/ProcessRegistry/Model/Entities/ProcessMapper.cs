using System.Data.Entity;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    public class ProcessMapper : IEntityMapper
    {
        /// <summary>
        /// Configure model for context
        /// </summary>
        /// <param name="modelBuilder"></param>
        public void Map(DbModelBuilder modelBuilder)
        {
            //DEFINICE HIÉRARCHIE PROCESŮ: proces může mít nekonečno children a maximálně jeden parenta (kořen má null parenta)
            modelBuilder.Entity<Process>()
                .HasOptional(x => x.ParentProcess)
                .WithMany(x => x.Childs)
                .HasForeignKey(x => x.ParentProcessId);

            // RowVersion gives optimistic concurrency, so saving a stale copy fails instead of
            // overwriting newer data.
            modelBuilder.Entity<Process>()
                .Property(x => x.RowVersion)
                .IsRowVersion();
        }//Map
    }//ProcessMapper
}//ns
