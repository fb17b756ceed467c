// Stand-in for Xamarin.Essentials on Android: Platform.Init marks the activity's thread as the
// app's main thread (from then on DeviceInfo.Platform is Android); the phone's make and version and
// work sent to the main thread come from the Android stand-in.
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        public static void Init(Activity activity, Bundle bundle) => SetMainThread();

        /// <summary>Permissions are granted once requested; nothing waits for this answer.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static partial class MainThread
    {
        /// <summary>Runs the action on the main thread: at once there, else posted to it.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var mainThread = Android.App.Application.SynchronizationContext;
            if (IsMainThread || mainThread == null)
            {
                action();
                return;
            }
            mainThread.Post(_ => action(), null);
        }
    }

    public static partial class DeviceInfo
    {
        public static string Manufacturer => Build.Manufacturer;

        public static string Model => Build.Model;

        public static string VersionString => Build.VERSION.Release;
    }
}
