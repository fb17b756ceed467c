/*
 * Fixes the accuracy passed to the GeolocationService base at Best, passing the dependent through
 * unchanged.
 */
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    public class GeolocationAccuracyBestService : GeolocationService
    {
        public GeolocationAccuracyBestService(Model.Device.IGeolodationDependent dependent) : base(dependent, GeolocationAccuracy.Best)
        {
        }
    }
}
