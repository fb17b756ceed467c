using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using NORTENIX.Model.Device;
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    /// <summary>
    /// Returns the last location the phone knows, which is fast, and only queries the location
    /// when the phone knows none.
    /// </summary>
    public class LastKnownGeolocationService : IGeolocation
    {
        private IGeolodationDependent Dependent { get; }

        public LastKnownGeolocationService(IGeolodationDependent dependent)
        {
            Dependent = dependent;
        }

        public bool IsSimulation => false;

        public bool IsGeolcationEnabled => Dependent.IsGeolcationEnabled;

        public async Task<Location> GetAsync(CancellationToken? cancellationToken = null, DateTime? timeStamp = null)
        {
            Location location = null;
            try
            {
                location = await global::Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception ex)
            {
                Log.ForContext<LastKnownGeolocationService>().Debug("Retrieving last known geolocation failed. {Exception}", ex);
            }

            if (location != null)
                return location;

            // No location known: query it like the other services do.
            return await new GeolocationAccuracyMediumService(Dependent).GetAsync(cancellationToken, timeStamp);
        }
    }
}
