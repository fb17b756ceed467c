/*
 * Builds the map and select-station view models with a simulated phone location, simulated
 * Bluetooth locks and a recording view service, then calls OnAppearing and OnDisappearing in the
 * order their pages would. The checks cover pins, toggle colours, navigation and alerts. Each
 * MapSpan the view model moves the map to is collected in spans through the spans.Add delegate.
 * The first test reserves a bike on the backend and releases it in finally, so other tests in the
 * same serial collection see the server unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model;
using NORTENIX.Services.Geolocation;
using NORTENIX.Settings;
using NORTENIX.Tests.BluetoothLock;
using NORTENIX.Tests.Connector;
using NORTENIX.Tests.Model;
using NORTENIX.View;
using NORTENIX.ViewModel.Contact;
using NORTENIX.ViewModel.Map;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xunit;
using static NORTENIX.Tests.Model.AppStart;
using BC = NORTENIX.Model.Bikes.Bike.BC;
using Permissions = NORTENIX.Services.Permissions.Essentials.Permissions;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// The map page and the select-station page, driven as their pages drive them.
    /// </summary>
    [Collection("CopriServer")]
    public class MapTests
    {
        /// <summary>
        /// xUnit creates a new MapTests object for every test, so each test starts with empty Pages
        /// and Alerts and a fresh phone.
        /// </summary>
        private readonly TestViewService view = new TestViewService();
        private readonly Phone phone = new Phone();
        /// <summary>
        /// Filled only through the spans.Add delegate passed to the view models, so it shows how
        /// often the map was moved.
        /// </summary>
        private readonly List<MapSpan> spans = new List<MapSpan>();

        /// <summary>
        /// Every test builds its map the same way, so pins and alerts come from the app and phone
        /// given here.
        /// </summary>
        private MapPageViewModel Map(NortenixApp app)
            => new MapPageViewModel(app, new Permissions(), SimulatedLocks.NewBluetooth(), new SimulatedGeolocationService(phone), spans.Add, view, new NavigationProxy());

        /// <summary>Icon by station of the pins shown.</summary>
        private static Dictionary<string, string> Icons(IEnumerable<Pin> pins)
            => pins.Where(x => x.IsVisible).ToDictionary(x => x.Tag.ToString(), x => x.Icon.BundleName);

        [Fact]
        public async Task PinsAreColouredByBikesAndTheCityToggleShowsCityStations()
        {
            var app = Start(phone);
            // The login runs on a connector without a session. UpdateConnector then makes the app
            // use the logged-in session for its queries.
            app.ActiveUser.Login(await Backend.Connect().Command.DoLogin(Backend.Mail, Backend.Password, phone.Identifier));
            app.UpdateConnector();
            // A second connector carrying the session cookie makes the reservation that the map
            // should later reflect.
            var connector = Backend.Connect(app.ActiveUser.SessionCookie);
            var bike = await Backend.GetBike<BC.IBikeInfoMutable>(connector, "1201");
            // The reservation is made before the map appears, so the first pin load already
            // includes it.
            await connector.Command.DoReserve(bike);
            try
            {
                var map = Map(app);
                await map.OnAppearing();

                // Before the toggle, only stations 1 and 3 are visible, both green. Station 2
                // belongs to the other group.
                Assert.Equal(new Dictionary<string, string> { { "1", "01_Green" }, { "3", "03_Green" } }, Icons(map.Pins));
                Assert.True(map.IsToggleVisible);
                // The first colour belongs to the active side of the toggle and the second to the
                // inactive side. Blue marks the active side.
                Assert.Equal((Color.Blue, Color.Gray), (map.NortenixColor, map.CynotroColor));
                // Appearing moved the map exactly once.
                Assert.Single(spans);

                map.OnToggleNortenixToCynotro.Execute(null);
                // The toggle reloads pins asynchronously, so the test waits until station 2 is
                // present and the page is enabled again.
                await Eventually.True(() => map.Pins.Any(x => x.Tag.ToString() == "2") && map.IsMapPageEnabled);
                await map.OnDisappearing();

                // The reserved bike makes its station light blue.
                Assert.Equal(new Dictionary<string, string> { { "2", "02_LightBlue" }, { "3", "03_Green" } }, Icons(map.Pins));
                Assert.Equal((Color.Gray, Color.Blue), (map.NortenixColor, map.CynotroColor));
                // A second Start on the same phone reads back the filter that the toggle saved,
                // which shows the choice was persisted.
                Assert.Equal(FilterState.On, Start(phone).GroupFilterMapPage.First(x => x.Key == "300103").Value);
                Assert.Empty(view.Alerts);
            }
            finally
            {
                // Runs even when an assertion fails, so the bike is free again and the session is
                // closed for later tests.
                await connector.Command.DoCancelReservation(bike);
                await connector.Command.DoLogout();
            }
        }

        [Fact]
        public async Task ATappedStationIsSelectedAndItsBikesOpen()
        {
            var app = Start(phone);
            var map = Map(app);
            await map.OnAppearing();
            await map.OnDisappearing();

            var click = new PinClickedEventArgs(map.Pins.First(x => x.Tag.ToString() == "3"));
            map.PinClickedCommand.Execute(click);

            // The view model marks the tap as handled, so it is consumed by the view model.
            Assert.True(click.Handled);
            Assert.Equal("3", app.SelectedStation.Id);
            // The bikes page is recorded as a ViewTypes value, which TestViewService stores for
            // both PushModalAsync and PushAsync.
            Assert.Equal(new object[] { ViewTypes.BikesAtStation }, view.Pages);
        }

        [Fact]
        public async Task ThePinsAreUpdatedWhileTheMapIsShown()
        {
            var app = Start(phone);
            // Polling every 100 ms is switched on, so updates come often enough to count within
            // the test.
            app.Polling = new PollingParameters(TimeSpan.FromMilliseconds(100), true);
            var map = Map(app);
            int updates = 0;
            // Each StatusInfoText change counts as one update. Interlocked is used because the
            // handler may run on a polling thread.
            map.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(map.StatusInfoText)) Interlocked.Increment(ref updates); };

            await map.OnAppearing();
            int shown = updates;
            // Four further updates after appearing show that polling kept running while the map
            // was shown.
            await Eventually.True(() => updates >= shown + 4);
            await map.OnDisappearing();
            int stopped = updates;
            // The delay spans three polling periods, so an unchanged count proves that polling
            // stopped with OnDisappearing.
            await Task.Delay(300);

            Assert.Equal(stopped, updates);
        }

        [Fact]
        public async Task TheSelectStationPageSelectsAStationForTheContactPage()
        {
            var app = Start(phone);
            // Takes the same arguments as the map view model, so the pins load from the same app
            // and phone.
            var select = new SelectStationPageViewModel(app, new Permissions(), SimulatedLocks.NewBluetooth(), new SimulatedGeolocationService(phone), spans.Add, view, new NavigationProxy());
            await select.OnAppearing();

            Assert.Equal(new Dictionary<string, string> { { "1", "01_Green" }, { "3", "03_Green" } }, Icons(select.Pins));

            select.PinClickedCommand.Execute(new PinClickedEventArgs(select.Pins.First(x => x.Tag.ToString() == "1")));

            Assert.Equal("Am Marktplatz", app.SelectedStation.StationName);
            // The contact page is opened by route string through ShowPage, not by a modal push.
            Assert.Equal(new object[] { "//ContactPage" }, view.Pages);
            Assert.Empty(view.Alerts);
        }
    }
}
