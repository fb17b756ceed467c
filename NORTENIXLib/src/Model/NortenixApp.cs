/*
 * Holds the app's runtime state, built from stored settings, and the services it uses: lock,
 * geolocation and theme containers, the active user, the backend connector, map spans, polling and
 * logging. The constructor checks the required dependencies and builds the lock-service set. It
 * picks the active lock service by the last app version and creates the first filtered connector.
 * For themes other than GalleNix it then swaps the Forms resource dictionaries. GetConnector and
 * UpdateConnector replace the shared connector field, Save writes the current values back into a
 * settings dictionary, and Level holds the one switch that the Serilog logger reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Connectivity;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.Logging;
using NORTENIX.Model.Services.CopriApi.ServerUris;
using NORTENIX.Model.Settings;
using NORTENIX.Model.User;
using NORTENIX.Model.User.Account;
using NORTENIX.Services;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.BLE;
using NORTENIX.Services.Geolocation;
using NORTENIX.Services.Permissions;
using NORTENIX.Settings;
using NORTENIX.Themes;
using NORTENIX.ViewModel.Map;
using NORTENIX.ViewModel.Settings;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace NORTENIX.Model
{
    /// <summary>
    /// Only ActiveUser carries DataMember, so under data-contract serialization it is the only
    /// member written.
    /// </summary>
    [DataContract]
    public class NortenixApp : INortenixApp
    {
        /// <summary>
        /// Platform text is upper-cased before the Contains check, so "Android 11" becomes "ANDROID
        /// 11" and matches.
        /// </summary>
        private const string PLATFORMANDROID = "ANDROID";

        private IGroupFilterMapPage m_oFilterDictionaryMapPage;
        private readonly Func<bool> isConnectedFunc;
        /// <summary>
        /// Shared by the constructor, UpdateConnector and GetConnector; UpdateConnector reads its
        /// Connector, so it needs the constructor to have set it first.
        /// </summary>
        private IFilteredConnector m_oConnector;
        private LoggingLevelSwitch m_oLoggingLevelSwitch;
        /// <summary>
        /// Static, so each construction overwrites the value for every instance.
        /// </summary>
        public static String MerchantId { get; private set; }
        public WhatsNew WhatsNew { get; private set; }
        

        public void SetWhatsNewWasShown()
        {
            // The result of SetWasShown is stored back, so the property holds whatever instance
            // that call returns.
            this.WhatsNew = this.WhatsNew.SetWasShown();
        }

        public CopriServerUriList Uris { get; private set; }

        public IGroupFilterSettings FilterGroupSetting { get; set; }
        public IGroupFilterMapPage GroupFilterMapPage
        {
            get { return m_oFilterDictionaryMapPage; }
            // A null assignment becomes a GroupFilterMapPage built with null, so later DoFilter
            // calls always have an object.
            set { m_oFilterDictionaryMapPage = value ?? new GroupFilterMapPage(null); }
        }

        public bool CenterMapToCurrentLocation { get; set; }

        private MapSpan HomeMapSpan { get; }
        public MapSpan UserMapSpan { get; set; }

        public MapSpan ActiveMapSpan
        {
            get
            {
                // With centering off, HomeMapSpan is used; with centering on and no UserMapSpan
                // yet, it is still HomeMapSpan; only centering on with a UserMapSpan gives
                // UserMapSpan.
                return !CenterMapToCurrentLocation ? HomeMapSpan : UserMapSpan ?? HomeMapSpan;
            }
        }

        public LogEventLevel MinimumLogEventLevel { get; set; }
        public bool IsReportLevelVerbose { get; set; }

        public Uri NextActiveUri { get; set; }

        public void Save()
        {
            // The innermost call starts from an empty dictionary holding the map-page filter, and
            // each setter's result feeds the next one outward. Active lock, geolocation and theme
            // services are stored by type full name, and NextActiveUri is stored rather than the
            // current Uris.ActiveUri, so it must not be null.
            JsonSettingsDictionary.Serialize(SettingsFileFolder, JsonSettingsDictionary.SetActiveTheme(JsonSettingsDictionary.SetIsSiteCachingOn(JsonSettingsDictionary.SetConnectTimeout(
                        JsonSettingsDictionary.SetLogToExternalFolder(
                            JsonSettingsDictionary.SetCenterMapToCurrentLocation(
                                JsonSettingsDictionary.SetActiveGeolocationService(
                                    JsonSettingsDictionary.SetActiveLockService(
                                        JsonSettingsDictionary.SetWhatsNew(
                                            JsonSettingsDictionary.SetExpiresAfter(
                                                JsonSettingsDictionary.SetIsReportLevelVerbose(
                                                    JsonSettingsDictionary.SetMinimumLoggingLevel(
                                                        JsonSettingsDictionary.SetAppVersion(
                                                            JsonSettingsDictionary.SetGroupFilterSettings(
                                                                JsonSettingsDictionary.SetPollingParameters(
                                                                    JsonSettingsDictionary
                                                                        .SetCopriHostUri(
                                                                            JsonSettingsDictionary
                                                                                .SetGroupFilterMapPage(new Dictionary<string, string>(), GroupFilterMapPage), NextActiveUri.AbsoluteUri), Polling),
                                                                FilterGroupSetting), AppVersion),
                                                        MinimumLogEventLevel), IsReportLevelVerbose),
                                                ExpiresAfter), WhatsNew.WasShownVersion), LocksServices.Active.GetType().FullName),
                                    GeolocationServices.Active.GetType().FullName), CenterMapToCurrentLocation), LogToExternalFolder),
                    LocksServices.Active.TimeOut.MultiConnect), IsSiteCachingOn), Themes.Active.GetType().FullName));
        }

        public void UpdateConnector()
        {
            // Rebuilds the filter chain over the wrapped connector that is already there, so only
            // the filtering changes, not the server, session or connectivity mode.
            m_oConnector = FilteredConnectorFactory.Create(FilterGroupSetting.DoFilter(ActiveUser.DoFilter(GroupFilterMapPage.DoFilter(null))),
                m_oConnector.Connector);
        }

        public PollingParameters Polling { get; set; }
        public TimeSpan ExpiresAfter { get; set; }
        public Version AppVersion { get; }

        /// <summary>
        /// Ten seconds.
        /// </summary>
        public TimeSpan DefaultPolling => new TimeSpan(0, 0, 10);
        public Station.IStation SelectedStation { get; set; } = new Station.NullStation();
        public IEnumerable<Station.IStation> Stations { get; set; } = new List<Station.Station>();
        /// <summary>
        /// All five resource URLs start as null.
        /// </summary>
        public IResourceUrls ResourceUrls { get; set; } = new ResourceUrls(null, null, null, null, null);

        public NortenixApp(Settings.Settings settings, IStore accountStore, Func<bool> isConnectedFunc,
            Func<Boolean, Uri, String, String, TimeSpan, IConnector> connectorFactory,
            string merchantId,
            IBluetoothLE bluetoothService,
            ILocationPermission locationPermissionsService,
            IServicesContainer<IGeolocation> locationServicesContainer,
            ILocksService locksService,
            ISmartDevice device, ISpecialFolder specialFolder, ICipher cipher, Object arendiCentral = null,
            Action<SendOrPostCallback, Object> postAction = null,
            Version currentVersion = null, Version lastVersion = null, Version whatsNewShownInVersion =  null)
        {
            // Without a posting action, callbacks run at once on the calling thread.
            PostAction = postAction ?? ((d, obj) => { d(obj); });

            ConnectorFactory = connectorFactory ?? throw new ArgumentException(
                                   "Can not instantiate NortenixApp- object. No connector factory object available.");
            MerchantId = merchantId ?? throw new ArgumentException("Can not instantiate NortenixApp. No merchant id available.");
            Cipher = cipher ?? new NORTENIX.Services.BluetoothLock.Crypto.Cipher();

            ISet<ILocksService> locks;
            // With no lock service given, five built-in services are registered. The two
            // scan-based ones get two checks: Android with location permission not granted, and
            // Android with geolocation off. On other platforms both checks give false.
            if (locksService == null)
            {
                locks = new HashSet<ILocksService>();
                locks.Add(new LockItByScanServiceEventBased(Cipher, bluetoothService,
                            async () => device.PlatformText.ToUpper().Contains(PLATFORMANDROID) && await locationPermissionsService.CheckStatusAsync() != Status.Granted,
                            () => device.PlatformText.ToUpper().Contains(PLATFORMANDROID) && !locationServicesContainer.Active.IsGeolcationEnabled));
                locks.Add(new LockItByScanServicePolling(Cipher, bluetoothService,
                    async () => device.PlatformText.ToUpper().Contains(PLATFORMANDROID) && await locationPermissionsService.CheckStatusAsync() != Status.Granted,
                    () => device.PlatformText.ToUpper().Contains(PLATFORMANDROID) && !locationServicesContainer.Active.IsGeolcationEnabled));
                locks.Add(new LockItByGuidService(Cipher));
                locks.Add(new LocksServiceInReach());
                locks.Add(new LocksServiceOutOfReach());
            }
            else
            {
                // A supplied lock service becomes the only member of the set.
                locks = new HashSet<ILocksService>();
                locks.Add(locksService);
            }

            // Only a last version of 3.0.173 or later keeps the stored active lock service;
            // 3.0.172 or a null last version gives the default, because Version's >= is false
            // against null.
            LocksServices =
                new LocksServicesContainerMutable(lastVersion >= new Version(3, 0, 173)
                    ? settings.ActiveLockService
                    : LocksServicesContainerMutable.DefaultLocksservice, locks);
            LocksServices.SetTimeOut(settings.ConnectTimeout);
            // The three theme dictionaries form the container, and settings.ActiveTheme selects
            // the active one.
            Themes = new ServicesContainerMutable<Object>(new HashSet<Object>()
            {
                new Cynotro(),
                new GalleNix(),
                new MelbeMex()
            }, settings.ActiveTheme);

            GeolocationServices = locationServicesContainer ?? throw new ArgumentException(
                    "Can not instantiate NortenixApp- object. No geolocation services container object available.");

            FilterGroupSetting = settings.GroupFilterSettings;
            // Assigned through the property, so a null stored map page is replaced there.
            GroupFilterMapPage = settings.GroupFilterMapPage;

            CenterMapToCurrentLocation = settings.CenterMapToCurrentLocation;
            // HomeMapSpan has only a getter, so this value stays fixed for the instance.
            HomeMapSpan = settings.MapSpan;

            SmartDevice = device ?? throw new ArgumentException(
                              "Can not instantiate NortenixApp- object. No device information provider available.");
            // The special-folder provider is checked here but used only a few lines below.
            if (specialFolder == null)
            {
                throw new ArgumentException(
                    "Can not instantiate NortenixApp- object. No special folder provider available.");
            }
            // Reading Level creates the shared switch on first use; its level then comes from the
            // settings.
            Level.MinimumLevel = settings.MinimumLogEventLevel;
            LogToExternalFolder = settings.LogToExternalFolder;
            IsSiteCachingOn = settings.IsSiteCachingOn;

            ExternalFolder = specialFolder.GetExternalFilesDir();
            SettingsFileFolder = specialFolder.GetInternalPersonalDir();

            ICollection<ResourceDictionary> mergedDictionaries = null;
            // When the store's type name is "StoreLegacy", the user persists through a new Store,
            // but the first account is still loaded from the legacy store. Result blocks until
            // loading ends.
            ActiveUser = new Model.User.User(accountStore.GetType().Name == "StoreLegacy" ? new Store() : accountStore, accountStore.Load().Result, device.Identifier);
            // Without a probe given, connectivity is read from CrossConnectivity.
            this.isConnectedFunc = isConnectedFunc ?? (() =>
                                       CrossConnectivity.Current.IsConnected);

            ExpiresAfter = settings.ExpiresAfter;

            // Filters apply in order: map page first, then the user, then the group settings,
            // starting from null. The first connector targets settings.ActiveUri with the current
            // connectivity.
            m_oConnector = FilteredConnectorFactory.Create(FilterGroupSetting.DoFilter(ActiveUser.DoFilter(GroupFilterMapPage.DoFilter(null))),
                ConnectorFactory(GetIsConnected(), settings.ActiveUri, ActiveUser.SessionCookie, ActiveUser.Mail, ExpiresAfter));

            Uris = new CopriServerUriList(settings.ActiveUri);
            // NextActiveUri starts equal to the active URI and is what Save persists.
            NextActiveUri = Uris.ActiveUri;


            Polling = settings.PollingParameters ?? throw new ArgumentException(
                          "Can not instantiate NortenixApp- object. Polling parameters must never be null.");
            // The fallback version is used when no current version is given.
            AppVersion = currentVersion ?? new Version("3.0.122");

            MinimumLogEventLevel = settings.MinimumLogEventLevel;

            IsReportLevelVerbose = settings.IsReportLevelVerbose;

            this.WhatsNew = new WhatsNew(AppVersion, lastVersion, whatsNewShownInVersion);

            // With the GalleNix theme, the merged dictionaries stay as they are. This early return
            // ends the constructor, so no setup may be added after it.
            if (Themes.Active.GetType().FullName == typeof(GalleNix).FullName)
                return;
            
            // Reached only for themes other than GalleNix. It dereferences Application.Current, so
            // construction then needs a running Forms application.
            mergedDictionaries = Xamarin.Forms.Application.Current.Resources.MergedDictionaries;
         
            // Existing dictionaries are cleared before the chosen theme is added, so only one
            // theme's resources remain.
            if (mergedDictionaries != null)
            {
                mergedDictionaries.Clear();
                if (Themes.Active.GetType().FullName == typeof(Cynotro).FullName)
                {
                    mergedDictionaries.Add(new Cynotro());
                }
                else
                {
                    if (Themes.Active.GetType().FullName == typeof(MelbeMex).FullName)
                    {
                        mergedDictionaries.Add(new MelbeMex());
                    }
                    else
                    {
                        // An unknown active theme leaves the dictionaries empty and only logs at
                        // Debug level.
                        Log.ForContext<NortenixApp>().Debug(string.Format("No theme {0} found.", Themes.Active));
                    }
                }
            }
            else
            {
                Log.ForContext<NortenixApp>().Error("No merged dictionary available.");
            }
        }

        public delegate Boolean SetCredentialsDelegate(String p_strMailAddress, String p_strPassword);
        [DataMember]
        public User.User ActiveUser { get; }
        public ISmartDevice SmartDevice { get; }

        /// <summary>
        /// Calls the probe each time; nothing is cached.
        /// </summary>
        public Boolean GetIsConnected()
        {
            return isConnectedFunc();
        }

        public String SettingsFileFolder { get; }

        public String LogFileParentFolder
        {
            get
            {
                // For example, with LogToExternalFolder true and an empty ExternalFolder, logs go
                // to SettingsFileFolder.
                return (!LogToExternalFolder || String.IsNullOrEmpty(ExternalFolder) ? SettingsFileFolder : ExternalFolder);
            }
        }

        public Boolean LogToExternalFolder { get; set; }

        public Boolean IsSiteCachingOn { get; set; }

        public String ExternalFolder { get; }
        public ICipher Cipher { get; }

        public Action<SendOrPostCallback, Object> PostAction { get; }

        private Func<Boolean, Uri, String, String, TimeSpan, IConnector> ConnectorFactory { get; }

        public IFilteredConnector GetConnector(Boolean isConnected)
        {
            // The cached connector is reused only while both its connectivity mode and session
            // cookie match; a login, a logout or a change in connectivity forces a rebuild.
            if (m_oConnector.IsConnected == isConnected && m_oConnector.Command.SessionCookie == ActiveUser.SessionCookie)
            {
                return m_oConnector;
            }

            // Rebuilds against Uris.ActiveUri with the user's current cookie and mail, and the
            // same filter order as the constructor.
            m_oConnector = FilteredConnectorFactory.Create(FilterGroupSetting.DoFilter(ActiveUser.DoFilter(GroupFilterMapPage.DoFilter(null))),
                ConnectorFactory(isConnected, Uris.ActiveUri, ActiveUser.SessionCookie, ActiveUser.Mail, ExpiresAfter));
            return m_oConnector;
        }

        public LocksServicesContainerMutable LocksServices { get; set; }

        public IServicesContainer<IGeolocation> GeolocationServices { get; }
        public ServicesContainerMutable<Object> Themes { get; private set; }

        public LoggingLevelSwitch Level
        {
            get
            {
                // The initial Information level is overwritten by the initializer, so a fresh
                // switch starts at Error until something sets it.
                if (m_oLoggingLevelSwitch == null)
                {
                    m_oLoggingLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information)
                    {
                        MinimumLevel = LogEventLevel.Error
                    };
                }

                return m_oLoggingLevelSwitch;
            }
        }

        public void UpdateLoggingLevel(LogEventLevel p_oNewLevel)
        {
            // An unchanged level returns early, so the logger is not rebuilt.
            if (Level.MinimumLevel == p_oNewLevel)
            {
                return;
            }

            // The old logger is flushed before it is replaced. The new one uses this same switch,
            // so later changes to Level.MinimumLevel take effect without another rebuild.
            Log.CloseAndFlush();
            Level.MinimumLevel = p_oNewLevel;
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(Level)
                .WriteTo.Debug()
                .WriteTo.File(LogFileParentFolder, Logging.RollingInterval.Session, 10)
                .CreateLogger();
        }

        internal static bool IsAndroid(string platformText)
        {
            // The same case-insensitive Android check the constructor's lock-service lambdas use.
            return platformText.ToUpper().Contains(PLATFORMANDROID);
        }
    }
}
