namespace NORTENIX.Model.Logging
{
    /// <summary>
    /// When a new log file is begun.
    /// </summary>
    public enum RollingInterval
    {
        /// <summary>
        /// Each session of the app, i.e. each logger built, writes a file of its own.
        /// </summary>
        Session
    }
}
