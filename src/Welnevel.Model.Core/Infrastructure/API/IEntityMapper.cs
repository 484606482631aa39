using System.Data.Entity;

namespace Welnevel.Model.Core.Infrastructure.API
{
    /// <summary>
    /// Configures the part of the DB model for one entity; BaseDbContext applies every mapper of its
    /// model when the model is built.
    /// </summary>
    public interface IEntityMapper
    {
        void Map(DbModelBuilder modelBuilder);
    }//IEntityMapper
}//ns
