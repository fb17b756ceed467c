using Plugin.BLE.Abstractions.Contracts;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.Model;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.View;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Permissions = NORTENIX.Services.Permissions;

namespace NORTENIX.ViewModel.Map
{
    /// <summary>
    /// Shows the stations of the groups switched on as map pins coloured by bike state, with the
    /// buttons that switch between cargo and city bikes. A tap on a pin opens the bikes at that
    /// station. While the page is shown, the pins are updated every polling period.
    /// </summary>
    public class MapPageViewModel : INotifyPropertyChanged
    {
        private const string CARGOGROUP = "300101";
        private const string CITYGROUP = "300103";

        private string actionText;
        private bool isRunning;
        private bool isMapPageEnabled;
        private bool? isConnected;
        private Exception exception;

        /// <summary>
        /// Polling and the toggle buttons update the pins one after the other.
        /// </summary>
        private readonly SemaphoreSlim updateLock = new SemaphoreSlim(1);
        private CancellationTokenSource pollingCancellation;
        private Task polling;

        public event PropertyChangedEventHandler PropertyChanged;

        private NortenixApp NortenixApp { get; }
        private Permissions.ILocationPermission PermissionsService { get; }
        private NORTENIX.Services.Geolocation.IGeolocation GeolocationService { get; }
        private Action<MapSpan> MoveToRegionDelegate { get; }
        private IViewService ViewService { get; }

        /// <summary>
        /// The map needs neither the Bluetooth service nor the navigation; the page passes them as
        /// it does to the select-station page.
        /// </summary>
        public MapPageViewModel(NortenixApp nortenixApp,
                                Permissions.ILocationPermission permissionsService,
                                IBluetoothLE bluetoothService,
                                NORTENIX.Services.Geolocation.IGeolocation geolocationService,
                                Action<MapSpan> moveToRegionDelegate,
                                IViewService viewService,
                                INavigation navigation)
        {
            NortenixApp = nortenixApp ?? throw new ArgumentException("Can not instantiate map page view model- object. No nortenix app object available.");
            PermissionsService = permissionsService ?? throw new ArgumentException("Can not instantiate map page view model- object. Permissions service object must never be null.");
            GeolocationService = geolocationService ?? throw new ArgumentException("Can not instantiate map page view model- object. Geolocation service object must never be null.");
            MoveToRegionDelegate = moveToRegionDelegate ?? throw new ArgumentException("Can not instantiate map page view model- object. No move delegate available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate map page view model- object. No view available.");
        }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public Command<PinClickedEventArgs> PinClickedCommand => new Command<PinClickedEventArgs>(async (args) =>
        {
            // Tag holds the station id. Marking the click handled makes the map skip its default
            // pin handling; it must be set before the first await.
            args.Handled = true;
            await OnStationClicked(args.Pin.Tag.ToString());
        });

        /// <summary>
        /// Shows the cargo bikes instead of the city bikes.
        /// </summary>
        public ICommand OnToggleCynotroToNortenix => new Command(async () => await ShowGroup(CARGOGROUP, CITYGROUP));

        /// <summary>
        /// Shows the city bikes instead of the cargo bikes.
        /// </summary>
        public ICommand OnToggleNortenixToCynotro => new Command(async () => await ShowGroup(CITYGROUP, CARGOGROUP));

        /// <summary>
        /// The toggle is offered only if the rider may see both cargo and city bikes.
        /// </summary>
        public bool IsToggleVisible
        {
            get
            {
                var groups = NortenixApp.FilterGroupSetting.DoFilter(NortenixApp.ActiveUser.DoFilter(null));
                return groups == null || (groups.Contains(CARGOGROUP) && groups.Contains(CITYGROUP));
            }
        }

        public Color NortenixColor => GetGroupColor(CARGOGROUP);

        public Color CynotroColor => GetGroupColor(CITYGROUP);

        /// <summary>
        /// Blue while the map shows the group, gray otherwise.
        /// </summary>
        private Color GetGroupColor(string group) => NortenixApp.GroupFilterMapPage.DoFilter(new[] { group }).Contains(group) ? Color.Blue : Color.Gray;

        public bool IsMapPageEnabled
        {
            get => isMapPageEnabled;
            private set
            {
                if (isMapPageEnabled == value)
                    return;

                isMapPageEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMapPageEnabled)));
            }
        }

        public bool IsRunning
        {
            get => isRunning;
            private set
            {
                if (isRunning == value)
                    return;

                isRunning = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));
            }
        }

        /// <summary>
        /// Priority is exception text first, then the offline notice, then the current action text.
        /// </summary>
        public string StatusInfoText
        {
            get
            {
                if (Exception != null)
                    return ViewModelHelper.GetShortErrorInfoText(Exception, NortenixApp.IsReportLevelVerbose);

                if (!IsConnected)
                    return AppResources.ActivityTextConnectionStateOffline;

                return ActionText ?? string.Empty;
            }
        }

        private Exception Exception
        {
            get => exception;
            set { var oldValue = StatusInfoText; exception = value; RaiseIfChanged(oldValue); }
        }

        private string ActionText
        {
            get => actionText;
            set { var oldValue = StatusInfoText; actionText = value; RaiseIfChanged(oldValue); }
        }

        private bool IsConnected
        {
            // An unset state counts as offline.
            get => isConnected ?? false;
            set { var oldValue = StatusInfoText; isConnected = value; RaiseIfChanged(oldValue); }
        }

        private void RaiseIfChanged(string oldStatusInfoText)
        {
            if (oldStatusInfoText != StatusInfoText)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusInfoText)));
        }

        /// <summary>
        /// Centres the map on the rider if so set, loads the pins and starts polling.
        /// </summary>
        public async Task OnAppearing()
        {
            try
            {
                IsRunning = true;
                await MoveToCurrentLocation();

                // Without the toggle the rider may see one group at most: the map shows that one.
                var groups = NortenixApp.FilterGroupSetting.DoFilter(NortenixApp.ActiveUser.DoFilter(null));
                if (!IsToggleVisible && groups.Contains(CITYGROUP))
                    SetMapPageFilter(CITYGROUP, CARGOGROUP);
                else if (!IsToggleVisible && groups.Contains(CARGOGROUP))
                    SetMapPageFilter(CARGOGROUP, CITYGROUP);

                await UpdatePins();
                IsRunning = false;
                IsMapPageEnabled = true;
                StartPolling();
            }
            catch (Exception e)
            {
                Log.ForContext<MapPageViewModel>().Error("An error occurred opening map page. {Exception}", e);
                IsRunning = false;
                IsMapPageEnabled = true;
                await ViewService.DisplayAlert("Fehler", "Beim Anzeigen der Karte ist ein Fehler aufgetreten.\r\n" + e.Message, AppResources.MessageAnswerOk);
            }
        }

        /// <summary>
        /// Stops polling; returns when a running update is done.
        /// </summary>
        public async Task OnDisappearing()
        {
            if (pollingCancellation == null)
                return;

            pollingCancellation.Cancel();
            await polling;
            pollingCancellation.Dispose();
            pollingCancellation = null;
        }

        public static void MoveAndScale(Action<MapSpan> moveToRegionDelegate, MapSpan mapSpan)
        {
            moveToRegionDelegate(mapSpan);
        }

        /// <summary>
        /// Selects the station and opens the bikes at it. An id not among the stations gets a
        /// placeholder station, as on the select-station page.
        /// </summary>
        public async Task OnStationClicked(string selectedStationId)
        {
            try
            {
                Log.ForContext<MapPageViewModel>().Information("User taped station {StationId}.", selectedStationId);
                IsMapPageEnabled = false;

                NortenixApp.SelectedStation = NortenixApp.Stations.FirstOrDefault(x => x.Id == selectedStationId) ??
                            new NORTENIX.Model.Station.Station(selectedStationId, new List<string>(), null);

                await ViewService.PushAsync(ViewTypes.BikesAtStation);
            }
            catch (Exception e)
            {
                Log.ForContext<MapPageViewModel>().Error("Fehler beim Öffnen der Ansicht \"Fahrräder an Station\" aufgetreten. {Exception}", e);
                await ViewService.DisplayAlert("Fehler", "Fehler beim Öffnen der Ansicht \"Fahrräder an Station\" aufgetreten. " + e.Message, AppResources.MessageAnswerOk);
            }
            finally
            {
                IsMapPageEnabled = true;
            }
        }

        private async Task MoveToCurrentLocation()
        {
            if (!NortenixApp.CenterMapToCurrentLocation)
                return;

            try
            {
                // A simulated location needs no permission. Without permission the map keeps the
                // region the page moved it to.
                ActionText = AppResources.ActivityTextRequestingLocationPermissions;
                if (!GeolocationService.IsSimulation
                    && await PermissionsService.CheckStatusAsync() != Permissions.Status.Granted
                    && await PermissionsService.RequestAsync() != Permissions.Status.Granted)
                {
                    return;
                }

                ActionText = AppResources.ActivityTextCenterMap;
                var location = await GeolocationService.GetAsync();
                NortenixApp.UserMapSpan = MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromKilometers(1.0));
                MoveAndScale(MoveToRegionDelegate, NortenixApp.ActiveMapSpan);
            }
            catch (Exception e)
            {
                Log.ForContext<MapPageViewModel>().Error("Getting location failed. {Exception}", e);
            }
            finally
            {
                ActionText = string.Empty;
            }
        }

        /// <summary>
        /// Switches the map page filter to show one group and hide the other, saves it, and
        /// updates the connector and the pins.
        /// </summary>
        private async Task ShowGroup(string shownGroup, string hiddenGroup)
        {
            try
            {
                IsMapPageEnabled = false;
                SetMapPageFilter(shownGroup, hiddenGroup);
                await UpdatePins();
            }
            catch (Exception e)
            {
                Log.ForContext<MapPageViewModel>().Error("Switching map page filter failed. {Exception}", e);
                await ViewService.DisplayAlert(AppResources.MessageWaring, string.Format(AppResources.MessageMapPageErrorSwitch, e.Message), AppResources.MessageAnswerOk);
            }
            finally
            {
                IsMapPageEnabled = true;
            }
        }

        private void SetMapPageFilter(string shownGroup, string hiddenGroup)
        {
            var filter = NortenixApp.GroupFilterMapPage.ToDictionary(x => x.Key, x => x.Value);
            filter[shownGroup] = FilterState.On;
            filter[hiddenGroup] = FilterState.Off;
            NortenixApp.GroupFilterMapPage = new GroupFilterMapPage(filter);
            NortenixApp.Save();
            NortenixApp.UpdateConnector();

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NortenixColor)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CynotroColor)));
        }

        /// <summary>
        /// Loads stations and bikes, rebuilds the pins when the stations changed and colours them.
        /// </summary>
        private async Task UpdatePins()
        {
            await updateLock.WaitAsync();
            try
            {
                ActionText = AppResources.ActivityTextMapLoadingStationsAndBikes;
                IsConnected = NortenixApp.GetIsConnected();
                var resultStationsAndBikes = await NortenixApp.GetConnector(IsConnected).Query.GetBikesAndStationsAsync();
                var stations = resultStationsAndBikes.Response.StationsAll;
                NortenixApp.Stations = stations;
                NortenixApp.ResourceUrls = resultStationsAndBikes.GeneralData.ResourceUrls;

                var stationPins = new StationPins(Pins);
                if (!new HashSet<string>(stations.Select(x => x.Id)).SetEquals(Pins.Select(x => x.Tag.ToString())))
                {
                    Pins.Clear();
                    stationPins.InitializePins(stations);
                }

                // The backend no longer knows the session: the rider is logged out here too.
                if (resultStationsAndBikes.Exception is AuthcookieNotDefinedException && NortenixApp.ActiveUser.IsLoggedIn)
                {
                    Log.ForContext<MapPageViewModel>().Error("COPRI auth cookie is not defined. {Exception}", resultStationsAndBikes.Exception);
                    NortenixApp.ActiveUser.Logout();
                    NortenixApp.UpdateConnector();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsToggleVisible)));
                    await ViewService.DisplayAlert(AppResources.MessageWaring, AppResources.MessageMapPageErrorAuthcookieUndefined, AppResources.MessageAnswerOk);
                }

                stationPins.UpdatePinsColor(StationPins.GetStationColors(Pins.Select(x => x.Tag.ToString()).ToList(), resultStationsAndBikes.Response.Bikes));
                Exception = resultStationsAndBikes.Exception;
            }
            finally
            {
                ActionText = string.Empty;
                updateLock.Release();
            }
        }

        private void StartPolling()
        {
            if (!NortenixApp.Polling.IsActivated || pollingCancellation != null)
                return;

            pollingCancellation = new CancellationTokenSource();
            polling = Poll(NortenixApp.Polling.Period, pollingCancellation.Token);
        }

        private async Task Poll(TimeSpan period, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(period, cancellationToken);
                    await UpdatePins();
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    Log.ForContext<MapPageViewModel>().Error("Updating map pins failed. {Exception}", e);
                    Exception = e;
                }
            }
        }
    }
}
