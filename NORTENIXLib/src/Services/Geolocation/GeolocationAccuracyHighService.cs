/*
 * Fixes the accuracy passed to the GeolocationService base at High, passing the dependent through
 * unchanged.
 */
using Xamarin.Essentials;

namespace NORTENIX.Services.Geolocation
{
    public class GeolocationAccuracyHighService : GeolocationService
    {
        public GeolocationAccuracyHighService(Model.Device.IGeolodationDependent dependent) : base(dependent, GeolocationAccuracy.High)
        {
        }
    }
}
