namespace NORTENIX.Model.Device
{
    /// <summary>
    /// The phone the app runs on.
    /// </summary>
    public interface ISmartDevice
    {
        /// <summary>
        /// The operating system, e.g. "Android".
        /// </summary>
        string PlatformText { get; }

        /// <summary>
        /// Identifies the phone to the backend.
        /// </summary>
        string Identifier { get; }
    }
}
