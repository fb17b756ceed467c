// Stand-in for Mono.Android: activities, their attribute and the application's context.
using System;
using System.Threading;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Activity : Android.Content.ContextWrapper
    {
        /// <summary>Whether Finish was called: the launcher then ends the app.</summary>
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// The lifecycle callbacks do nothing in this stub, while Android's Activity versions do
        /// framework work that subclasses reach through their base calls.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>The back key.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => IsFinishing = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Android.Content.ContextWrapper
    {
        /// <summary>The application's context.</summary>
        public static Android.Content.Context Context { get; } = new Application();

        /// <summary>The main thread's context, null before the launcher or Forms.Init set it up.</summary>
        public static SynchronizationContext SynchronizationContext => Xamarin.Forms.Platform.Android.MainLoop.Current?.Context;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public static class Environment
    {
        /// <summary>This phone's only volume is built in.</summary>
        public static bool InvokeIsExternalStorageRemovable(Java.IO.File path) => false;

        /// <summary>
        /// Returns true for any path in this stub, where Android asks the storage volume.
        /// </summary>
        public static bool InvokeIsExternalStorageEmulated(Java.IO.File path) => true;
    }

    /// <summary>The phone's make and system version.</summary>
    public static class Build
    {
        public static string Manufacturer => "Stand-in";

        public static string Model => "Text screen";

        /// <summary>
        /// Fixed values in this stub, where Android reports the running system's release and API
        /// level.
        /// </summary>
        public static class VERSION
        {
            public static string Release => "11";

            public static int SdkInt => 30;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device id is a random 64-bit number made once and kept in the app's data folder.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name other than AndroidId gives null in this stub, where Android returns the
                // stored setting.
                if (name != AndroidId)
                {
                    return null;
                }
                string path = System.IO.Path.Combine(AppManifest.Current.DataDir, "android_id");
                lock (typeof(Secure))
                {
                    if (!System.IO.File.Exists(path))
                    {
                        System.IO.File.WriteAllText(path, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    }
                    return System.IO.File.ReadAllText(path).Trim();
                }
            }
        }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>
        /// Only GPS can be switched off here; the network provider always counts as enabled, while
        /// Android asks the system's location settings.
        /// </summary>
        private static volatile bool isGpsEnabled = true;

        internal static LocationManager Instance { get; } = new LocationManager();

        /// <summary>GPS is on unless switched off (the screen's "gps off").</summary>
        public bool IsProviderEnabled(string provider) => provider != GpsProvider || isGpsEnabled;

        /// <summary>Switches the phone's GPS on or off.</summary>
        public static void SetGpsEnabled(bool enabled) => isGpsEnabled = enabled;
    }
}

namespace Android.Webkit
{
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>The cookies of the screen's web views.</summary>
        internal System.Net.CookieContainer Cookies { get; } = new System.Net.CookieContainer();

        [Obsolete("deprecated")]
        public void RemoveAllCookie()
        {
            foreach (System.Net.Cookie cookie in Cookies.GetAllCookies())
            {
                cookie.Expired = true;
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Nothing to update: there are no packaged resources.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
