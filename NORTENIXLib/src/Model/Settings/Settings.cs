using System;
using Serilog.Events;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.Geolocation;
using NORTENIX.Settings;
using NORTENIX.ViewModel.Map;
using NORTENIX.ViewModel.Settings;
using Xamarin.Forms.GoogleMaps;

namespace NORTENIX.Model.Settings
{
    /// <summary>
    /// The app's settings as read at start; each one not given gets its default.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// The backend the app talks to unless another one is set.
        /// </summary>
        private const string DEFAULTCOPRIHOSTURI = "https://localhost/APIjsonserver";

        /// <summary>
        /// How long the backend's answers are taken from the cache.
        /// </summary>
        private static TimeSpan DefaultExpiresAfter => TimeSpan.FromSeconds(1);

        /// <summary>
        /// How long connecting to a lock may take.
        /// </summary>
        private static TimeSpan DefaultConnectTimeout => TimeSpan.FromSeconds(5);

        public static Type DefaultLocationService => typeof(LastKnownGeolocationService);

        /// <summary>
        /// The map's home area.
        /// </summary>
        private static MapSpan DefaultMapSpan => MapSpan.FromCenterAndRadius(new Position(47.995865, 7.815086), Distance.FromKilometers(2.9));

        public Settings(
            IGroupFilterSettings groupFilterSettings = null,
            IGroupFilterMapPage groupFilterMapPage = null,
            Uri activeUri = null,
            PollingParameters pollingParameters = null,
            LogEventLevel? minimumLogEventLevel = null,
            bool? isReportLevelVerbose = null,
            TimeSpan? expiresAfter = null,
            string activeLockService = null,
            TimeSpan? connectTimeout = null,
            string activeGeolocationService = null,
            bool? centerMapToCurrentLocation = null,
            MapSpan mapSpan = null,
            bool? logToExternalFolder = null,
            bool? isSiteCachingOn = null,
            string activeTheme = null)
        {
            GroupFilterSettings = groupFilterSettings ?? GroupFilterHelper.GetSettingsFilterDefaults;
            GroupFilterMapPage = groupFilterMapPage ?? GroupFilterHelper.GetMapPageFilterDefaults;
            ActiveUri = activeUri ?? new Uri(DEFAULTCOPRIHOSTURI);
            PollingParameters = pollingParameters ?? PollingParameters.Default;
            MinimumLogEventLevel = minimumLogEventLevel ?? LogEventLevel.Error;
            IsReportLevelVerbose = isReportLevelVerbose ?? false;
            ExpiresAfter = expiresAfter ?? DefaultExpiresAfter;
            ActiveLockService = activeLockService ?? LocksServicesContainerMutable.DefaultLocksservice;
            ConnectTimeout = connectTimeout ?? DefaultConnectTimeout;
            ActiveGeolocationService = activeGeolocationService ?? DefaultLocationService.FullName;
            CenterMapToCurrentLocation = centerMapToCurrentLocation ?? true;
            MapSpan = mapSpan ?? DefaultMapSpan;
            LogToExternalFolder = logToExternalFolder ?? false;
            IsSiteCachingOn = isSiteCachingOn ?? true;
            ActiveTheme = activeTheme ?? typeof(Themes.Cynotro).FullName;
        }

        public IGroupFilterSettings GroupFilterSettings { get; }

        public IGroupFilterMapPage GroupFilterMapPage { get; }

        public Uri ActiveUri { get; }

        public PollingParameters PollingParameters { get; }

        public LogEventLevel MinimumLogEventLevel { get; }

        public bool IsReportLevelVerbose { get; }

        public TimeSpan ExpiresAfter { get; }

        /// <summary>
        /// Full name of the type of the lock service.
        /// </summary>
        public string ActiveLockService { get; }

        public TimeSpan ConnectTimeout { get; }

        /// <summary>
        /// Full name of the type of the geolocation service.
        /// </summary>
        public string ActiveGeolocationService { get; }

        public bool CenterMapToCurrentLocation { get; }

        public MapSpan MapSpan { get; }

        public bool LogToExternalFolder { get; }

        public bool IsSiteCachingOn { get; }

        /// <summary>
        /// Full name of the type of the theme.
        /// </summary>
        public string ActiveTheme { get; }
    }
}
