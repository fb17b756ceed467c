/*
 * Shows a web page in a web view, greying out the page and running a loading indicator during each
 * navigation. When a load fails, the event is logged and an inline HTML message replaces the page.
 */
using Serilog;
using NORTENIX.Model;
using NORTENIX.ViewModel.CopriWebView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.CopriWebView
{
    /// <summary>
    /// Page to show password forgotten page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordForgottenPage : ContentPage
    {
        /// <summary>
        /// constructor
        /// </summary>
        public PasswordForgottenPage()
        {
            InitializeComponent();
            // The handlers are attached before the binding context is set at the end, so the first
            // load is already covered.
            PasswordForgottenWebView.Navigating += (object sender, WebNavigatingEventArgs ev) =>
            {
                this.IsEnabled = false;
                ActivityIndicatorLoading.IsVisible = true;
                ActivityIndicatorLoading.IsRunning = true;
            };
            PasswordForgottenWebView.Navigated += (object sender, WebNavigatedEventArgs ev) =>
            {
                // Whatever the result, the page is re-enabled and the indicator stopped, so a
                // failed load cannot leave the page locked.
                if (ev.Result == WebNavigationResult.Success)
                {
                    this.IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
                else
                {
                    Log.ForContext<PasswordForgottenPage>().Error("Navigation did not succeed. {@Event}", ev);
                    // The failure message is built locally, so it can show without a network
                    // connection.
                    PasswordForgottenWebView.Source =
                        new HtmlWebViewSource() { Html = "<html><b>Kann Passwort vergessen Seite nicht anzeigen!</b><br>Verbindung mit Internet ok?</html>" };
                    this.IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
            };
            // The view model gets the merchant id and only the host part of the next active URI.
            PasswordForgottenWebView.BindingContext = new PasswordForgottonViewModel(NortenixApp.MerchantId, NORTENIX.App.ModelRoot.NextActiveUri.Host);
        }
    }
}
