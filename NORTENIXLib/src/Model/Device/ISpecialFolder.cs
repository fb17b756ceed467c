namespace NORTENIX.Model.Device
{
    public interface ISpecialFolder
    {
        /// <summary>
        /// The app's folder on a removable storage, empty if there is none.
        /// </summary>
        string GetExternalFilesDir();

        /// <summary>
        /// The app's private folder, which holds settings, account and log files.
        /// </summary>
        string GetInternalPersonalDir();
    }
}
