// Stand-in for Xamarin.Forms.GoogleMaps: a pin on the map, with its label, icon and the app's tag.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class Pin : BindableObject
    {
        private Position position;
        private string label;
        private object tag;
        private bool isVisible = true;
        private BitmapDescriptor icon;
        private PinType type = PinType.Place;

        public Position Position
        {
            get => position;
            set { position = value; OnPropertyChanged(); }
        }

        public string Label
        {
            get => label;
            set { label = value; OnPropertyChanged(); }
        }

        /// <summary>Whatever the app keeps with the pin.</summary>
        public object Tag
        {
            get => tag;
            set { tag = value; OnPropertyChanged(); }
        }

        public bool IsVisible
        {
            get => isVisible;
            set { isVisible = value; OnPropertyChanged(); }
        }

        public BitmapDescriptor Icon
        {
            get => icon;
            set { icon = value; OnPropertyChanged(); }
        }

        public PinType Type
        {
            get => type;
            set { type = value; OnPropertyChanged(); }
        }
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    /// <summary>A click on a pin; Handled keeps the map from its own reaction to it.</summary>
    public sealed class PinClickedEventArgs : System.EventArgs
    {
        public PinClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }

        public bool Handled { get; set; }
    }
}
