/*
 * Tests the login and account view models on a model built by AppStart, with a view service that
 * records the alerts shown and the pages opened. Login runs in the background, so the tests wait
 * with Eventually for its navigation or alert. The last test builds the register, password and
 * account web page addresses from the merchant id and the backend's host, and fetches each one.
 * That test then logs out and expects the account page to stop answering with success.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using NORTENIX.MultilingualResources;
using NORTENIX.Tests.Connector;
using NORTENIX.Tests.Model;
using NORTENIX.View;
using NORTENIX.ViewModel;
using NORTENIX.ViewModel.Account;
using NORTENIX.ViewModel.CopriWebView;
using NORTENIX.ViewModel.Login;
using Xunit;
using static NORTENIX.Tests.Model.AppStart;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// The login and account pages and the backend's web pages they open.
    /// </summary>
    [Collection("CopriServer")]
    public class LoginTests
    {
        private readonly TestViewService view = new TestViewService();
        private readonly Phone phone = new Phone();

        [Fact]
        public void WithAFieldEmptyLoginIsNotOffered()
        {
            // Login is offered only once both mail and password are filled in.
            var login = new LoginPageViewModel(Start(phone), url => { }, view);
            Assert.True(login.IsLoggedOut);
            Assert.False(login.IsLoginRequestAllowed);

            login.MailAddress = Backend.Mail;
            Assert.False(login.IsLoginRequestAllowed);
            Assert.False(login.OnLoginRequest.CanExecute(null));

            login.Password = Backend.Password;
            Assert.True(login.OnLoginRequest.CanExecute(null));
        }

        [Fact]
        public async Task ARiderLogsInAndOutOnTheAccountPage()
        {
            var app = Start(phone);
            var login = new LoginPageViewModel(app, url => { }, view);
            login.MailAddress = Backend.Mail;
            login.Password = Backend.Password;

            // The request runs in the background, so the test waits for the move to the map page
            // that follows a successful login.
            login.OnLoginRequest.Execute(null);
            await Eventually.True(() => view.Pages.Contains("//MapPage"));

            Assert.True(app.ActiveUser.IsLoggedIn);
            Assert.False(login.IsLoggedOut);
            // The test view service is expected to join an alert's title and message with a space.
            Assert.Equal($"{AppResources.MessageLoginWelcomeTitle} {string.Format(AppResources.MessageLoginWelcome, Backend.Mail)}", Assert.Single(view.Alerts));

            var account = new AccountPageViewModel(app, view);
            Assert.Contains(Backend.Mail, account.LoggedInInfo);
            account.OnManageAccountRequest.Execute(null);
            account.OnLogoutRequest.Execute(null);
            // Logout navigates to the map again, so the map page is counted twice after it.
            await Eventually.True(() => view.Pages.Count(x => x.Equals("//MapPage")) == 2);

            Assert.False(app.ActiveUser.IsLoggedIn);
            Assert.Equal(new object[] { "//MapPage", ViewTypes.ManageAccountPage, "//MapPage" }, view.Pages);
            Assert.Equal(AppResources.MarkingLoggedInStateInfoNotLoggedIn, account.LoggedInInfo);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var app = Start(phone);
            var login = new LoginPageViewModel(app, url => { }, view);
            login.MailAddress = Backend.Mail;
            login.Password = "falsch";

            login.OnLoginRequest.Execute(null);
            // The test waits both for the error alert and for the login to be allowed again, which
            // marks the end of the request.
            await Eventually.True(() => view.Alerts.Count == 1 && login.IsLoginRequestAllowed);

            Assert.Equal($"{AppResources.MessageLoginErrorTitle} {AppResources.MessageLoginRecoverPassword}", view.Alerts[0]);
            Assert.False(app.ActiveUser.IsLoggedIn);
            // A refused login opens no page.
            Assert.Empty(view.Pages);
        }

        [Fact]
        public void RegisterAndPasswordForgottenOpenTheirPages()
        {
            var login = new LoginPageViewModel(Start(phone), url => { }, view);
            Assert.True(login.IsWebViewElementsVisible);

            login.OnRegisterRequest.Execute(null);
            login.OnPasswordForgottonRequest.Execute(null);

            Assert.Equal(new object[] { ViewTypes.RegisterPage, ViewTypes.PasswordForgottenPage }, view.Pages);
        }

        [Fact]
        public async Task TheWebPagesAreOnTheBackendsHost()
        {
            // The page addresses are built from the host of the running test backend.
            var host = Backend.Server.Host;
            var connector = await Backend.LogIn();
            var cookie = connector.Command.SessionCookie;
            var register = new RegisterPageViewModel("MERCHANT_ID_PLACEHOLDER", host);
            var password = new PasswordForgottonViewModel("MERCHANT_ID_PLACEHOLDER", host);
            var account = new ManageAccountViewModel(cookie, "MERCHANT_ID_PLACEHOLDER", host);

            Assert.Equal($"https://{host}/app/register?merchant_id=MERCHANT_ID_PLACEHOLDER", register.Uri);
            Assert.Equal($"https://{host}/app/password-forgotten?merchant_id=MERCHANT_ID_PLACEHOLDER", password.Uri);
            // The account address carries the session cookie, so the page opens for this login.
            Assert.Equal($"https://{host}/app/account?authcookie={cookie}&merchant_id=MERCHANT_ID_PLACEHOLDER", account.Uri);

            using var client = new HttpClient();
            foreach (var uri in new[] { register.Uri, password.Uri, account.Uri })
            {
                Assert.True((await client.GetAsync(uri)).IsSuccessStatusCode, uri);
            }
            await connector.Command.DoLogout();
            // After logout the cookie is no longer valid, so the account page no longer answers
            // with success.
            Assert.False((await client.GetAsync(account.Uri)).IsSuccessStatusCode);
        }
    }
}
