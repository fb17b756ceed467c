// Stand-in for Xamarin.Forms.GoogleMaps: the region of the map shown, a centre and a radius.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }
}
