namespace Welnevel.Model.Core.Infrastructure.API
{
    /// <summary>
    /// Entity identified by an integer key.
    /// </summary>
    public interface IBaseEntity
    {
        int Id { get; set; }
    }//IBaseEntity
}//ns
