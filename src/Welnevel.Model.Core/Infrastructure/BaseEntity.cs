using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.Model.Core.Infrastructure
{
    /// <summary>
    /// Base of every entity: integer key and the row version used for optimistic concurrency.
    /// </summary>
    public abstract class BaseEntity : IBaseEntity
    {
        public int Id { get; set; }
        public byte[] RowVersion { get; set; }
    }//BaseEntity
}//ns
