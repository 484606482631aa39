namespace Welnevel.Model.Core.BLOs
{
    /// <summary>
    /// Base of the business logic objects.
    /// </summary>
    public abstract class BLOBase
    {
    }//BLOBase
}//ns
