/*
 * Builds a map page in code. The map's pins, pin taps and enabled state, a status text and a busy
 * indicator are all bound to a view model. That view model gets the model root, the permission,
 * Bluetooth and active location services, a view service and navigation for this page, and a
 * callback that moves the map. Its asynchronous appearing work is awaited each time the page
 * appears.
 */
using NORTENIX.MultilingualResources;
using NORTENIX.ViewModel.Contact;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Bindings;

namespace NORTENIX.View.Contact
{
    /// <summary>
    /// A map of the stations: the one tapped becomes the station whose operator the contact page
    /// shows.
    /// </summary>
    public class SelectStationPage : ContentPage
    {
        private readonly SelectStationPageViewModel m_oViewModel;

        public SelectStationPage()
        {
            Title = AppResources.MarkingSelectStationPage;
            var map = new Xamarin.Forms.GoogleMaps.Map { IsShowingUser = false, MapType = MapType.Street, VerticalOptions = LayoutOptions.FillAndExpand };
            // The lambda captures the map made on the line above, so the view model can move the
            // visible region without holding the map; the map must exist before this line.
            m_oViewModel = new SelectStationPageViewModel(App.ModelRoot, App.PermissionsService, App.BluetoothService, App.LocationServicesContainer.Active, span => map.MoveToRegion(span), new PageViewService(this), Navigation);
            BindingContext = m_oViewModel;

            // One behavior keeps the map's pins in step with Pins; the other turns a tapped pin
            // into a run of PinClickedCommand.
            var pins = new BindingPinsBehavior();
            pins.SetBinding(BindingPinsBehavior.ValueProperty, nameof(SelectStationPageViewModel.Pins));
            var pinClicked = new PinClickedToCommandBehavior();
            pinClicked.SetBinding(PinClickedToCommandBehavior.CommandProperty, nameof(SelectStationPageViewModel.PinClickedCommand));
            map.Behaviors.Add(pins);
            map.Behaviors.Add(pinClicked);
            map.SetBinding(IsEnabledProperty, nameof(SelectStationPageViewModel.IsMapPageEnabled));

            var status = new Label();
            status.SetBinding(Label.TextProperty, nameof(SelectStationPageViewModel.StatusInfoText));
            var running = new ActivityIndicator();
            running.SetBinding(ActivityIndicator.IsRunningProperty, nameof(SelectStationPageViewModel.IsRunning));
            Content = new StackLayout { Children = { map, status, running } };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The base has already run, so the page is showing while the view model's work is
            // awaited.
            await m_oViewModel.OnAppearing();
        }
    }
}
