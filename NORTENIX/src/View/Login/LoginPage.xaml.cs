/*
 * Code-behind for the login screen: the constructor builds a LoginPageViewModel, binds it to
 * LoginPageView and passes this page to it as the IViewService it calls for alerts and navigation.
 * Alerts are shown on the application's current main page rather than on this page. Route
 * navigation goes through the Shell, while pushes use this page's own Navigation stack.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.Model;
using NORTENIX.Model.Device;
using NORTENIX.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IViewService
    {
        public LoginPage()
        {
            InitializeComponent();

            // The view model receives the app's model root, a callback that opens a URL through
            // the IExternalBrowserService registered with DependencyService, and this page as its
            // view service.
            LoginPageViewModel oLoginPageViewModel = new LoginPageViewModel(App.ModelRoot, p_oUrl => 
            {
                DependencyService.Get<IExternalBrowserService>().OpenUrl(p_oUrl);
            }, this);
            LoginPageView.BindingContext = oLoginPageViewModel;
        }

        public async Task DisplayAlert(string p_strTitle, string p_strMessage, string p_strCancel)
        {
            await Application.Current.MainPage.DisplayAlert(p_strTitle, p_strMessage, p_strCancel);
        }

        public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
        {
            await Application.Current.MainPage.DisplayAlert(title, $"{message}\r\nDetails:\r\n{details}", cancel);
        }

        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
        {
            // With details null or empty, only the message is shown, and a null message becomes an
            // empty body; otherwise message "Failed" and details "Timeout" give
            // "Failed\r\nDetails:\r\nTimeout".
            string body = string.IsNullOrEmpty(details)
                ? message ?? ""
                : $"{message}\r\nDetails:\r\n{details}";
            return await Application.Current.MainPage.DisplayAlert(title, body, accept, cancel);
        }

        public async Task ShowPage(string route)
        {
            await Shell.Current.GoToAsync(route);
        }

        public async Task PushModalAsync(ViewTypes typeOfPage)
        {
            // The enum value is mapped to a page type, which is then created through its
            // parameterless constructor.
            await Navigation.PushModalAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(typeOfPage)));
        }

        public Task PopModalAsync()
        {
            throw new NotSupportedException();
        }

        public async Task PushAsync(ViewTypes p_oTypeOfPage)
        {
            await Navigation.PushAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(p_oTypeOfPage)));
        }

        public Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            throw new NotSupportedException();
        }
    }
}
