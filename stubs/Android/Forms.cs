// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, which installs the platform services
// that Xamarin.Forms needs to run (main thread, timers, animation ticks, sizes, streams, files).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity's start: the calling thread is the app's main thread.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => Setup();

        /// <summary>
        /// For tests: the same platform without an activity, and a fresh screen. The calling thread
        /// becomes the app's main thread; set Application.Current.MainPage (or create the app) and
        /// drive it with TextScreen.Current: Execute(command), RunUntilIdle(), Render().
        /// </summary>
        public static void Init()
        {
            Setup();
            TextScreen.Current.Reset();
        }

        private static void Setup()
        {
            var loop = MainLoop.StartOnCurrentThread();
            if (!IsInitialized)
            {
                Device.PlatformServices = new AndroidPlatformServices(loop);
                Device.Info = new ScreenDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(Array.Empty<string>());
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                IsInitialized = true;
            }
            TextScreen.Current.Attach();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly MainLoop loop;

        public AndroidPlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always light here, whereas on a device this follows the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>The phone's default text sizes, in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
            => new FolderStorage(Path.Combine(global::Android.Content.PM.AppManifest.Current.DataDir, "isolated"));

        /// <summary>
        /// Prints the address instead of opening a browser, as a device would by starting a view
        /// intent.
        /// </summary>
        public void OpenUriAction(Uri uri) => TextScreen.Print($"Browser: {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication() => TextScreen.Current.Quit();

        /// <summary>A rough size; nothing is drawn.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(widthConstraint, 360), Math.Min(heightConstraint, 40)));
    }

    internal sealed class ScreenDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed in this stub and not read from a display: 1080 by 1920 pixels at a
        /// factor of 3 gives 360 by 640.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The phone's own resources: none beyond the app's.</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, whereas the Android platform fills it with its system text
        /// styles, such as the body and title styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Animation ticks, every 16 ms on the main thread while an animation runs.</summary>
    internal sealed class LoopTicker : Ticker
    {
        private readonly MainLoop loop;
        private int generation;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer()
        {
            int mine = ++generation;
            long last = Environment.TickCount64;
            loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (mine != generation)
                {
                    return false;
                }
                long now = Environment.TickCount64;
                // Ticks come from a 16 ms timer on the main loop and carry the measured elapsed
                // milliseconds, rather than following the display's frames as on a device.
                SendSignals((int)(now - last));
                last = now;
                return mine == generation;
            });
        }

        protected override void DisableTimer() => generation++;
    }

    /// <summary>The app's store for Application.Properties: a folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Path.Combine(root, path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access, share));
    }
}
