/*
 * Shows account management in a web view, sending links that end in .pdf to the external browser
 * instead. While a page loads, the whole page is disabled and a spinner runs; the Navigated
 * handler undoes both. A failed load is logged and replaced by an inline German error message. The
 * view model gets the active user's session cookie, the merchant id and the host of the next
 * active URI.
 */
using System;

using Serilog;
using Serilog.Core;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NORTENIX.Model.Device;
using NORTENIX.ViewModel.Login;

namespace NORTENIX.View.CopriWebView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageAccountPage : ContentPage
    {
        public ManageAccountPage()
        {
            InitializeComponent();

            ManageAccount.Navigating += (sender, ev) =>
            {
                // The upper-cased URL makes the PDF check case-insensitive. PDF links go to the
                // external browser instead of the web view and never show the spinner or disable
                // the page.
                if (ev.Url.ToUpper().EndsWith(".PDF"))
                {
                    // Cancelling keeps the web view on its current page, so no Navigated event
                    // follows to reset state.
                    ev.Cancel = true;
                    DependencyService.Get<IExternalBrowserService>().OpenUrl(ev.Url);
                }
                else
                {
                    // Input stays blocked until the Navigated handler re-enables the page.
                    IsEnabled = false;
                    ActivityIndicatorLoading.IsVisible = true;
                    ActivityIndicatorLoading.IsRunning = true;
                }
            };

            ManageAccount.Navigated += (sender, ev) =>
            {
                if (ev.Result == WebNavigationResult.Success)
                {
                    IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
                else
                {
                    Log.ForContext<ManageAccountPage>()!.Error("Navigation did not succeed.{@Event}{@Sender}", ev, sender);

                    // Showing inline HTML keeps the user on this page with a readable hint instead
                    // of a blank or platform error view.
                    ManageAccount.Source = new HtmlWebViewSource { Html = "<html><b>Kann persönliche Daten nicht anzeigen/ verwalten!</b><br>Verbindung mit Internet ok?</html>" };

                    // Both branches re-enable the page, so a failed load never leaves it locked.
                    IsEnabled = true;
                    ActivityIndicatorLoading.IsVisible = false;
                    ActivityIndicatorLoading.IsRunning = false;
                }
            };

            // The binding context is set after both handlers are attached, so any load it starts
            // is already tracked by them.
            ManageAccount.BindingContext = new ManageAccountViewModel(App.ModelRoot.ActiveUser.SessionCookie, Model.NortenixApp.MerchantId, App.ModelRoot.NextActiveUri.Host);
        }
    }
}
