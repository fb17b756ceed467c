/*
 * Keeps the app's settings as a flat map from setting name to JSON text, and reads or writes that
 * whole map as one indented JSON file. Each typed setter turns its value into JSON text through
 * the private Set, and each getter parses that text back through Get. A value is therefore
 * JSON-encoded twice on disk: once as the entry's text and again as a string inside the file.
 * Setters change and return the same dictionary they are given, so several calls can be chained
 * before Serialize. Getters return null for a missing entry, so a caller can tell an unset value
 * from a stored one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog.Events;
using NORTENIX.Settings;
using NORTENIX.ViewModel.Map;
using NORTENIX.ViewModel.Settings;

namespace NORTENIX.Model.Settings
{
    /// <summary>
    /// The app's settings as a dictionary of JSON values by name, kept in the file Settings.json.
    /// Each Set… adds or replaces one entry (a null value removes it) and returns the dictionary;
    /// each Get… returns null if the entry is missing.
    /// </summary>
    public static class JsonSettingsDictionary
    {
        /// <summary>
        /// The file name is joined to whatever folder is passed in, so Serialize and Deserialize
        /// must get the same folder for a round trip.
        /// </summary>
        private const string SETTINGSFILENAME = "Settings.json";

        /// <summary>
        /// These keys name each entry in the dictionary and in the file; renaming one leaves values
        /// saved under the old key unreadable to the getters.
        /// </summary>
        private const string GROUPFILTERMAPPAGE = "GroupFilterMapPage";
        private const string COPRIHOSTURI = "CopriHostUri";
        private const string POLLINGPARAMETERS = "PollingParameters";
        private const string GROUPFILTERSETTINGS = "GroupFilterSettings";
        private const string APPVERSION = "AppVersion";
        private const string MINIMUMLOGGINGLEVEL = "MinimumLoggingLevel";
        private const string ISREPORTLEVELVERBOSE = "IsReportLevelVerbose";
        private const string EXPIRESAFTER = "ExpiresAfter";
        private const string WHATSNEWSHOWNINVERSION = "WhatsNewShownInVersion";
        private const string ACTIVELOCKSERVICE = "ActiveLockService";
        private const string ACTIVEGEOLOCATIONSERVICE = "ActiveGeolocationService";
        private const string CENTERMAPTOCURRENTLOCATION = "CenterMapToCurrentLocation";
        private const string LOGTOEXTERNALFOLDER = "LogToExternalFolder";
        private const string CONNECTTIMEOUT = "ConnectTimeout";
        private const string ISSITECACHINGON = "IsSiteCachingOn";
        private const string ACTIVETHEME = "ActiveTheme";

        /// <summary>
        /// StringEnumConverter stores enums by name rather than by number, and VersionConverter
        /// stores a Version as text such as "3.0.1". The same array is passed to both Set and Get,
        /// so writing and reading agree on the format.
        /// </summary>
        private static readonly JsonConverter[] converters = { new StringEnumConverter(), new VersionConverter() };

        /// <summary>
        /// Writes the settings to the file in the folder.
        /// </summary>
        public static void Serialize(string settingsFileFolder, Dictionary<string, string> settings)
        {
            // WriteAllText replaces the whole file, so an entry removed from the dictionary also
            // disappears from disk. Each value is already JSON text, so a TimeSpan of one second
            // appears in the file as the escaped string "\"00:00:01\"".
            File.WriteAllText(Path.Combine(settingsFileFolder, SETTINGSFILENAME), JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        /// <summary>
        /// Reads the settings from the file in the folder; empty if there is no file.
        /// </summary>
        public static Dictionary<string, string> Deserialize(string settingsFileFolder)
        {
            var path = Path.Combine(settingsFileFolder, SETTINGSFILENAME);
            // A file holding the JSON literal null still yields an empty dictionary through the
            // ??; malformed JSON is not caught here and throws from DeserializeObject.
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// The filter is copied into a plain dictionary of its keys and values before serializing,
        /// so only its entries are stored; a null filter removes the entry.
        /// </summary>
        public static Dictionary<string, string> SetGroupFilterMapPage(Dictionary<string, string> settings, IGroupFilterMapPage value)
            => Set(settings, GROUPFILTERMAPPAGE, value?.ToDictionary(x => x.Key, x => x.Value));

        public static IGroupFilterMapPage GetGroupFilterMapPage(Dictionary<string, string> settings)
        {
            // Reads back the dictionary written by SetGroupFilterMapPage and wraps it again; a
            // missing entry gives null rather than an empty filter.
            var filter = Get<Dictionary<string, FilterState>>(settings, GROUPFILTERMAPPAGE);
            return filter != null ? new GroupFilterMapPage(filter) : null;
        }

        public static Dictionary<string, string> SetGroupFilterSettings(Dictionary<string, string> settings, IGroupFilterSettings value)
            => Set(settings, GROUPFILTERSETTINGS, value?.ToDictionary(x => x.Key, x => x.Value));

        public static IGroupFilterSettings GetGroupFilterSettings(Dictionary<string, string> settings)
        {
            // Mirrors GetGroupFilterMapPage for the settings page's filter, stored under its own
            // key.
            var filter = Get<Dictionary<string, FilterState>>(settings, GROUPFILTERSETTINGS);
            return filter != null ? new GroupFilterSettings(filter) : null;
        }

        /// <summary>
        /// The text is stored without checking it; a string that is not a valid URI only fails
        /// later, when GetCopriHostUri builds a Uri from it.
        /// </summary>
        public static Dictionary<string, string> SetCopriHostUri(Dictionary<string, string> settings, string value)
            => Set(settings, COPRIHOSTURI, value);

        public static Uri GetCopriHostUri(Dictionary<string, string> settings)
        {
            var uri = Get<string>(settings, COPRIHOSTURI);
            // new Uri throws UriFormatException if the stored text is not an absolute URI.
            return uri != null ? new Uri(uri) : null;
        }

        public static Dictionary<string, string> SetPollingParameters(Dictionary<string, string> settings, PollingParameters value)
            => Set(settings, POLLINGPARAMETERS, value);

        public static PollingParameters GetPollingParameters(Dictionary<string, string> settings)
            => Get<PollingParameters>(settings, POLLINGPARAMETERS);

        public static Dictionary<string, string> SetAppVersion(Dictionary<string, string> settings, Version value)
            => Set(settings, APPVERSION, value);

        public static Version GetAppVersion(Dictionary<string, string> settings)
            => Get<Version>(settings, APPVERSION);

        /// <summary>
        /// Through StringEnumConverter the level is stored by name, so LogEventLevel.Error becomes
        /// "\"Error\"".
        /// </summary>
        public static Dictionary<string, string> SetMinimumLoggingLevel(Dictionary<string, string> settings, LogEventLevel value)
            => Set(settings, MINIMUMLOGGINGLEVEL, value);

        /// <summary>
        /// The nullable type lets a missing entry give null; a plain LogEventLevel would give its
        /// zero value, Verbose.
        /// </summary>
        public static LogEventLevel? GetMinimumLoggingLevel(Dictionary<string, string> settings)
            => Get<LogEventLevel?>(settings, MINIMUMLOGGINGLEVEL);

        /// <summary>
        /// For value types such as bool, Set never removes the entry, because the value is never
        /// null; absence shows only in the getter's nullable return.
        /// </summary>
        public static Dictionary<string, string> SetIsReportLevelVerbose(Dictionary<string, string> settings, bool value)
            => Set(settings, ISREPORTLEVELVERBOSE, value);

        public static bool? GetIsReportLevelVerbose(Dictionary<string, string> settings)
            => Get<bool?>(settings, ISREPORTLEVELVERBOSE);

        /// <summary>
        /// A TimeSpan is stored as "hh:mm:ss" text, so five seconds become "00:00:05".
        /// </summary>
        public static Dictionary<string, string> SetExpiresAfter(Dictionary<string, string> settings, TimeSpan value)
            => Set(settings, EXPIRESAFTER, value);

        public static TimeSpan? GetExpiresAfter(Dictionary<string, string> settings)
            => Get<TimeSpan?>(settings, EXPIRESAFTER);

        /// <summary>
        /// Sets the version in which what's new was last shown.
        /// </summary>
        public static Dictionary<string, string> SetWhatsNew(Dictionary<string, string> settings, Version value)
            => Set(settings, WHATSNEWSHOWNINVERSION, value);

        /// <summary>
        /// Null means no version has been recorded, so a caller cannot tell "never shown" from "not
        /// yet saved".
        /// </summary>
        public static Version GetWhatsNew(Dictionary<string, string> settings)
            => Get<Version>(settings, WHATSNEWSHOWNINVERSION);

        /// <summary>
        /// The lock service, the geolocation service and the theme are each stored as plain
        /// strings, and a null value removes their entry.
        /// </summary>
        public static Dictionary<string, string> SetActiveLockService(Dictionary<string, string> settings, string value)
            => Set(settings, ACTIVELOCKSERVICE, value);

        public static string GetActiveLockService(Dictionary<string, string> settings)
            => Get<string>(settings, ACTIVELOCKSERVICE);

        public static Dictionary<string, string> SetActiveGeolocationService(Dictionary<string, string> settings, string value)
            => Set(settings, ACTIVEGEOLOCATIONSERVICE, value);

        public static string GetActiveGeolocationService(Dictionary<string, string> settings)
            => Get<string>(settings, ACTIVEGEOLOCATIONSERVICE);

        public static Dictionary<string, string> SetCenterMapToCurrentLocation(Dictionary<string, string> settings, bool value)
            => Set(settings, CENTERMAPTOCURRENTLOCATION, value);

        public static bool? GetCenterMapToCurrentLocation(Dictionary<string, string> settings)
            => Get<bool?>(settings, CENTERMAPTOCURRENTLOCATION);

        public static Dictionary<string, string> SetLogToExternalFolder(Dictionary<string, string> settings, bool value)
            => Set(settings, LOGTOEXTERNALFOLDER, value);

        public static bool? GetLogToExternalFolder(Dictionary<string, string> settings)
            => Get<bool?>(settings, LOGTOEXTERNALFOLDER);

        public static Dictionary<string, string> SetConnectTimeout(Dictionary<string, string> settings, TimeSpan value)
            => Set(settings, CONNECTTIMEOUT, value);

        public static TimeSpan? GetConnectTimeout(Dictionary<string, string> settings)
            => Get<TimeSpan?>(settings, CONNECTTIMEOUT);

        public static Dictionary<string, string> SetIsSiteCachingOn(Dictionary<string, string> settings, bool value)
            => Set(settings, ISSITECACHINGON, value);

        public static bool? GetIsSiteCachingOn(Dictionary<string, string> settings)
            => Get<bool?>(settings, ISSITECACHINGON);

        public static Dictionary<string, string> SetActiveTheme(Dictionary<string, string> settings, string value)
            => Set(settings, ACTIVETHEME, value);

        public static string GetActiveTheme(Dictionary<string, string> settings)
            => Get<string>(settings, ACTIVETHEME);

        /// <summary>
        /// Changes the given dictionary in place and returns that same instance. For example,
        /// SetCopriHostUri(settings, null) deletes the CopriHostUri entry, and removing a key that
        /// is absent does nothing.
        /// </summary>
        private static Dictionary<string, string> Set<T>(Dictionary<string, string> settings, string key, T value)
        {
            if (value == null)
                settings.Remove(key);
            else
                settings[key] = JsonConvert.SerializeObject(value, converters);

            return settings;
        }

        /// <summary>
        /// A null dictionary or a missing key gives default(T), which is null for the nullable and
        /// reference types used here. An entry whose text does not parse as T throws from
        /// DeserializeObject.
        /// </summary>
        private static T Get<T>(Dictionary<string, string> settings, string key)
            => settings != null && settings.TryGetValue(key, out var value) ? JsonConvert.DeserializeObject<T>(value, converters) : default;
    }
}
