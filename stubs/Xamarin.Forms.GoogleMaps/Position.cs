// Stand-in for Xamarin.Forms.GoogleMaps: a point on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            // Stored as given here, unlike the library, which clamps latitude to ±90 and longitude
            // to ±180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"{Latitude}, {Longitude}";
    }
}
