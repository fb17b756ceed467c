namespace NORTENIX.Services.Permissions
{
    /// <summary>
    /// State of the location permission.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Not asked yet, or may be asked again.
        /// </summary>
        Unknown,
        Denied,
        /// <summary>
        /// Can only be granted in the phone's settings.
        /// </summary>
        DeniedRequiresSettingsUI,
        Granted
    }
}
