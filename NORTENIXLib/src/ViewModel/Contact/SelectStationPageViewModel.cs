/*
 * Drives a map page where the user picks a station: one pin per station, pins colored from the
 * bikes data, and a pin tap stores the chosen station on the app object and navigates to the
 * contact page. OnAppearing runs the main sequence. On first show, when there are no pins yet, it
 * handles location permission and centers the map. It then queries stations and bikes through the
 * connector, rebuilds the pins if needed, reacts to version and authentication problems, and
 * recolors the pins. Progress is reported through one bindable StatusInfoText, built from the last
 * exception, the connection state and the current action text.
 */
using MonkeyCache.FileStore;
using Plugin.BLE.Abstractions.Contracts;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORTENIX.Model;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Bike.BC;
using NORTENIX.Model.Services.CopriApi;
using NORTENIX.Model.User;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository;
using NORTENIX.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Permissions = NORTENIX.Services.Permissions;

namespace NORTENIX.ViewModel.Contact
{
    public class SelectStationPageViewModel : INotifyPropertyChanged
    {
        // running state
        string actionText;
        bool isRunning;
        /// <summary>
        /// Null until first set; the IsConnected getter reads null as false.
        /// </summary>
        bool? isConnected;

        /// <summary>
        /// Exception carried by the last stations-and-bikes query result. It takes priority in
        /// StatusInfoText.
        /// </summary>
        private System.Exception m_oException;

        private INavigation m_oNavigation;
        private ObservableCollection<Pin> pins;
        /// <summary>
        /// Supplied by the view and passed to MoveAndScale to reposition the map.
        /// </summary>
        private Action<MapSpan> m_oMoveToRegionDelegate;

        public event PropertyChangedEventHandler PropertyChanged;
        private INortenixApp NortenixApp { get; }
        private IViewService ViewService { get; }

        private Permissions.ILocationPermission PermissionsService { get; }

        private IBluetoothLE BluetoothService { get; set; }

        /// <summary>
        /// Created lazily on first read, so it is never null unless null is assigned explicitly.
        /// The setter replaces the collection without raising PropertyChanged.
        /// </summary>
        public ObservableCollection<Pin> Pins
        {
            get
            {
                if (pins == null)
                {
                    pins = new ObservableCollection<Pin>();
                }
                return pins;
            }
            set
            {
                pins = value;
            }
        }

        private NORTENIX.Services.Geolocation.IGeolocation GeolocationService { get; }

        private bool isMapPageEnabled;

        /// <summary>
        /// Set to false while a station tap is being handled. Set back to true at the end of
        /// OnAppearing on every path that finishes, including failures.
        /// </summary>
        public bool IsMapPageEnabled
        {
            get
            {
                return isMapPageEnabled;
            }
            private set
            {
                if (isMapPageEnabled == value)
                    return;

                isMapPageEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMapPageEnabled)));
            }
        }

        /// <summary>
        /// Throws ArgumentException if any dependency is null. It then reads the initial connection
        /// state so StatusInfoText is meaningful before OnAppearing runs.
        /// </summary>
        public SelectStationPageViewModel(INortenixApp nortenixApp,
                                    Permissions.ILocationPermission permissionsService,
                                    IBluetoothLE bluetoothService,
                                    NORTENIX.Services.Geolocation.IGeolocation geolocationService,
                                    Action<MapSpan> moveToRegionDelegate,
                                    IViewService viewService,
                                    INavigation navigation)
        {
            this.NortenixApp = nortenixApp ?? throw new ArgumentException("Can not instantiate map page view model- object. No nortenix app object available.");
            this.PermissionsService = permissionsService ?? throw new System.ArgumentException("Can not instantiate SelectStationPageViewModel. Permissions service object must never be null.");
            this.BluetoothService = bluetoothService ?? throw new System.ArgumentException("Can not instantiate SelectStationPageViewModel. Bluetooth service object must never be null.");
            this.GeolocationService = geolocationService ?? throw new System.ArgumentException("Can not instantiate SelectStationPageViewModel. Geolocation service object must never be null.");
            this.m_oMoveToRegionDelegate = moveToRegionDelegate ?? throw new System.ArgumentException("Can not instantiate map page view model- object. No move delegate available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate map page view model- object. No view available.");
            m_oNavigation = navigation ?? throw new ArgumentException("Can not instantiate map page view model- object. No navigation service available.");

            IsConnected = NortenixApp.GetIsConnected();
        }

        public Command<PinClickedEventArgs> PinClickedCommand
        {
            get
            {
                // A new command is created on each read. The pin's Tag is expected to hold the
                // station id as a string. Setting Handled marks the click as processed for the map
                // control.
                return new Command<PinClickedEventArgs>((args) =>
                {
                    OnStationClicked(args.Pin.Tag.ToString());
                    args.Handled = true;
                });
            }
        }

        private void InitializePins(NORTENIX.Model.Station.StationDictionary stations)
        {
            // A StationPins helper is wrapped around the current Pins collection on each call, so
            // it modifies the same collection the view is bound to.
            new NORTENIX.ViewModel.Map.StationPins(Pins).InitializePins(stations);
        }

        private void UpdatePinsColor(IList<Color> stationsColorList)
        {
            new NORTENIX.ViewModel.Map.StationPins(Pins).UpdatePinsColor(stationsColorList);
        }

        public async Task OnAppearing()
        {
            try
            {
                IsRunning = true;

                Log.ForContext<SelectStationPageViewModel>().Information("Current UI language is " + Thread.CurrentThread.CurrentUICulture.Name + ".");

                // Map centering and the permission dialog happen only while no pins exist, that is
                // on first show or after the pins were cleared.
                if (Pins.Count <= 0)
                {
                    //
                    //  Center map to actual geoposition
                    //
                    ActionText = AppResources.ActivityTextRequestingLocationPermissions;
                    var l_oStatus = await PermissionsService.CheckStatusAsync();

                    //
                    //  Request logical access
                    //
                    if (NortenixApp.CenterMapToCurrentLocation
                            && !GeolocationService.IsSimulation
                            && l_oStatus != Permissions.Status.Granted)
                    {
                        var l_oRequestResult = await PermissionsService.RequestAsync();

                        if (l_oRequestResult != Permissions.Status.Granted)
                        {
                            var l_oDialogResult = await ViewService.DisplayAlert(AppResources.MessageTitleHint,
                                                                        AppResources.MessageCenterMapLocationPermissionOpenDialog,
                                                                        AppResources.MessageAnswerYes,
                                                                        AppResources.MessageAnswerNo);
                            // If the user chooses to open the settings, the method returns here
                            // without loading stations. If the user declines, execution continues
                            // and centering falls back to the fixed position when no location can
                            // be obtained.
                            if (l_oDialogResult)
                            {
                                PermissionsService.OpenAppSettings();
                                ActionText = "";
                                IsRunning = false;
                                IsMapPageEnabled = true;
                                return;
                            }
                        }
                    }

                    ActionText = AppResources.ActivityTextCenterMap;

                    Location currentLocation = null;
                    // A failed location lookup is only logged. currentLocation stays null, and
                    // MoveAndScale then uses its fixed default region.
                    try
                    {
                        currentLocation = NortenixApp.CenterMapToCurrentLocation ? await GeolocationService.GetAsync() : null;
                    }
                    catch (Exception exception)
                    {
                        Log.ForContext<SelectStationPageViewModel>().Error("Getting location failed. {Exception}", exception);
                    }
                    MoveAndScale(m_oMoveToRegionDelegate, NortenixApp.Uris.ActiveUri, currentLocation);
                }

                ActionText = AppResources.ActivityTextMapLoadingStationsAndBikes;

                // The connection state is refreshed before choosing the connector, so the query
                // matches the current online or offline state.
                IsConnected = NortenixApp.GetIsConnected();
                Result<StationsAndBikesContainer> resultStationsAndBikes= await NortenixApp.GetConnector(IsConnected).Query.GetBikesAndStationsAsync();
                NortenixApp.Stations = resultStationsAndBikes.Response.StationsAll;
                NortenixApp.ResourceUrls = resultStationsAndBikes.GeneralData.ResourceUrls;

                // Only the count is compared. Example: 10 pins and 12 stations clears and rebuilds
                // the pins, while 12 pins and 12 different stations keeps the existing pins.
                if ((Pins.Count > 0) && (Pins.Count != resultStationsAndBikes.Response.StationsAll.Count))
                    Pins.Clear();

                if (Pins.Count <= 0)
                {
                    Log.ForContext<SelectStationPageViewModel>().Verbose("No pins detected on page.");

                    // Both version checks are independent. A version below the lower bound reports
                    // an outdated backend; a version at or above the upper bound reports an
                    // outdated app. Either way loading continues.
                    if (resultStationsAndBikes.Response.StationsAll.CopriVersion < CopriCallsStatic.UnsupportedVersionLower)
                    {
                        await ViewService.DisplayAlert(AppResources.MessageWaring, string.Format(AppResources.MessageCopriVersionIsOutdated, Info.ContactPageViewModel.GetAppName(NortenixApp.Uris.ActiveUri)), AppResources.MessageAnswerOk);
                        Log.ForContext<SelectStationPageViewModel>().Error($"Outdated version of app detected. Version expected is {resultStationsAndBikes.Response.StationsAll.CopriVersion}.");
                    }

                    if (resultStationsAndBikes.Response.StationsAll.CopriVersion >= CopriCallsStatic.UnsupportedVersionUpper)
                    {
                        await ViewService.DisplayAlert(AppResources.MessageWaring, string.Format(AppResources.MessageAppVersionIsOutdated, Info.ContactPageViewModel.GetAppName(NortenixApp.Uris.ActiveUri)), AppResources.MessageAnswerOk);
                        Log.ForContext<SelectStationPageViewModel>().Error($"Outdated version of app detected. Version expected is {resultStationsAndBikes.Response.StationsAll.CopriVersion}.");
                    }

                    InitializePins(resultStationsAndBikes.Response.StationsAll);
                    Log.ForContext<SelectStationPageViewModel>().Verbose("Update of pins done.");
                }

                // Exact type comparison, so subclasses of this exception do not trigger the
                // logout.
                if (resultStationsAndBikes.Exception?.GetType() == typeof(NORTENIX.Repository.Exception.AuthcookieNotDefinedException))
                {
                    Log.ForContext<SelectStationPageViewModel>().Error("Map page is shown (probable for the first time after startup of app) and COPRI auth cookie is not defined. {@l_oException}", resultStationsAndBikes.Exception);
                    await ViewService.DisplayAlert(AppResources.MessageWaring, AppResources.MessageMapPageErrorAuthcookieUndefined, AppResources.MessageAnswerOk);
                    await NortenixApp.GetConnector(IsConnected).Command.DoLogout();
                    NortenixApp.ActiveUser.Logout();
                }

                Log.ForContext<SelectStationPageViewModel>().Verbose("Starting update pins color...");
                // Station ids are taken in pin order, so the returned color list lines up index by
                // index with Pins.
                var stationsColor = GetStationColors(Pins.Select(x=>x.Tag.ToString()).ToList(), resultStationsAndBikes.Response.Bikes);

                UpdatePinsColor(stationsColor);
                Log.ForContext<SelectStationPageViewModel>().Verbose("Update pins color done.");

                // Storing the query's exception before clearing ActionText lets StatusInfoText
                // show the error instead of the action text.
                Exception = resultStationsAndBikes.Exception;
                ActionText = "";
                IsRunning = false;
                IsMapPageEnabled = true;
            }

            catch (Exception e)
            {
                Log.ForContext<SelectStationPageViewModel>().Error("An error occurred opening select station page.\r\n" + e.Message);
                IsRunning = false;
                await ViewService.DisplayAlert("Fehler", "Beim Anzeigen der Fahrradstandorte- Seite ist ein Fehler aufgetreten.\r\n" + e.Message, "OK");
                IsMapPageEnabled = true;
            }
        }

        /// <summary>
        /// With a location, the map centers on it with a 1 km radius. Without one, it uses a fixed
        /// position with a 2.9 km radius.
        /// </summary>
        public static void MoveAndScale(Action<MapSpan> moveToRegionDelegate, Uri activeUri, Location currentLocation = null)
        {

            if (currentLocation != null)
            {
                moveToRegionDelegate(MapSpan.FromCenterAndRadius(
                    new Position(currentLocation.Latitude, currentLocation.Longitude),
                    Distance.FromKilometers(1.0)));
            }
            else
            {
                moveToRegionDelegate(MapSpan.FromCenterAndRadius(
                    new Position(47.995865, 7.815086),
                    Distance.FromKilometers(2.9)));
            }

        }


        /// <summary>
        /// Disables the map page while navigation is in progress and re-enables it afterwards, on
        /// success and on failure.
        /// </summary>
        public async void OnStationClicked(String selectedStationId)
        {
            try
            {
                Log.ForContext<SelectStationPageViewModel>().Information("User taped station " + selectedStationId + ".");

                IsMapPageEnabled = false;

                // If the id is not among the loaded stations, a placeholder station with that id,
                // an empty list and empty or null details is used, so SelectedStation is never
                // null after this step.
                NortenixApp.SelectedStation = NortenixApp.Stations.FirstOrDefault(x => x.Id == selectedStationId) ?? 
                            new NORTENIX.Model.Station.Station(selectedStationId, new List<string>(), null, "", null);

                await ViewService.ShowPage("//ContactPage");
                IsMapPageEnabled = true;
                ActionText = string.Empty;
            }
            catch (Exception e)
            {
                IsMapPageEnabled = true;
                ActionText = string.Empty;

                Log.ForContext<SelectStationPageViewModel>().Error("Fehler beim Öffnen der Ansicht \"Fahrräder an Station\" aufgetreten. {Exception}", e);
                await ViewService.DisplayAlert("Fehler", "Fehler beim Öffnen der Ansicht \"Fahrräder an Station\" aufgetreten. " + e.Message, "OK");
            }
        }

        private static IList<Color> GetStationColors(IEnumerable<String> stationsId, BikeCollection bikesAll)
        {
            return NORTENIX.ViewModel.Map.StationPins.GetStationColors(stationsId, bikesAll);
        }

        /// <summary>
        /// The setter compares StatusInfoText before and after the change and notifies only if the
        /// visible text actually changed.
        /// </summary>
        public Exception Exception
        {
            get { return m_oException; }
            private set { var oldValue = StatusInfoText;
                m_oException = value;
                if (oldValue != StatusInfoText)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusInfoText)));
            }
        }


        /// <summary>
        /// Private: only this view model sets the progress text. Like Exception and IsConnected, it
        /// notifies StatusInfoText rather than itself.
        /// </summary>
        string ActionText
        {
            get => actionText;
            set { var oldValue = StatusInfoText;
                actionText = value;
                if (oldValue != StatusInfoText)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusInfoText)));
            }
        }
        public bool IsRunning
        {
            get => isRunning;
            // Raises PropertyChanged and logs only on an actual change.
            set
            {
                if (value == isRunning)
                    return;

                Log.ForContext<SelectStationPageViewModel>().Debug($"Switch value of {nameof(isRunning)} to {value}.");
                isRunning = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRunning)));

            }
        }

        bool IsConnected
        {
            // Reads false until a connection state has been assigned.
            get => isConnected ?? false;
            set
            {
                var oldValue = StatusInfoText;
                isConnected = value;
                if (oldValue != StatusInfoText)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusInfoText)));
            }
        }

        public string StatusInfoText
        {
            // Precedence is error, then offline, then action text. Example: an error while offline
            // shows the short error text; online with no error shows ActionText, or an empty
            // string when it is null.
            get
            {
                if (Exception != null)
                    return ViewModelHelper.GetShortErrorInfoText(Exception, NortenixApp.IsReportLevelVerbose);

                if (!IsConnected)
                    return AppResources.ActivityTextConnectionStateOffline;

                return ActionText ?? string.Empty;
            }
        }

    }
}
