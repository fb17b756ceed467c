// Stand-in for Xamarin.Forms.GoogleMaps: a distance on the map.
namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// No miles here, unlike the library's Distance.
    /// </summary>
    public readonly struct Distance
    {
        private Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }
}
