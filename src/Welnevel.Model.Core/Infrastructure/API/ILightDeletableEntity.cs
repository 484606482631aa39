namespace Welnevel.Model.Core.Infrastructure.API
{
    /// <summary>
    /// Entity that the repository deletes softly, by setting IsDeleted instead of removing the row.
    /// </summary>
    public interface ILightDeletableEntity
    {
        bool IsDeleted { get; set; }
    }//ILightDeletableEntity
}//ns
