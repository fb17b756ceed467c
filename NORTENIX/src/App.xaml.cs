/*
 * Starts the application: the first read of ModelRoot sets up logging, loads stored settings,
 * picks the geolocation service and builds the single NortenixApp model, which the constructor
 * then uses to choose the first page. The static Serilog logger is replaced several times: an
 * Error-level file logger during startup, a settings-driven one after that, and a fresh one after
 * each resume or attachment export. Each replacement happens only after the old logger is closed
 * and flushed. CreateAttachment merges the current log files into one diagnostics file, which
 * DeleteAttachment removes at startup and on resume. Incoming app links for one host have their
 * path and query split apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonkeyCache.FileStore;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.Connectivity;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using NORTENIX.Model;
using NORTENIX.Model.User.Account;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.Model.Logging;
using NORTENIX.Model.Settings;
using NORTENIX.Repository;
using NORTENIX.Services;
using NORTENIX.Services.Permissions;
using NORTENIX.Services.BluetoothLock;
using NORTENIX.Services.BluetoothLock.Crypto;
using NORTENIX.Services.Geolocation;
using NORTENIX.View.RootShell;
using NORTENIX.View.WhatsNew;
using Xamarin.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NORTENIX
{
    public partial class App : Application
    {
        /// <summary>
        /// File name of the merged diagnostics file, created in the log folder by CreateAttachment
        /// and deleted on startup and resume.
        /// </summary>
        private const string ATTACHMENTTITLE = "Diagnostics.txt";

        public static NortenixApp ModelRoot
        {
            get
            {
                // The model is built once; later reads return the cached instance.
                if (m_oModelRoot != null)
                    return m_oModelRoot;

                ISpecialFolder folderService = DependencyService.Get<ISpecialFolder>();
                string internalPersonalDir = folderService.GetInternalPersonalDir();
                // The folder is passed explicitly because DeleteAttachment otherwise reads
                // ModelRoot.LogFileParentFolder, which would re-enter this getter while the model
                // is still null.
                DeleteAttachment(internalPersonalDir);
                // A provisional Error-level logger writes to the internal folder and debug output,
                // so failures while reading settings below are still recorded.
                Log.Logger = LoggerConfigurationHelper.File(new LoggerConfiguration()
                        .MinimumLevel.ControlledBy(new LoggingLevelSwitch() { MinimumLevel = LogEventLevel.Error })
                        .WriteTo.Debug(), internalPersonalDir)
                    .CreateLogger();
                // These handlers are registered during the first build, after a logger exists, and
                // route crashes and unobserved task faults to Log.Fatal.
                AppDomain.CurrentDomain.UnhandledException += (sender, unhandledExceptionEventArgs) => Log.Fatal("Unobserved task exception: {Exception}", unhandledExceptionEventArgs.ExceptionObject);
                TaskScheduler.UnobservedTaskException += (sender, unobservedTaskExceptionEventArgs) => Log.Fatal("Unhandled exception: {Exception}", unobservedTaskExceptionEventArgs.Exception);
                // Starts empty so that the settings getters below still get a dictionary if the
                // file cannot be read.
                Dictionary<string, string> settingsDictionary = new();
                try
                {
                    settingsDictionary = JsonSettingsDictionary.Deserialize(internalPersonalDir);
                }
                catch (Exception ex)
                {
                    Log.Error("Reading application settings from file failed.", ex);
                }

                Model.Settings.Settings settings;
                try
                {
                    // The map span is not read from the file: it is always a fixed centre with a
                    // 2.9 km radius.
                    settings = new(
                        JsonSettingsDictionary.GetGroupFilterSettings(settingsDictionary),
                        JsonSettingsDictionary.GetGroupFilterMapPage(settingsDictionary),
                        JsonSettingsDictionary.GetCopriHostUri(settingsDictionary),
                        JsonSettingsDictionary.GetPollingParameters(settingsDictionary),
                        JsonSettingsDictionary.GetMinimumLoggingLevel(settingsDictionary),
                        JsonSettingsDictionary.GetIsReportLevelVerbose(settingsDictionary),
                        JsonSettingsDictionary.GetExpiresAfter(settingsDictionary),
                        JsonSettingsDictionary.GetActiveLockService(settingsDictionary),
                        JsonSettingsDictionary.GetConnectTimeout(settingsDictionary),
                        JsonSettingsDictionary.GetActiveGeolocationService(settingsDictionary),
                        JsonSettingsDictionary.GetCenterMapToCurrentLocation(settingsDictionary),
                        Xamarin.Forms.GoogleMaps.MapSpan.FromCenterAndRadius(
                            new Xamarin.Forms.GoogleMaps.Position(47.995865, 7.815086),
                            Xamarin.Forms.GoogleMaps.Distance.FromKilometers(2.9)),
                        JsonSettingsDictionary.GetLogToExternalFolder(settingsDictionary),
                        JsonSettingsDictionary.GetIsSiteCachingOn(settingsDictionary),
                        JsonSettingsDictionary.GetActiveTheme(settingsDictionary));
                }
                catch (Exception ex)
                {
                    Log.Error("Deserializing application settings from dictionary failed.", ex);
                    // If any single getter throws, the whole settings object is rebuilt from
                    // nulls, so one bad entry discards every stored setting.
                    settings = new(
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null);
                }

                // The provisional logger is replaced only when the settings ask for a level other
                // than Error or for the external folder. For example, a Debug level with internal
                // logging gets a new Debug-level logger in the same internal folder.
                if (settings.MinimumLogEventLevel != LogEventLevel.Error || settings.LogToExternalFolder)
                {
                    Log.CloseAndFlush();
                    Log.Logger = LoggerConfigurationHelper.File(new LoggerConfiguration()
                            .MinimumLevel.ControlledBy(new LoggingLevelSwitch(settings.MinimumLogEventLevel))
                            .WriteTo.Debug(), settings.LogToExternalFolder
                             ? folderService.GetExternalFilesDir()
                             : internalPersonalDir)
                        .CreateLogger();
                }

                Log.Debug("Get auth cookie.");
                IStore accountStore = null;
                Version appInstalledVersion = JsonSettingsDictionary.GetAppVersion(settingsDictionary);
                // The stored geolocation choice is applied only when the stored app version is at
                // least 3.0.290. For example, 3.0.289 keeps the container's default service.
                if (new Version(3, 0, 290) <= appInstalledVersion)
                    LocationServicesContainer.SetActive(settings.ActiveGeolocationService);
                accountStore = new Store();
                // The MonkeyCache barrel takes the executing assembly's name as its application
                // id, set before the model is constructed.
                Barrel.ApplicationId = Assembly.GetExecutingAssembly().GetName().Name;

                // Captured on the thread that first reads ModelRoot (the App constructor on the
                // normal path). The model later posts callbacks to it through the delegate passed
                // below.
                SynchronizationContext context = SynchronizationContext.Current;
                IAppInfo appInfoService = DependencyService.Get<IAppInfo>();
                Log.Debug("Constructing main model...");

                // Connectivity is re-read on every call of the delegate. The connector factory
                // builds a new connector from the caller's state plus a fixed merchant id, host
                // name and the running app version. The last argument falls back to the stored app
                // version when no what's-new version is stored.
                m_oModelRoot = new(
                    settings,
                    accountStore,
                    () => CrossConnectivity.Current.IsConnected,
                    (
                        isConnected,
                        activeUri,
                        sessionCookie,
                        mail,
                        expiresAfter) => ConnectorFactory.Create(
                            isConnected,
                            activeUri,
                            new AppContextInfo(
                                "MERCHANT_ID_PLACEHOLDER",
                                "quabevan.bike",
                                appInfoService.Version),
                            sessionCookie,
                            mail,
                            expiresAfter),
                    "MERCHANT_ID_PLACEHOLDER",
                    BluetoothService,
                    PermissionsService,
                    LocationServicesContainer,
                    null,
                    DependencyService.Get< NORTENIX.Model.Device.ISmartDevice>(),
                    folderService,
                    null,
                    null,
                    (d, obj) => context.Post(d, obj),
                    appInfoService.Version,
                    appInstalledVersion,
                    JsonSettingsDictionary.GetWhatsNew(settingsDictionary) ?? JsonSettingsDictionary.GetAppVersion(settingsDictionary));
                Log.Debug("Main model successfully constructed.");

                return m_oModelRoot;
            }
        }

        public App()
        {
            InitializeComponent();

            // When the what's-new page is shown, its callback replaces it with the main shell once
            // the user is done.
            MainPage = (ModelRoot.WhatsNew.IsShowRequired) 
                ? new WhatsNewPage(() => MainPage = new AppShell())
                : new AppShell();
        }

        /// <summary>
        /// Returns an empty string when the logger reports no files. Otherwise each file
        /// contributes one JSON line with its name followed by its lines. For example, files of 3
        /// and 2 lines give a 7-line attachment.
        /// </summary>
        public static string CreateAttachment()
        {
            string[] logFiles = LoggerConfigurationHelper.GetLogFiles(Log.Logger)
                                                       .ToArray();
            if (logFiles.Length < 1)
                return string.Empty;

            string attachmentPath = Path.Combine(ModelRoot.LogFileParentFolder, ATTACHMENTTITLE);
            // The logger is closed first so all buffered events reach the files before they are
            // read. Nothing can log until the new logger is set below.
            Log.CloseAndFlush();
            File.WriteAllLines(
                attachmentPath,
                logFiles.SelectMany(name => new List<string>() { "{\"SessionFileName\":\"" + name + "\"}" }.Concat(File.ReadLines(name).ToArray())));
            // inject new static logger
            Log.Logger = LoggerConfigurationHelper.File(new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(new LoggingLevelSwitch() { MinimumLevel = ModelRoot.Level.MinimumLevel })
                    .WriteTo.Debug(), ModelRoot.LogFileParentFolder)
                .CreateLogger();
            return attachmentPath;
        }

        /// <summary>
        /// A null folder means the model's log folder, which requires ModelRoot to be already
        /// built.
        /// </summary>
        private static void DeleteAttachment(
            string folder = null)
        { 
            string file = Path.Combine(folder ?? ModelRoot.LogFileParentFolder, ATTACHMENTTITLE);
            if (File.Exists(file))
                File.Delete(file);
        }

        /// <summary>
        /// Flushing on sleep keeps log files complete while the app is in the background. OnResume
        /// creates the next logger.
        /// </summary>
        protected override void OnSleep()
        {
            Log.CloseAndFlush();
        }

        protected override void OnResume()
        {
            // Any attachment from an earlier export is removed. A new logger is then created with
            // the model's current level and folder.
            DeleteAttachment();
            // inject new static logger
            Log.Logger = LoggerConfigurationHelper.File(new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(new LoggingLevelSwitch() { MinimumLevel = ModelRoot.Level.MinimumLevel })
                    .WriteTo.Debug(), ModelRoot.LogFileParentFolder)
                .CreateLogger();
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            // The host comparison ignores case.
            if (uri.Host.ToLower().Equals("quabevan.bike")) 
            {
                // Uri.Segments keeps trailing slashes and starts with the root "/". For "/a/b/"
                // this yields "a" and "b" after stripping slashes and skipping the root.
                string[] segments = Array.ConvertAll(uri.Segments, segment => segment.Replace("/", "")).Skip(1).ToArray();
                // For "?x=1&y" this gives x→"1" and y→null. A repeated key such as "?x=1&x=2"
                // keeps both values.
                if (uri.Query.Length > 0)
                    uri.Query.Substring(1)
                             .Split("&")
                             .Select(query => query.Split('='))
                             .ToLookup(
                                 query => query.FirstOrDefault(),
                                 query => query.Skip(1).FirstOrDefault());
            }
        }

        /// <summary>
        /// Enum.GetValues returns levels in ascending order, so this finds the lowest enabled
        /// level. For example, with Information as minimum, Verbose and Debug are skipped and
        /// Information is returned. Error is returned if no level is enabled.
        /// </summary>
        private static LogEventLevel GetCurrentLogEventLevel()
        {
            foreach (LogEventLevel value in Enum.GetValues(typeof(LogEventLevel)))
            {
                if (Log.IsEnabled(value))
                    return value;
            }

            return LogEventLevel.Error;
        }

        /// <summary>
        /// Created on first read and cached in _PermissionsService.
        /// </summary>
        public static ILocationPermission PermissionsService
        {
            get
            {
                if (_PermissionsService != null)
                    return _PermissionsService;
                _PermissionsService = new NORTENIX.Services.Permissions.Essentials.Permissions();
                return _PermissionsService;
            }
        }

        /// <summary>
        /// Returns the BLE plugin's shared instance on every read rather than caching it.
        /// </summary>
        public static IBluetoothLE BluetoothService => Plugin.BLE.CrossBluetoothLE.Current;

        /// <summary>
        /// Holds five geolocation services that share the same platform dependency. The service
        /// named by the default setting is active until ModelRoot calls SetActive with the stored
        /// choice.
        /// </summary>
        public static IServicesContainer<IGeolocation> LocationServicesContainer
        {
            get;
        } = new ServicesContainerMutable<IGeolocation>(
            new HashSet<IGeolocation>()
            {
                new LastKnownGeolocationService(DependencyService.Get<IGeolodationDependent>()),
                new SimulatedGeolocationService(DependencyService.Get<IGeolodationDependent>()),
                new GeolocationAccuracyMediumService(DependencyService.Get<IGeolodationDependent>()),
                new GeolocationAccuracyHighService(DependencyService.Get<IGeolodationDependent>()),
                new GeolocationAccuracyBestService(DependencyService.Get<IGeolodationDependent>())
            },
            Model.Settings.Settings.DefaultLocationService.FullName);

        /// <summary>
        /// Backing field for ModelRoot; null until the first read completes construction.
        /// </summary>
        private static NortenixApp m_oModelRoot;
        private static ILocationPermission _PermissionsService = null;
    }
}
