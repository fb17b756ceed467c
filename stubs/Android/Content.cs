// Stand-in for Mono.Android: the app's context (package, files, device services), intents and the
// package manager.
using System;
using System.IO;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        public virtual string PackageName => AppManifest.Current.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.IO.File FilesDir => Folder("files");

        /// <summary>One folder per storage volume; this phone has one, inside the app's data folder.</summary>
        public virtual Java.IO.File[] GetExternalFilesDirs(string type)
            => new[] { Folder(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type)) };

        /// <summary>
        /// Any name other than the location service gives null in this stub, while a device returns
        /// its other system services for their names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
            => name == LocationService ? Locations.LocationManager.Instance : null;

        /// <summary>Only the browser is installed: a view intent for a web address opens it.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                Xamarin.Forms.Platform.Android.TextScreen.Print($"Browser: {intent.Data}");
                return;
            }
            // Any intent but a view with data throws here, whereas on a device another installed
            // app that handles it would be started.
            throw new ActivityNotFoundException($"No activity found to handle {intent.Action}.");
        }

        private static Java.IO.File Folder(string relative)
        {
            string path = Path.Combine(AppManifest.Current.DataDir, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Only the app itself is installed.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = AppManifest.Current;
            // The flags are ignored and only the app's own package is found, whereas a device
            // reports every installed package and fills in what the flags ask for.
            if (packageName != manifest.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo(manifest.PackageName, manifest.VersionName, manifest.VersionCode);
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string packageName, string versionName, int versionCode)
        {
            PackageName = packageName;
            VersionName = versionName;
            VersionCode = versionCode;
        }

        public string PackageName { get; }

        public string VersionName { get; }

        public int VersionCode { get; }

        public long LongVersionCode => VersionCode;
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Density = 4096,
        LayoutDirection = 8192
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}
