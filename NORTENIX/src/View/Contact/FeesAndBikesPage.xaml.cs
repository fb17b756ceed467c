/*
 * Tabbed page that builds its view model from the app's current host, fees and bikes resource
 * paths and caching flag, binds to it, and sends navigation on both web views through one shared
 * handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORTENIX.ViewModel.Contact;
using NORTENIX.ViewModel;

namespace NORTENIX.View.Contact
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeesAndBikesPage : TabbedPage
    {

        public FeesAndBikesPageViewModel ViewModel { get; }

        public FeesAndBikesPage()
        {
            InitializeComponent();
            // The host, paths and caching flag are read once here, so later changes to them do not
            // reach this page instance.
            ViewModel = new FeesAndBikesPageViewModel(App.ModelRoot.NextActiveUri.Host, App.ModelRoot.ResourceUrls.FeesResourcePath, App.ModelRoot.ResourceUrls.BikesResourcePath, App.ModelRoot.IsSiteCachingOn);
            BindingContext = ViewModel;

            // Both tabs' web views use the same navigation handler, so link handling is the same
            // on each tab.
            InfoRentBikeWebView.Navigating += ViewModelHelper.OnNavigating;
            InfoTypesOfBikesWebView.Navigating += ViewModelHelper.OnNavigating;

        }

        /// <summary>
        /// Wenn die "Gebühren und Räder"-Page angezeigt wird:
        /// &#10;&#09;Den Anzeigen-Prozess in "FeesAndBikesPageViewModel" anstoßen.
        /// </summary>
        protected override void OnAppearing()
        {
            ViewModel.OnAppearing();
        }
    }
}
