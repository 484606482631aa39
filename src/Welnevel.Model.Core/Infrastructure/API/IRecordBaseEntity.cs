using System;

namespace Welnevel.Model.Core.Infrastructure.API
{
    /// <summary>
    /// Entity whose creation and last edit are stamped by the repository.
    /// </summary>
    public interface IRecordBaseEntity
    {
        DateTime Created { get; set; }
        DateTime? Edited { get; set; }
    }//IRecordBaseEntity
}//ns
