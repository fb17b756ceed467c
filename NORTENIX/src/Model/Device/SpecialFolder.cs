/*
 * Forwards each folder-path request to whichever ISpecialFolder implementation DependencyService
 * resolves at call time, returning its path unchanged.
 */
using Xamarin.Forms;

namespace NORTENIX.Model.Device
{
    /// <summary>
    /// Implements <see cref="ISpecialFolder"/>.
    /// </summary>
    public class SpecialFolder : ISpecialFolder
    {
        /// <inheritdoc/>
        public string GetExternalFilesDir()
        {
            // The lookup repeats on every call, so nothing is cached here.
            return DependencyService.Get<ISpecialFolder>().GetExternalFilesDir();
        }

        /// <inheritdoc/>
        public string GetInternalPersonalDir()
        {
            return DependencyService.Get<ISpecialFolder>().GetInternalPersonalDir();
        }
    }
}
