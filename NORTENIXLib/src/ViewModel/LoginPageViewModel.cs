/*
 * Keeps the mail and password inputs and logs in through the app connector with the device
 * identifier. Success records the account in ActiveUser, updates the connector, clears the
 * password, greets the rider and routes to the map. Refused credentials, a lost connection and any
 * other failure each get their own alert. Login state and a private running flag feed
 * IsLoginRequestAllowed, which is re-raised together with the command's can-execute on every
 * change. Other commands push the register and password-forgotten pages, and the register info can
 * open the fees page in the external browser.
 */
using Serilog;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.Model;
using NORTENIX.MultilingualResources;
using NORTENIX.Repository.Exception;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel
{
    /// <summary>
    /// Logs the rider in with mail and password, and opens the register and password forgotten
    /// pages.
    /// </summary>
    public class LoginPageViewModel : INotifyPropertyChanged
    {
        private string mailAddress = string.Empty;
        private string password = string.Empty;
        /// <summary>
        /// A plain field with no notification of its own, so every write is followed by
        /// OnLoginRequestAllowedChanged.
        /// </summary>
        private bool isRunning;

        public event PropertyChangedEventHandler PropertyChanged;

        private NortenixApp NortenixApp { get; }
        private Action<string> OpenUrlInExternalBrowser { get; }
        private IViewService ViewService { get; }

        public LoginPageViewModel(NortenixApp nortenixApp, Action<string> openUrlInExternalBrowser, IViewService viewService)
        {
            NortenixApp = nortenixApp ?? throw new ArgumentException("Can not instantiate login page view model- object. No nortenix app object available.");
            OpenUrlInExternalBrowser = openUrlInExternalBrowser ?? throw new ArgumentException("Can not instantiate login page view model- object. No browser available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate login page view model- object. No view available.");
            OnLoginRequest = new Command(async () => await Login(), () => IsLoginRequestAllowed);
            // A rider already logged in sees their mail filled in; logging in stays disallowed
            // because IsLoggedOut is false.
            if (NortenixApp.ActiveUser.IsLoggedIn)
            {
                mailAddress = NortenixApp.ActiveUser.Mail;
            }
        }

        public string MailAddress
        {
            get => mailAddress;
            set
            {
                // Null becomes empty, so Trim in IsLoginRequestAllowed and Login cannot fail.
                mailAddress = value ?? string.Empty;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MailAddress)));
                OnLoginRequestAllowedChanged();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                // The password is never trimmed: spaces count toward its length and are sent as
                // typed.
                password = value ?? string.Empty;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
                OnLoginRequestAllowedChanged();
            }
        }

        public bool IsLoggedOut => !NortenixApp.ActiveUser.IsLoggedIn;

        /// <summary>
        /// Logging in needs both mail and password, and no login running.
        /// </summary>
        public bool IsLoginRequestAllowed => IsLoggedOut && !isRunning && MailAddress.Trim().Length > 0 && Password.Length > 0;

        public ICommand OnLoginRequest { get; }

        /// <summary>
        /// Follows IsLoggedOut, so it is only re-raised from OnLoggedInChanged.
        /// </summary>
        public bool IsWebViewElementsVisible => IsLoggedOut;

        public bool IsRegisterTargetsInfoVisible => IsLoggedOut;

        /// <summary>
        /// What an account is good for, with a link to the fees page when its path is known.
        /// </summary>
        public FormattedString RegisterTargetsInfo
        {
            get
            {
                // Rebuilt on every read, with fresh spans and tap commands.
                var info = new FormattedString();
                info.Spans.Add(new Span { Text = AppResources.MarkingLoginInstructionsNortenixCynotroTitle + "\r\n", FontAttributes = FontAttributes.Bold });
                info.Spans.Add(new Span { Text = AppResources.MarkingLoginInstructionsNortenixCynotroMessage });
                if (!string.IsNullOrEmpty(NortenixApp.ResourceUrls.FeesResourcePath))
                {
                    // The host comes from NextActiveUri and the path from the resource URLs,
                    // joined with a single slash.
                    var url = $"https://{NortenixApp.NextActiveUri.Host}/{NortenixApp.ResourceUrls.FeesResourcePath}";
                    var link = new Span { Text = " " + AppResources.MarkingFeesAndBikes, TextDecorations = TextDecorations.Underline };
                    // The tap goes through OpenUrl, which logs browser failures instead of
                    // throwing.
                    link.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenUrl(url)) });
                    info.Spans.Add(link);
                }
                return info;
            }
        }

        public ICommand OnRegisterRequest => new Command(async () => await Push(ViewTypes.RegisterPage));

        public ICommand OnPasswordForgottonRequest => new Command(async () => await Push(ViewTypes.PasswordForgottenPage));

        private void OnLoginRequestAllowedChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoginRequestAllowed)));
            ((Command)OnLoginRequest).ChangeCanExecute();
        }

        /// <summary>
        /// Raises every property derived from the login state, then the login command's state.
        /// </summary>
        private void OnLoggedInChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoggedOut)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWebViewElementsVisible)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRegisterTargetsInfoVisible)));
            OnLoginRequestAllowedChanged();
        }

        private async Task Login()
        {
            // Checked again because a command can be executed without consulting its can-execute.
            if (!IsLoginRequestAllowed)
                return;

            try
            {
                // Set and announced before the await, so the login button is disabled while the
                // request runs.
                isRunning = true;
                OnLoginRequestAllowedChanged();

                var account = await NortenixApp.GetConnector(NortenixApp.GetIsConnected()).Command.DoLogin(MailAddress.Trim(), Password, NortenixApp.SmartDevice.Identifier);
                NortenixApp.ActiveUser.Login(account);
                // Runs only after ActiveUser.Login has recorded the account.
                NortenixApp.UpdateConnector();
                // Going through the setter re-raises the login state for the now empty password.
                Password = string.Empty;
                Log.ForContext<LoginPageViewModel>().Information("User {Mail} logged in.", account.Mail);
            }
            catch (InvalidAuthorizationResponseException e)
            {
                Log.ForContext<LoginPageViewModel>().Information("Login refused. {Exception}", e);
                // A refused login suggests recovering the password.
                await ViewService.DisplayAlert(AppResources.MessageLoginErrorTitle, AppResources.MessageLoginRecoverPassword, AppResources.MessageAnswerOk);
                return;
            }
            catch (WebConnectFailureException e)
            {
                Log.ForContext<LoginPageViewModel>().Information("Login failed, no connection. {Exception}", e);
                // A connection failure shows the exception type's hint on possible reasons.
                await ViewService.DisplayAlert(AppResources.MessageLoginConnectionErrorTitle, string.Format(AppResources.MessageLoginConnectionErrorMessage, WebConnectFailureException.GetHintToPossibleExceptionsReasons), AppResources.MessageAnswerOk);
                return;
            }
            catch (Exception e)
            {
                Log.ForContext<LoginPageViewModel>().Error("Login failed. {Exception}", e);
                await ViewService.DisplayAlert(AppResources.MessageLoginErrorTitle, e.Message, AppResources.MessageAnswerOk);
                return;
            }
            finally
            {
                // Runs on every path, including the returns in the catches, so the running flag is
                // cleared and the bindings are refreshed after failures too.
                isRunning = false;
                OnLoggedInChanged();
            }

            // Reached only after success, since each catch returns.
            await ViewService.DisplayAlert(AppResources.MessageLoginWelcomeTitle, string.Format(AppResources.MessageLoginWelcome, NortenixApp.ActiveUser.Mail), AppResources.MessageAnswerOk);
            await ViewService.ShowPage("//MapPage");
        }

        private async Task Push(ViewTypes page)
        {
            try
            {
                await ViewService.PushAsync(page);
            }
            catch (Exception e)
            {
                // Failures are only logged; no alert is shown.
                Log.ForContext<LoginPageViewModel>().Error("Opening page {Page} failed. {Exception}", page, e);
            }
        }

        private void OpenUrl(string url)
        {
            try
            {
                // The delegate comes from the caller and may throw, so it is guarded here.
                OpenUrlInExternalBrowser(url);
            }
            catch (Exception e)
            {
                Log.ForContext<LoginPageViewModel>().Error("Opening {Url} in browser failed. {Exception}", url, e);
            }
        }
    }
}
