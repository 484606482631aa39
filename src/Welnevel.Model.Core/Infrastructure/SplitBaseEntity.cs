namespace Welnevel.Model.Core.Infrastructure
{
    /// <summary>
    /// Part of a table row split into its own entity; it shares the key of the main entity.
    /// </summary>
    public abstract class SplitBaseEntity
    {
        public int Id { get; set; }
    }//SplitBaseEntity
}//ns
