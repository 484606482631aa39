namespace Welnevel.ProcessRegistry.Model.Enums
{
    /// <summary>
    /// Level of a stored log message, one for each NLog level.
    /// </summary>
    public enum ProcessLogLevelEnum
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }//ProcessLogLevelEnum
}//ns
