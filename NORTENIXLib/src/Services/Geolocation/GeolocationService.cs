/*
 * Fetches a single device location through Xamarin.Essentials. It uses the accuracy fixed at
 * construction and a 5-second timeout, and takes its enabled state from the injected dependent.
 * GetAsync logs each failure and rethrows it as a plain Exception with a German message, keeping
 * the original as the inner exception. Callers must read InnerException to tell the causes apart.
 */
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model.Device;
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    /// <summary>
    /// Shared location query; subclasses only choose the accuracy. Enabled state comes from the
    /// dependent.
    /// </summary>
    public abstract class GeolocationService : IGeolocation, IGeolodationDependent
    {
        /// <summary>
        /// Each request gives up after 5000 ms, i.e. 5 seconds.
        /// </summary>
        private const int GEOLOCATIONREQUEST_TIMEOUT_MS = 5000;

        /// <summary>
        /// Only IsGeolcationEnabled reads this; it is not null-checked, so a null dependent fails
        /// only when that property is read.
        /// </summary>
        private IGeolodationDependent Dependent { get; }
        private GeolocationAccuracy Accuracy { get; }


        public GeolocationService(IGeolodationDependent dependent, GeolocationAccuracy accuracy = GeolocationAccuracy.Default)
        {
            Dependent = dependent;
            Accuracy = accuracy;
        }


        /// <summary>
        /// Marks this as a real device source, never a simulated one.
        /// </summary>
        public bool IsSimulation => false;
        public bool IsGeolcationEnabled => Dependent.IsGeolcationEnabled;


        public async Task<Location> GetAsync(CancellationToken? cancellationToken = null, DateTime? timeStamp = null)
        {
            try
            {
                // 5000 ms becomes a TimeSpan of 5 seconds, applied to every request.
                var request = new GeolocationRequest(Accuracy, TimeSpan.FromMilliseconds(GEOLOCATIONREQUEST_TIMEOUT_MS));
                // Without a token only the timeout ends the request.
                return cancellationToken == null ? await global::Xamarin.Essentials.Geolocation.GetLocationAsync(request)
                    : await global::Xamarin.Essentials.Geolocation.GetLocationAsync(request, cancellationToken.Value);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // The specific catches must stay above catch (Exception), because C# uses the
                // first clause that matches.
                Log.Logger.ForContext<GeolocationService>().Error(
                    "Retrieving Geolocation not supported on device. {Exception}", fnsEx);
                throw new Exception("Abfrage Standort nicht möglich auf Gerät.", fnsEx);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                Log.Logger.ForContext<GeolocationService>().Error(
                    "Retrieving Geolocation not enabled on device. {Exception}", fneEx);
                throw new Exception("Abfrage Standort nicht aktiviert auf Gerät.", fneEx);
            }
            catch (PermissionException pEx)
            {
                Log.Logger.ForContext<GeolocationService>().Error(
                    "Retrieving Geolocation not permitted on device. {Exception}", pEx);
                throw new Exception("Berechtiung für Abfrage Standort nicht erteilt für App.", pEx);
            }
            catch (Exception ex)
            {
                // Handles any other exception type, cancellation included if one is thrown, so it
                // also reaches callers as a plain Exception.
                Log.Logger.ForContext<GeolocationService>().Error(
                    "Retrieving Geolocation failed. {Exception}", ex);
                throw new Exception("Abfrage Standort fehlgeschlagen.", ex);
            }
        }
    }
}
