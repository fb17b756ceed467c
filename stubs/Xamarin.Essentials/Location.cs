// Stand-in for Xamarin.Essentials: a position the phone reported.
using System;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>Accuracy in meters.</summary>
        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Just two values; Xamarin.Essentials also lists altitude, accuracy and more.
        /// </summary>
        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}";
    }
}
