/*
 * Maps the Plugin.Permissions location permission onto the app's own Status values, both when
 * reading the current state and when prompting, and opens app settings through the same plugin.
 * Callers see only Status, never the plugin's enum, so this class can be swapped for another
 * ILocationPermission.
 */
using System;
using System.Threading.Tasks;
using Serilog;

// ReSharper disable once CheckNamespace
namespace NORTENIX.Services.Permissions.Plugin
{
    public class Permissions : ILocationPermission
    {
        public async Task<Status> CheckStatusAsync()
        {
            var status = await global::Plugin.Permissions.CrossPermissions.Current.
                CheckPermissionStatusAsync<global::Plugin.Permissions.LocationPermission>();

            switch (status)
            {
                // Check and request share one mapping table, so a caller can treat both results
                // alike.
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Denied:
                    return Status.Denied;
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Granted:
                    return Status.Granted;
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Unknown:
                    return Status.Unknown;
                // Any plugin status besides Denied, Granted and Unknown is treated as needing the
                // settings UI.
                default:
                    return Status.DeniedRequiresSettingsUI;
            }
        }


        /// <summary>
        /// Awaits the plugin's request call and then maps its result exactly as CheckStatusAsync
        /// does.
        /// </summary>
        public async Task<Status> RequestAsync()
        {
            var status = await global::Plugin.Permissions.CrossPermissions.Current.
                RequestPermissionAsync<global::Plugin.Permissions.LocationPermission>();

            switch (status)
            {
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Denied:
                    return Status.Denied;
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Granted:
                    return Status.Granted;
                case global::Plugin.Permissions.Abstractions.PermissionStatus.Unknown:
                    return Status.Unknown;
                default:
                    return Status.DeniedRequiresSettingsUI;
            }
        }


        /// <summary>
        /// The plugin's boolean result is returned unchanged.
        /// </summary>
        public bool OpenAppSettings()
        {
            return global::Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
        }
    }
}
