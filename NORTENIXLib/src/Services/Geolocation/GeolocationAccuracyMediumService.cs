/*
 * Fixes the accuracy passed to the GeolocationService base at Medium, passing the dependent
 * through unchanged.
 */
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    public class GeolocationAccuracyMediumService : GeolocationService
    {
        public GeolocationAccuracyMediumService(Model.Device.IGeolodationDependent dependent) : base(dependent, GeolocationAccuracy.Medium)
        {
        }
    }
}
