/*
 * Shows bike information as a swipeable carousel whose pages come from a view model, and gives
 * that view model the dialog and navigation services it asks for through IViewService. Alerts are
 * shown on the application's main page, action sheets on this page, and route navigation goes
 * through the current Shell.
 */
using System;
using System.Threading.Tasks;
using NORTENIX.ViewModel.Info.BikeInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.Info.BikeInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikeInfoCarouselPage : CarouselPage, IViewService
    {
        public BikeInfoCarouselPage()
        {
            this.InitializeComponent();

            // The lambda maps a resource name to an embedded image, so "bike.png" becomes the
            // helper's prefix followed by "Images.bike.png". Passing this lets the view model call
            // back into the page for dialogs.
            this.ItemsSource = new BikeInfoViewModel((resourceName) => ImageSource.FromResource(ViewModel.ViewModelResourceHelper.RessourcePrefix + "Images." + resourceName), this).CarouselItems;
        }

        public async Task DisplayAlert(string p_strTitle, string p_strMessage, string p_strCancel)
        {
            await Application.Current.MainPage.DisplayAlert(p_strTitle, p_strMessage, p_strCancel);
        }

        public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
        {
            // The message and details are joined with CRLF line breaks under a "Details:" header.
            await Application.Current.MainPage.DisplayAlert(title, $"{message}\r\n" + "Details:\r\n" + details, cancel);
        }

        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
        {
            // When details are null or empty, only the message is shown. A null result falls back
            // to an empty string.
            return await Application.Current.MainPage.DisplayAlert(title, (string.IsNullOrEmpty(details) ? message : $"{message}\r\n" + "Details:\r\n" + details) ?? "", accept, cancel);
        }

        Task<string> IViewService.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }

        public async Task<bool> DisplayAlert(string p_strTitle, string p_strMessage, string p_strAccept, string p_strCancel)
        {
            return await Application.Current.MainPage.DisplayAlert(p_strTitle, p_strMessage, p_strAccept, p_strCancel);
        }

        public async Task ShowPage(string route)
        {
            await Shell.Current.GoToAsync(route);
        }

        public Task PushModalAsync(ViewTypes p_oTypeOfPage)
        {
            // These members throw NotSupportedException, so callers of this service cannot use
            // modal pages, stack navigation or the feedback popup.
            throw new NotSupportedException();
        }

        public Task PopModalAsync()
        {
            throw new NotSupportedException();
        }

        public Task PushAsync(ViewTypes p_oTypeOfPage)
        {
            throw new NotSupportedException();
        }

        public Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            throw new NotSupportedException();
        }
    }
}
