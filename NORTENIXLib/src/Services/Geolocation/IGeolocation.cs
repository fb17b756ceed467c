using System;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model.Device;
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    /// <summary>
    /// Reads the phone's location.
    /// </summary>
    public interface IGeolocation : IGeolodationDependent
    {
        /// <summary>
        /// True if the location is made up, not read from the phone.
        /// </summary>
        bool IsSimulation { get; }

        /// <param name="cancellationToken">Cancels the query.</param>
        /// <param name="timeStamp">The moment the location is asked for.</param>
        Task<Location> GetAsync(CancellationToken? cancellationToken = null, DateTime? timeStamp = null);
    }
}
