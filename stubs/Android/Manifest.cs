// Stand-in for Mono.Android: what the phone knows of the installed app. It reads the app's
// AndroidManifest.xml beside the running program (package name, version, label) and keeps the
// app's data in a folder of its own, named after the package.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.PM
{
    internal sealed class AppManifest
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly Lazy<AppManifest> current = new Lazy<AppManifest>(Load);

        private AppManifest(string packageName, string versionName, int versionCode, string label)
        {
            PackageName = packageName;
            VersionName = versionName;
            VersionCode = versionCode;
            Label = label;
            DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), packageName);
            Directory.CreateDirectory(DataDir);
        }

        public static AppManifest Current => current.Value;

        public string PackageName { get; }

        public string VersionName { get; }

        public int VersionCode { get; }

        /// <summary>The app's name as the phone shows it (null if the manifest names a resource).</summary>
        public string Label { get; }

        /// <summary>The app's own data folder.</summary>
        public string DataDir { get; }

        private static AppManifest Load()
        {
            var entry = Assembly.GetEntryAssembly()?.GetName();
            string path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
            {
                // No manifest (a test host): the program's name and version stand for the package.
                return new AppManifest((entry?.Name ?? "app").ToLowerInvariant(), entry?.Version?.ToString(3) ?? "1.0", 1, null);
            }
            var manifest = XDocument.Load(path).Root;
            string label = manifest.Element("application")?.Attribute(AndroidNs + "label")?.Value;
            return new AppManifest(
                manifest.Attribute("package")?.Value ?? (entry?.Name ?? "app").ToLowerInvariant(),
                manifest.Attribute(AndroidNs + "versionName")?.Value ?? "1.0",
                int.TryParse(manifest.Attribute(AndroidNs + "versionCode")?.Value, out int code) ? code : 1,
                label != null && label.StartsWith("@") ? null : label);
        }
    }
}
