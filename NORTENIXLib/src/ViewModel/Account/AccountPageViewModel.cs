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

namespace NORTENIX.ViewModel.Account
{
    /// <summary>
    /// The rider's account: who is logged in, the page to manage the personal data, and log out.
    /// </summary>
    public class AccountPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private NortenixApp NortenixApp { get; }
        private IViewService ViewService { get; }

        public AccountPageViewModel(NortenixApp nortenixApp, IViewService viewService)
        {
            NortenixApp = nortenixApp ?? throw new ArgumentException("Can not instantiate account page view model- object. No nortenix app object available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate account page view model- object. No view available.");
        }

        public string Mail => NortenixApp.ActiveUser.Mail ?? string.Empty;

        public string LoggedInInfo => NortenixApp.ActiveUser.IsLoggedIn
            ? string.Format(AppResources.MarkingLoggedInStateInfoLoggedIn, Mail)
            : AppResources.MarkingLoggedInStateInfoNotLoggedIn;

        /// <summary>
        /// The page stays while the rider logs in and out elsewhere, so it reads the rider anew.
        /// </summary>
        public void OnAppearing()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mail)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoggedInInfo)));
        }

        public ICommand OnManageAccountRequest => new Command(async () => await ManageAccount());

        public ICommand OnLogoutRequest => new Command(async () => await Logout());

        private async Task ManageAccount()
        {
            try
            {
                await ViewService.PushAsync(ViewTypes.ManageAccountPage);
            }
            catch (Exception e)
            {
                Log.ForContext<AccountPageViewModel>().Error("Opening manage account page failed. {Exception}", e);
            }
        }

        /// <summary>
        /// Ends the session at the backend, then here, and goes to the map. Without a connection
        /// the rider stays logged in; a session the backend no longer knows ends here anyway.
        /// </summary>
        private async Task Logout()
        {
            try
            {
                await NortenixApp.GetConnector(NortenixApp.GetIsConnected()).Command.DoLogout();
            }
            catch (WebConnectFailureException e)
            {
                Log.ForContext<AccountPageViewModel>().Information("Logout failed, no connection. {Exception}", e);
                await ViewService.DisplayAlert(AppResources.MessageLogoutErrorTitle, $"{e.Message}\r\n{WebConnectFailureException.GetHintToPossibleExceptionsReasons}", AppResources.MessageAnswerOk);
                return;
            }
            catch (Exception e)
            {
                Log.ForContext<AccountPageViewModel>().Information("Logout at backend failed, logging out anyway. {Exception}", e);
            }

            NortenixApp.ActiveUser.Logout();
            NortenixApp.UpdateConnector();
            OnAppearing();
            await ViewService.ShowPage("//MapPage");
        }
    }
}
