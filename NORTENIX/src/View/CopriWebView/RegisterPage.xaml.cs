/*
 * Shows the registration site in a web view after clearing web view cookies through the platform
 * service. Each navigation disables the page and shows a spinner until it finishes. A failed load
 * is logged and replaced with an inline German error message. Unlike account management, no
 * session cookie is passed to the view model.
 */
using Serilog;
using Serilog.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORTENIX.ViewModel.CopriWebView;
using NORTENIX.Model.Device;

namespace NORTENIX.View.CopriWebView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            // This runs before InitializeComponent creates the web view from XAML.
            DependencyService.Get<IWebView>().ClearCookies();
            InitializeComponent();

            RegisterView.Navigating += (sender, ev) =>
            {
                // Unlike account management, there is no PDF check here, so every link loads
                // inside this web view.
                IsEnabled = false;
                ActivityIndicatorLoading.IsVisible = true;
                ActivityIndicatorLoading.IsRunning = true;
            };

            RegisterView.Navigated += (sender, ev) =>
            {
                if (ev.Result == WebNavigationResult.Success)
                {
                    IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
                else
                {
                    Log.ForContext<RegisterPage>()!.Error("Navigation did not succeed. {@Event}", ev);

                    RegisterView.Source = new HtmlWebViewSource { Html = "<html><b>Kann Anmeldeseite nicht anzeigen</b>!<br>Verbindung mit Internet ok?</html>" };

                    // Re-enabling in the failure branch too keeps the page usable after a failed
                    // load.
                    IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
            };

            RegisterView.BindingContext = new RegisterPageViewModel(Model.NortenixApp.MerchantId, App.ModelRoot.NextActiveUri.Host);
        }
    }
}
