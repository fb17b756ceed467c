using System;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Essentials;

// ReSharper disable once CheckNamespace
namespace NORTENIX.Services.Permissions.Essentials
{
    public class Permissions : ILocationPermission
    {
        public async Task<Status> CheckStatusAsync()
        {
            var status = await global::Xamarin.Essentials.Permissions.CheckStatusAsync<global::Xamarin.Essentials.Permissions.LocationWhenInUse>();

            switch (status)
            {
                case global::Xamarin.Essentials.PermissionStatus.Granted:
                    return Status.Granted;
                // Checked after Granted and before the rationale case, so on iOS a denial always
                // needs the settings UI.
                case PermissionStatus.Denied when DeviceInfo.Platform == DevicePlatform.iOS:
                    // iOS requires MOSTLY settings UI for initial and all access because it counts number of requests
                    // However, it counts only if requested and denied from the app. If requested from app and settings change INSIDE the app, it doesn't count!
                    return Status.DeniedRequiresSettingsUI;
                // Matches any status, so it must stay below the Granted and iOS cases: if the
                // platform suggests a rationale, a new request can still be made.
                case var _
                    when global::Xamarin.Essentials.Permissions.ShouldShowRationale<
                        global::Xamarin.Essentials.Permissions.LocationWhenInUse>():
                    return Status.Denied;
                // Denied without a rationale is treated as never asked, so the caller may request
                // again.
                case PermissionStatus.Unknown:
                case PermissionStatus.Denied:
                    return Status.Unknown;
                // Remaining statuses such as Disabled or Restricted can only be changed in the
                // settings.
                default:
                    return Status.DeniedRequiresSettingsUI;
            }
        }


        public async Task<Status> RequestAsync()
        {
            var status =
                await global::Xamarin.Essentials.Permissions.RequestAsync<global::Xamarin.Essentials.Permissions.LocationWhenInUse>();

            switch (status)
            {
                case global::Xamarin.Essentials.PermissionStatus.Unknown:
                    return Status.Unknown;
                case global::Xamarin.Essentials.PermissionStatus.Denied:
                    return Status.Denied;
                case global::Xamarin.Essentials.PermissionStatus.Granted:
                    return Status.Granted;
                default:
                    return Status.DeniedRequiresSettingsUI;
            }
        }


        /// <summary>
        /// Always returns true because ShowSettingsUI gives no result.
        /// </summary>
        public bool OpenAppSettings()
        {
            AppInfo.ShowSettingsUI();
            return true;
        }
    }
}
