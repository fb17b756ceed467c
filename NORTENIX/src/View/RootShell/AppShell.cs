/*
 * Sets up the app's root Shell by loading its XAML layout, registering a navigation route for the
 * bike info carousel page and binding the shell to a new view model.
 */
using NORTENIX.MultilingualResources;
using NORTENIX.View.Account;
using NORTENIX.View.Contact;
using NORTENIX.View.FindBike;
using NORTENIX.View.Info;
using NORTENIX.View.Info.BikeInfo;
using NORTENIX.View.Login;
using NORTENIX.View.Map;
using NORTENIX.View.MyBikes;
using NORTENIX.View.RootShell;
using NORTENIX.View.Settings;
using NORTENIX.ViewModel.RootShell;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.RootShell
{
    public partial class AppShell : Shell
    {


        public AppShell()
        {
            InitializeComponent();
            // Registering the page type under its class name lets Shell navigation reach it
            // through that route string.
            Routing.RegisterRoute(nameof(BikeInfoCarouselPage), typeof(BikeInfoCarouselPage));

            // Bindings declared in the XAML resolve against this view model once it is assigned.
            this.BindingContext = new AppShellViewModel();
        }
    }
}
