/*
 * Backs a contact page from which the user can mail or phone the operator of a selected station,
 * open the station selection page, or start a rating action in an external browser. The
 * constructor stores the server URI, app name, attachment factory, browser action and view
 * service, and rejects any that are missing. OnAppearing swaps in the station and raises change
 * notifications so that bound texts re-read the station's operator data. Sending mail asks through
 * dialogs whether the request concerns the operator or the app, and in the app case whether to
 * attach a file from the factory. Failures are logged and shown as alerts rather than thrown.
 */
using MonkeyCache;
using Plugin.Messaging;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using NORTENIX.Model.Device;
using NORTENIX.Model.Operator;
using NORTENIX.Model.Station;
using NORTENIX.Model.User;
using NORTENIX.View;
using NORTENIX.MultilingualResources;
using Xamarin.Essentials;

namespace NORTENIX.ViewModel.Info
{
    public class ContactPageViewModel : INotifyPropertyChanged
    {
        private IViewService ViewService { get; }
        private Uri ActiveUri { get; }
        private string AppName { get; }
        /// <summary>
        /// Starts as a NullStation so the Id comparison in OnAppearing has an object to compare
        /// against before the first station arrives.
        /// </summary>
        private IStation SelectedStation { get; set; } = new NullStation();
        private Action OpenUrlInExternalBrowser { get; }
        /// <summary>
        /// Called only after the user agrees to attach a file; the returned path becomes the
        /// attachment, and an empty result or an exception means the mail is composed without one.
        /// </summary>
        private Func<string> CreateAttachment { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ContactPageViewModel(Uri activeUri, string appName, Func<string> createAttachment, Action openUrlInExternalBrowser, IViewService viewService)
        {
            // All five dependencies are checked here, so later members use them without null
            // checks; the app name is rejected when empty as well as when null.
            ActiveUri = activeUri ?? throw new ArgumentException($"Can not instantiate contact page view model- object. No active uri available.");
            if( string.IsNullOrEmpty(appName) )
            {
                throw new ArgumentException($"Can not instantiate contact page view model- object. No app name availalbe.");
            }
            AppName = appName;
            CreateAttachment = createAttachment ?? throw new ArgumentException($"Can not instantiate contact page view model- object. No create attachment provider available.");
            ViewService = viewService ?? throw new ArgumentException($"Can not instantiate contact page view model- object. No user view service available.");
            OpenUrlInExternalBrowser = openUrlInExternalBrowser ?? throw new ArgumentException($"Can not instantiate contact page view model- object. No user external browse service available.");
        }

        public async Task OnAppearing(IStation selectedStation)
        {
            // Handing over a station with the same Id again changes nothing and raises no
            // notifications.
            if( SelectedStation?.Id == selectedStation?.Id )
            {
                return;
            }
            SelectedStation = selectedStation;
            // These properties are computed from SelectedStation on every read, so raising their
            // names is what makes bound views refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MailAddressText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OfficeHoursText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PhoneNumberText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProviderNameText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsOperatorInfoAvaliable)));
            await Task.CompletedTask;
        }

        /// <summary>
        /// A new Command is created on each read of the property, and its can-execute check reads
        /// the messenger's capability when it is queried.
        /// </summary>
        public ICommand OnMailRequest => new Command
                                         (
                                         async () => await DoSendMail(),
                                             () => IsSendMailAvailable
                                         );

        public bool IsSendMailAvailable => CrossMessaging.Current.EmailMessenger.CanSendEmail;
        public bool IsDoPhoncallAvailable => CrossMessaging.Current.PhoneDialer.CanMakePhoneCall;

        /// <summary>
        /// Each operator text falls back to an empty string when the station or its operator data
        /// is missing, which IsOperatorInfoAvaliable relies on when it tests lengths.
        /// </summary>
        public string MailAddressText => SelectedStation?.OperatorData?.MailAddressText ?? string.Empty;
        public string PhoneNumberText => SelectedStation?.OperatorData?.PhoneNumberText ?? string.Empty;
        public string OfficeHoursText => SelectedStation?.OperatorData?.Hours ?? string.Empty;
        /// <summary>
        /// An empty mail address with phone "123" gives true; both empty gives false.
        /// </summary>
        public bool IsOperatorInfoAvaliable => MailAddressText.Length > 0 || PhoneNumberText.Length > 0;

        public async Task DoSendMail()
        {
            try
            {
                // The capability is checked again because the method is public and can be called
                // without passing through the command's can-execute gate.
                if( !IsSendMailAvailable )
                {
                    return;
                }
                // A true result composes a plain mail to the operator address; false leads to the
                // app-related path with an optional attachment.
                var doSendOperatorMail = await ViewService.DisplayAlert(AppResources.QuestionTitle,
                                                                        string.Format(AppResources.QuestionSupportmailSubject, GetAppName(ActiveUri)),
                                                                        string.Format(AppResources.QuestionSupportmailAnswerOperator, GetAppName(ActiveUri)),
                                                                        string.Format(AppResources.QuestionSupportmailAnswerApp, GetAppName(ActiveUri)));
                if( doSendOperatorMail )
                {
                    // The subject is the app name derived from the URI followed by a fixed word;
                    // the app path inserts "-App" between the two.
                    await Email.ComposeAsync(new EmailMessage { To = new List<string> { MailAddressText }, Subject = $"{GetAppName(ActiveUri)} Anfrage" });
                }
                else
                {
                    var dosendBackupLogfile = await ViewService.DisplayAlert(AppResources.QuestionTitle,
                                                                           AppResources.QuestionSupportmailAttachment,
                                                                           AppResources.QuestionAnswerYes,
                                                                           AppResources.QuestionAnswerNo);
                    // Built before the attachment question so that both following branches send
                    // the same recipient and subject.
                    EmailMessage message = new EmailMessage { To = new List<string> { MailAddressText }, Subject = $"{GetAppName(ActiveUri)}-App Anfrage" };

                    if( dosendBackupLogfile == false )
                    {
                        await Email.ComposeAsync(message);
                        return;
                    }
                    // Stays empty when the factory fails, so the mail is still composed, just
                    // without an attachment.
                    string logFileName = string.Empty;
                    try
                    {
                        logFileName = CreateAttachment();
                    }
                    catch( Exception l_oException )
                    {
                        // A failed attachment is reported and logged but does not stop the mail.
                        await ViewService.DisplayAdvancedAlert(AppResources.MessageWaring,
                                                          AppResources.ErrorSupportmailCreateAttachment,
                                                          l_oException.Message,
                                                          AppResources.MessageAnswerOk);
                        Log.Error("An error occurred creating attachment. {@l_oException)", l_oException);
                    }
                    if( !string.IsNullOrEmpty(logFileName) )
                    {
                        message.Attachments.Add(new EmailAttachment(logFileName));
                    }
                    await Email.ComposeAsync(message);
                }
            }
            catch( Exception l_oException )
            {
                // Covers the dialogs and every compose call, so errors end here as a log entry and
                // an alert instead of reaching the command's async lambda.
                Log.Error("An unexpected error occurred sending mail. {@Exception}", l_oException);
                await ViewService.DisplayAdvancedAlert(AppResources.MessageWaring,
                                                  AppResources.ErrorSupportmailMailingFailed,
                                                  l_oException.Message,
                                                  AppResources.MessageAnswerOk);
            }
        }

        /// <summary>
        /// No can-execute predicate is given, so this command is always enabled.
        /// </summary>
        public ICommand OnSelectStationRequest => new Command
                                                (
                                                async () => await OpenSelectStationPageAsync()
                                                );

        public async Task OpenSelectStationPageAsync()
        {
            try
            {
                // A failed navigation is only logged; the user sees no alert.
                await ViewService.PushAsync(ViewTypes.SelectStationPage);
            }
            catch( Exception l_oException )
            {
                Log.Error("Ein unerwarteter Fehler ist in der Klasse ContactPageViewModel aufgetreten. Kontext: Klick auf Hinweistext auf Station N- seite ohne Anmeldung. {@Exception}", l_oException);
            }
        }

        public ICommand OnPhoneRequest => new Command
                                        (
                                        async () => await DoPhoneCall(),
                                            () => IsDoPhoncallAvailable
                                        );

        public async Task DoPhoneCall()
        {
            try
            {
                // When no call can be made the method does nothing; the number is handed to the
                // dialer as it stands, which is empty if the station has no operator data.
                if( IsDoPhoncallAvailable )
                {
                    CrossMessaging.Current.PhoneDialer.MakePhoneCall(PhoneNumberText);
                }
            }
            catch( Exception l_oException )
            {
                Log.Error("An unexpected error occurred doing a phone call. {@Exception}", l_oException);
                await ViewService.DisplayAdvancedAlert(AppResources.MessageWaring,
                                                  AppResources.ErrorSupportmailPhoningFailed,
                                                  l_oException.Message,
                                                  AppResources.MessageAnswerOk);
            }
        }

        /// <summary>
        /// The fixed prefix stays even when the operator name is null, leaving the label with
        /// nothing after it.
        /// </summary>
        public string ProviderNameText => $"Betreiber: {SelectedStation?.OperatorData?.Name}";

        public FormattedString MailAddressAndMotivationsText => new FormattedString
                                                                {
                                                                Spans = { new Span { Text = AppResources.MessageContactMail } }
                                                                };
        /// <summary>
        /// Formats the rating message with the app name given to the constructor, whereas the phone
        /// text uses the name derived from the URI.
        /// </summary>
        public FormattedString LikeNortenixApp => new FormattedString
                                            {
                                            Spans = { new Span { Text = string.Format(AppResources.MessageRateMail,AppName) } }
                                            };

        public ICommand OnRateRequest => new Command
                                        (
                                        () => RateRequest()
                                        );
        /// <summary>
        /// Runs the injected browser action; any exception is logged and swallowed.
        /// </summary>
        public void RateRequest()
        {
            try
            {
                OpenUrlInExternalBrowser();
            }
            catch( Exception l_oException )
            {
                Log.Error("Ein unerwarteter Fehler ist auf der Login Seite beim Öffnen eines Browsers, Seite {url}, aufgetreten. {@Exception}", l_oException);
            }
        }
        /// <summary>
        /// With office hours "Mo-Fr 9-17" the span is the formatted message, a space, then "Mo-Fr
        /// 9-17"; with no hours it is the message alone.
        /// </summary>
        public FormattedString PhoneContactText => new FormattedString
                                                 {
                                                 Spans = { new Span { Text = string.Format(AppResources.MessagePhoneMail, GetAppName(ActiveUri)) + (OfficeHoursText.Length > 0 ? $" {OfficeHoursText}" : string.Empty)} }
                                                 };

        /// <summary>
        /// Compares the URI's absolute form against four known server addresses: two of them map to
        /// the first name, two to the second, and anything else gets the third. The URI must not be
        /// null, which the constructor ensures for ActiveUri.
        /// </summary>
        public static string GetAppName(Uri activeUri)
        {
            switch( activeUri.AbsoluteUri )
            {
                case "https://app1.example/APIjsonserver":
                case "https://app2.example/APIjsonserver":
                    return "NORTENIX";
                case "https://app3.example/APIjsonserver":
                case "https://app4.example/APIjsonserver":
                    return "quabevan.bike";
                default:
                    return "Melririo";
            }
        }
    }
}
