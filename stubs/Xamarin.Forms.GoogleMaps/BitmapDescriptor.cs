// Stand-in for Xamarin.Forms.GoogleMaps: the icon of a pin, an image bundled with the app or the
// default marker in a colour.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName, Color color)
        {
            BundleName = bundleName;
            Color = color;
        }

        /// <summary>The bundled image's name, null for the default marker.</summary>
        public string BundleName { get; }

        public Color Color { get; }

        public override string ToString() => BundleName ?? $"marker {Color}";
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName, Color.Default);

        public static BitmapDescriptor DefaultMarker(Color color) => new BitmapDescriptor(null, color);
    }
}
