// Stand-in for Xamarin.Essentials: the platform the app runs on. It is Unknown, as on a test
// host, until Platform.Init has run.
namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
        public override bool Equals(object obj) => obj is DevicePlatform other && other.name == name;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "Unknown";
    }

    public static partial class DeviceInfo
    {
        /// <summary>
        /// Once initialised, this stub reports only Android; the real DeviceInfo.Platform reports
        /// the platform the app actually runs on.
        /// </summary>
        public static DevicePlatform Platform => Essentials.Platform.IsInitialized ? DevicePlatform.Android : DevicePlatform.Unknown;
    }
}
