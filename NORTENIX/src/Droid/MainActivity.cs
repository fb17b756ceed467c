using Android.App;
using Android.OS;
using NORTENIX.Droid.Model.Device;
using Xamarin.Forms;

namespace NORTENIX.Droid
{
    /// <summary>
    /// Starts the app: the platform first, then the Droid services the app asks for, then the app.
    /// </summary>
    [Activity(Label = "NORTENIX", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            new AppInfo(PackageManager.GetPackageInfo(PackageName, 0).VersionName);

            // Registered before App is made: its static members already ask for them.
            DependencyService.Register<NORTENIX.Model.Device.ISpecialFolder, SpecialFolder>();
            DependencyService.Register<NORTENIX.Model.Device.IAppInfo, AppInfo>();
            DependencyService.Register<NORTENIX.Model.Device.ISmartDevice, Model.Device.Device>();
            DependencyService.Register<NORTENIX.Model.Device.IGeolodationDependent, Gps>();
            DependencyService.Register<NORTENIX.Model.Device.IExternalBrowserService, ExternalBrowseService>();
            DependencyService.Register<NORTENIX.Model.Device.IWebView, Model.Device.WebView>();

            LoadApplication(new App());
        }

        /// <summary>
        /// The backdoor by which a UI test driver taps a station on the map page.
        /// </summary>
        [Java.Interop.Export("DoTapPage")]
        public void DoTapPage(string stationId) => BackdoorMethodHelpers.DoTapPage(stationId);
    }
}
