using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    public class ProcessLogMapper : IEntityMapper
    {
        /// <summary>
        /// Configure model for context
        /// </summary>
        /// <param name="modelBuilder"></param>
        public void Map(System.Data.Entity.DbModelBuilder modelBuilder)
        {
            // A concurrency token on log rows, which the target only inserts.
            modelBuilder.Entity<ProcessLog>()
                .Property(x => x.RowVersion)
                .IsRowVersion();
        }
    }//ProcessLogMapper
}//ns
