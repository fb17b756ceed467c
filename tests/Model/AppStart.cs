/*
 * Builds the app model for tests the way the app does at start, from the settings file saved in a
 * phone's folder. The saved dictionary is read once, and each getter pulls one setting from it
 * into a Settings object. The model also gets a Store on the same folder, a connector factory
 * bound to the test backend, simulated Bluetooth locks, and a geolocation container of a simulated
 * and a last-known service. Calling Start again on the same Phone yields a model that sees what an
 * earlier one saved, which lets tests check persistence across restarts.
 */
using System;
using NORTENIX.Model;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Settings;
using NORTENIX.Model.User.Account;
using NORTENIX.Services;
using NORTENIX.Services.Geolocation;
using NORTENIX.Tests.BluetoothLock;
using NORTENIX.Tests.Connector;
using NORTENIX.Themes;

namespace NORTENIX.Tests.Model
{
    public static class AppStart
    {
        /// <summary>
        /// The model as App builds it from the settings file in the phone's personal folder.
        /// </summary>
        public static NortenixApp Start(Phone phone, Version version = null)
        {
            // On an empty folder this dictionary holds nothing, so each getter falls back to its
            // default; the tests expect the default host and lock service in that case.
            var saved = JsonSettingsDictionary.Deserialize(phone.Folder);
            // If no theme was saved, the full type name of GalleNix is used.
            var settings = new NORTENIX.Model.Settings.Settings(
                JsonSettingsDictionary.GetGroupFilterSettings(saved),
                JsonSettingsDictionary.GetGroupFilterMapPage(saved),
                JsonSettingsDictionary.GetCopriHostUri(saved),
                JsonSettingsDictionary.GetPollingParameters(saved),
                JsonSettingsDictionary.GetMinimumLoggingLevel(saved),
                JsonSettingsDictionary.GetIsReportLevelVerbose(saved),
                JsonSettingsDictionary.GetExpiresAfter(saved),
                JsonSettingsDictionary.GetActiveLockService(saved),
                JsonSettingsDictionary.GetConnectTimeout(saved),
                JsonSettingsDictionary.GetActiveGeolocationService(saved),
                JsonSettingsDictionary.GetCenterMapToCurrentLocation(saved),
                null,
                JsonSettingsDictionary.GetLogToExternalFolder(saved),
                JsonSettingsDictionary.GetIsSiteCachingOn(saved),
                JsonSettingsDictionary.GetActiveTheme(saved) ?? typeof(GalleNix).FullName);
            // Every connector the model creates is built with Backend.Context, so queries and
            // commands go to the test backend.
            return new NortenixApp(
                settings,
                new Store(phone.Folder),
                () => true,
                (isConnected, uri, cookie, mail, expiresAfter) => ConnectorFactory.Create(isConnected, uri, Backend.Context, cookie, mail, expiresAfter),
                "MERCHANT_ID_PLACEHOLDER",
                SimulatedLocks.NewBluetooth(),
                new NORTENIX.Services.Permissions.Essentials.Permissions(),
                new ServicesContainerMutable<IGeolocation>(new IGeolocation[] { new SimulatedGeolocationService(phone), new LastKnownGeolocationService(phone) }, null),
                null,
                phone,
                phone,
                null,
                currentVersion: version ?? new Version(3, 0, 301),
                lastVersion: JsonSettingsDictionary.GetAppVersion(saved),
                whatsNewShownInVersion: JsonSettingsDictionary.GetWhatsNew(saved) ?? JsonSettingsDictionary.GetAppVersion(saved));
        }
    }
}
