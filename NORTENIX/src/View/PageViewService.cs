/*
 * Implements the view service for a page built in code. Alerts go to the application's current
 * main page rather than the wrapped page, while the action sheet, modal and stack navigation and
 * the feedback popup go through the wrapped page. ShowPage navigates through the current Shell by
 * route. Pages to push are created by reflection from a view type through the type provider.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;

namespace NORTENIX.View
{
    /// <summary>
    /// A page's view service for its view model, for the pages that are built in code: alerts
    /// on the main page, navigation from the page.
    /// </summary>
    public class PageViewService : IViewService
    {
        private readonly Page m_oPage;

        public PageViewService(Page page) => m_oPage = page;

        public async Task DisplayAlert(string title, string message, string cancel)
            => await Application.Current.MainPage.DisplayAlert(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);

        public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
            => await Application.Current.MainPage.DisplayAlert(title, message + "\r\nDetails:\r\n" + details, cancel);

        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
            => await Application.Current.MainPage.DisplayAlert(title, string.IsNullOrEmpty(details) ? message ?? "" : message + "\r\nDetails:\r\n" + details, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => m_oPage.DisplayActionSheet(title, cancel, destruction, buttons);

        public async Task ShowPage(string route) => await Shell.Current.GoToAsync(route);

        public async Task PushModalAsync(ViewTypes typeOfPage)
            => await m_oPage.Navigation.PushModalAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(typeOfPage)));

        public async Task PopModalAsync() => await m_oPage.Navigation.PopModalAsync();

        public async Task PushAsync(ViewTypes typeOfPage)
            => await m_oPage.Navigation.PushAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(typeOfPage)));

        public async Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
            => await m_oPage.Navigation.ShowPopupAsync(new FeedbackPopup(co2Saving));
    }
}
