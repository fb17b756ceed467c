// Stand-in for Xamarin.Essentials: the phone's position. It is where the screen or a test put it
// with SetDeviceLocation, at first the map's home area; reading it needs the location permission.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        private const double ACCURACY_METERS = 5;

        private static readonly object locker = new object();
        private static Location deviceLocation = new Location(47.995865, 7.815086) { Accuracy = ACCURACY_METERS };

        /// <summary>Moves the phone.</summary>
        public static void SetDeviceLocation(double latitude, double longitude)
        {
            lock (locker)
            {
                deviceLocation = new Location(latitude, longitude) { Accuracy = ACCURACY_METERS };
            }
        }

        /// <summary>The last fix, stamped with the time it was taken.</summary>
        public static async Task<Location> GetLastKnownLocationAsync()
        {
            await EnsurePermissionGranted();
            lock (locker)
            {
                return Copy(deviceLocation);
            }
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
            => GetLocationAsync(request, CancellationToken.None);

        /// <summary>A fresh fix, stamped now.</summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            await EnsurePermissionGranted();
            cancelToken.ThrowIfCancellationRequested();
            lock (locker)
            {
                // The request's accuracy and timeout are ignored: every fix is instant, within 5
                // m.
                deviceLocation.Timestamp = DateTimeOffset.UtcNow;
                return Copy(deviceLocation);
            }
        }

        private static async Task EnsurePermissionGranted()
        {
            // Only checks; Xamarin.Essentials requests the permission here and throws only when it
            // is refused.
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: Unknown");
        }

        private static Location Copy(Location location)
            => new Location(location.Latitude, location.Longitude) { Accuracy = location.Accuracy, Timestamp = location.Timestamp };
    }
}
