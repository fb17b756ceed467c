using System.Threading.Tasks;

namespace NORTENIX.Services.Permissions
{
    /// <summary>
    /// Checks and requests the permission to read the phone's location.
    /// </summary>
    public interface ILocationPermission
    {
        Task<Status> CheckStatusAsync();

        /// <summary>
        /// Asks the rider for the permission.
        /// </summary>
        Task<Status> RequestAsync();

        /// <summary>
        /// Opens the app's page of the phone's settings.
        /// </summary>
        bool OpenAppSettings();
    }
}
