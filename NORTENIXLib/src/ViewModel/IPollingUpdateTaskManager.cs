using System.Threading.Tasks;

namespace NORTENIX.ViewModel
{
    /// <summary>
    /// Keeps a page's data up to date while it is shown; stopped while a command runs.
    /// </summary>
    public interface IPollingUpdateTaskManager
    {
        /// <summary>
        /// Updates at once, then periodically.
        /// </summary>
        Task StartUpdateAyncPeridically();

        Task StopUpdatePeridically();
    }
}
