/*
 * Drives the bike list view models directly against the test backend and the simulated locks.
 * LogIn gives a User stored in the phone's folder, logged in through the backend unless no mail is
 * given. AtStation and Mine build the station list or the rider's own list and await OnAppearing,
 * so the bikes are loaded before the test reads them. Press runs one of a LockIt bike's two
 * request options and returns the type name of the handler that follows, which names the bike's
 * state. The lock service and the view service are shared by every list a test builds, so alerts
 * and pages pile up in one place.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model.Connector;
using NORTENIX.Model.State;
using NORTENIX.Model.Station;
using NORTENIX.Model.User;
using NORTENIX.Model.User.Account;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.BLE;
using NORTENIX.Services.BluetoothLock.Crypto;
using NORTENIX.Services.Geolocation;
using Permissions = NORTENIX.Services.Permissions.Essentials.Permissions;
using NORTENIX.Settings;
using NORTENIX.Tests.BluetoothLock;
using NORTENIX.Tests.Connector;
using NORTENIX.Tests.Model;
using NORTENIX.View;
using NORTENIX.ViewModel.Bikes;
using NORTENIX.ViewModel.Bikes.Bike;
using NORTENIX.ViewModel.BikesAtStation;
using NORTENIX.ViewModel.MiniSurvey;
using NORTENIX.ViewModel.MyBikes;
using Xunit;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// A rider's bikes from reserving to returning, driven the way the bike lists' cells drive
    /// them, against CopriServer and the simulated locks.
    /// </summary>
    [Collection("CopriServer")]
    public class BikeLifecycleTests
    {
        /// <summary>
        /// Records the alerts and the pages opened, and answers questions through its Answer
        /// delegate.
        /// </summary>
        private readonly TestViewService view = new TestViewService();
        private readonly Phone phone = new Phone();
        /// <summary>
        /// The same lock service is passed to both lists, so a lock found from one list is known to
        /// the other.
        /// </summary>
        private readonly ILocksService locks;

        public BikeLifecycleTests()
        {
            // A two-second timeout keeps each lock search short when a lock is out of reach.
            locks = new LockItByScanServicePolling(new Cipher(), SimulatedLocks.NewBluetooth(), () => Task.FromResult(false), () => false) { TimeOut = new TimeOutProvider(TimeSpan.FromSeconds(2)) };
        }

        /// <summary>
        /// Passing null for the mail leaves the user logged out.
        /// </summary>
        private async Task<User> LogIn(string mail = Backend.Mail, string password = Backend.Password)
        {
            var user = new User(new Store(phone.Folder), null, "test-device");
            if (mail != null)
                user.Login(await Backend.Connect().Command.DoLogin(mail, password, "test-device"));
            return user;
        }

        /// <summary>
        /// mainThreadPost runs the delegate at once on the calling thread, so updates the model
        /// posts to the main thread happen without a UI loop.
        /// </summary>
        private async Task<BikesViewModel> AtStation(User user, string station)
        {
            var list = new BikesAtStationPageViewModel(activeUser: user, permissionsService: new Permissions(), bluetoothService: SimulatedLocks.NewBluetooth(), devicePlatform: "Test",
                selectedStation: new Station(station, null, null), getIsConnected: () => true, getConnector: isConnected => Backend.Connect(user.SessionCookie, isConnected),
                locationServices: new SimulatedGeolocationService(phone), bikeListServices: locks, polling: new PollingParameters(TimeSpan.FromMinutes(1), false),
                externalBrowserOpenUrl: url => { }, mainThreadPost: (d, o) => d(o), smartDevice: phone, viewService: view);
            await list.OnAppearing();
            return list;
        }

        private async Task<BikesViewModel> Mine(User user)
        {
            var list = new MyBikesPageViewModel(user, new Permissions(), SimulatedLocks.NewBluetooth(), "Test", () => true, isConnected => Backend.Connect(user.SessionCookie, isConnected),
                new SimulatedGeolocationService(phone), locks, new StationDictionary(), new PollingParameters(TimeSpan.FromMinutes(1), false), (d, o) => d(o), phone, view, url => { });
            await list.OnAppearing();
            return list;
        }

        /// <summary>
        /// Option 2 is the lock button and option 1 the other button; for example, pressing option
        /// 1 on a free Bluetooth bike leaves the ReservedDisconnected handler.
        /// </summary>
        private static async Task<string> Press(LockItBikeViewModel bike, bool lockitButton)
        {
            await bike.RunAsync(handler => lockitButton ? handler.HandleRequestOption2() : handler.HandleRequestOption1());
            return bike.RequestHandler.GetType().Name;
        }

        [Fact]
        public async Task LoggedOutNoButtonIsShown()
        {
            var list = await AtStation(await LogIn(null), "1");

            Assert.Contains(list, x => x.Id == "1001");
            Assert.All(list, bike => Assert.False(bike.IsButtonVisible));
        }

        [Fact]
        public async Task ABluetoothBikeIsReservedBookedClosedOpenedAndReturned()
        {
            var user = await LogIn();
            var bike = (LockItBikeViewModel)(await AtStation(user, "1")).Single(x => x.Id == "1001");
            // A free Bluetooth bike starts in the Disposable state with no lock connected.
            Assert.Equal("DisposableDisconnected", bike.RequestHandler.GetType().Name);

            Assert.Equal("ReservedDisconnected", await Press(bike, false));
            Assert.Single(await Mine(user));
            // Searching for the lock after the reservation books the bike and opens the lock.
            Assert.Equal("BookedOpen", await Press(bike, true));
            Assert.Equal(InUseStateEnum.Booked, bike.Bike.State.Value);
            Assert.Equal("BookedClosed", await Press(bike, true));
            Assert.Equal("BookedOpen", await Press(bike, true));
            Assert.Equal("BookedClosed", await Press(bike, true));
            // Returning a closed bike makes it free again and leaves the lock disconnected.
            Assert.Equal("DisposableDisconnected", await Press(bike, false));

            Assert.DoesNotContain(view.Alerts, x => x.Contains("Fehler"));
            // The return is expected to open a feedback page and the mini survey.
            Assert.Contains(view.Pages, x => x.ToString().StartsWith("Feedback Einsparung"));
            Assert.Contains(ViewTypes.MiniSurvey, view.Pages.OfType<ViewTypes>());
            Assert.Empty(await Mine(user));

            // The survey is loaded from the backend, its first question is answered with the first
            // choice, and it is sent. The test waits until the modal page is closed. The backend
            // then has no questions left, which shows the answers arrived.
            var survey = new MiniSurveyViewModel((await Backend.Connect(user.SessionCookie).Query.GetMiniSurveyAsync()).Response, isConnected => Backend.Connect(user.SessionCookie, isConnected), () => true, view);
            survey.Questions[0].Answer = survey.Questions[0].PossibleAnswers.First();
            survey.OnOk.Execute(null);
            await Eventually.True(() => view.Pages.Contains("PopModal"));
            Assert.Empty((await Backend.Connect(user.SessionCookie).Query.GetMiniSurveyAsync()).Response.Questions);
            Assert.DoesNotContain(view.Alerts, x => x.Contains("nicht gesendet"));
        }
    
        [Fact]
        public async Task TheBackendOpensAndClosesTheLockOfABikeFromReservingToReturning()
        {
            var user = await LogIn();
            var bike = (LockItBikeViewModel)(await AtStation(user, "1")).Single(x => x.Id == "1101");

            // Unlike the Bluetooth bike, this bike goes from reserved to ReservedClosed, and it
            // ends in DisposableClosed rather than DisposableDisconnected.
            Assert.Equal("ReservedClosed", await Press(bike, false));
            Assert.Equal("BookedOpen", await Press(bike, true));
            Assert.Equal("BookedClosed", await Press(bike, true));
            Assert.Equal("BookedOpen", await Press(bike, true));
            Assert.Equal("BookedClosed", await Press(bike, true));
            Assert.Equal("DisposableClosed", await Press(bike, false));

            Assert.DoesNotContain(view.Alerts, x => x.Contains("Fehler"));
            Assert.Contains(ViewTypes.MiniSurvey, view.Pages.OfType<ViewTypes>());
        }

        [Fact]
        public async Task AClassicBikeIsReservedWithItsCodeAndCancelled()
        {
            var user = await LogIn();
            var bike = (await AtStation(user, "2")).Single(x => x.Id == "1201");

            // The command runs in the background, so the loop waits until the bike is idle and
            // reserved before reading its texts.
            bike.OnButtonClicked.Execute(null);
            await Task.Run(async () => { while (!bike.IsIdle || bike.Bike.State.Value != InUseStateEnum.Reserved) await Task.Delay(20); });

            Assert.Contains("Code 4711", bike.StateText);
            // While the reservation stands, the button offers to cancel it.
            Assert.Equal(bike.ButtonText, MultilingualResources.AppResources.ActionCancelRequest);
            bike.OnButtonClicked.Execute(null);
            await Task.Run(async () => { while (!bike.IsIdle || bike.Bike.State.Value != InUseStateEnum.Disposable) await Task.Delay(20); });
            Assert.Empty(await Mine(user));
        }

        [Fact]
        public async Task ALockOutOfReachIsSearchedAgainUntilTheRiderCancels()
        {
            var user = await LogIn();
            var bike = (LockItBikeViewModel)(await AtStation(user, "3")).Single(x => x.Id == "1005");
            await Press(bike, false);
            int searches = 0;
            // Every question other than the out-of-reach message is answered yes. For that message
            // the counter makes the first answer yes, a new search (1 < 2), and the second answer
            // no (2 < 2 is false), which cancels.
            view.Answer = message => message != MultilingualResources.AppResources.ErrorFindLockReservedBikeOutOfReachMessage || ++searches < 2;

            // After the rider cancels, the bike stays reserved with no lock connected.
            Assert.Equal("ReservedDisconnected", await Press(bike, true));

            Assert.Equal(2, searches);
            // The reservation can still be cancelled afterwards.
            Assert.Equal("DisposableDisconnected", await Press(bike, false));
        }
    }
}
