/*
 * Builds the account page in code. A view model, made from the app's model root and a view service
 * for this page, becomes the binding context. Two labels bind to its mail and login info, and two
 * buttons bind to its manage and logout commands. Each appearance of the page is passed on to the
 * view model.
 */
using NORTENIX.MultilingualResources;
using NORTENIX.ViewModel.Account;
using Xamarin.Forms;

namespace NORTENIX.View.Account
{
    /// <summary>
    /// The rider's account: mail, managing the personal data on the web, log out.
    /// </summary>
    public class AccountPage : ContentPage
    {
        private readonly AccountPageViewModel m_oViewModel;

        public AccountPage()
        {
            Title = AppResources.MarkingAccount;
            m_oViewModel = new AccountPageViewModel(App.ModelRoot, new PageViewService(this));
            // Set on the page before the children exist; the children inherit it once they are
            // placed in Content, so their bindings resolve against this view model.
            BindingContext = m_oViewModel;

            var mail = new Label();
            mail.SetBinding(Label.TextProperty, nameof(AccountPageViewModel.Mail));
            var info = new Label();
            info.SetBinding(Label.TextProperty, nameof(AccountPageViewModel.LoggedInInfo));
            var manage = new Button { Text = AppResources.MessageAccountPageManagePersonalData };
            manage.SetBinding(Button.CommandProperty, nameof(AccountPageViewModel.OnManageAccountRequest));
            var logout = new Button { Text = AppResources.MessageAccountPageManageLogout };
            logout.SetBinding(Button.CommandProperty, nameof(AccountPageViewModel.OnLogoutRequest));
            Content = new StackLayout { Padding = 10, Children = { mail, info, manage, logout } };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base on every appearance, not only once at construction.
            m_oViewModel.OnAppearing();
        }
    }
}
