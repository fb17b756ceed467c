using System;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Device = Xamarin.Forms.Device;

using NORTENIX.ViewModel.MyBikes;
using NORTENIX.ViewModel.Bikes;

using NORTENIX.Model.Connector;

using Serilog;

using NORTENIX.Model.Device;
using NORTENIX.Model;


using NORTENIX.Model.Bike;

using NORTENIX.MultilingualResources;

namespace NORTENIX.View.MyBikes
{
	/// <summary>
	/// View providing bike list
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBikesPage : ContentPage, IViewService
    {
        /// <summary>
        /// View's view model
        /// </summary>
        MyBikesPageViewModel m_oViewModel;

        /// <summary>
        /// If <c>true</c> initialization was started
        /// </summary>
        bool isInitializationStarted;

       /// <summary>
       /// Constructor - called to initialize instance
       /// </summary>
		public MyBikesPage()
        {
        }

        /// <summary>
        /// Enables the view.
        /// </summary>
        protected override async void OnAppearing()
        {
            // OnAppearing is async void, so a second appearance can arrive while the first is
            // still awaiting. This flag drops such overlapping calls and is cleared again on every
            // exit path.
            if(isInitializationStarted)
            {
                return;
            }

            isInitializationStarted = true;

            // The view model is created only once. Later appearances only refresh it and skip the
            // construction and InitializeComponent below.
            if(m_oViewModel != null)
            {
                await m_oViewModel.OnAppearing();

                isInitializationStarted = false;

                return;
            }

            try
            {
                NortenixApp oModel = App.ModelRoot;

                // This captures the context of the thread running OnAppearing, which is normally
                // the UI thread. The view model posts work through it so that handlers run there.
                var mainThreadContext = System.Threading.SynchronizationContext.Current;

                m_oViewModel = new MyBikesPageViewModel(oModel.ActiveUser, App.PermissionsService, App.BluetoothService, Device.RuntimePlatform, 
                                                        () => { return (oModel.GetIsConnected()); }, (p_fIsConnected) => { return (oModel.GetConnector(p_fIsConnected)); },
                                                        App.LocationServicesContainer.Active, oModel.LocksServices.Active, 
                                                        oModel.Stations, oModel.Polling, (d, obj) =>
                                                        {
                                                            // This queues the delegate asynchronously on the
                                                            // captured context rather than running it inline.
                                                            mainThreadContext.Post(d, obj);
                                                        }, oModel.SmartDevice, this, (p_strUrl) =>
                                                        {
                                                            // The browser service is resolved from the
                                                            // DependencyService each time a URL is opened.
                                                            DependencyService.Get<IExternalBrowserService>().OpenUrl(p_strUrl);
                                                        })
                { IsReportLevelVerbose = oModel.IsReportLevelVerbose };
            }
            catch(Exception ex)
            {
                Log.ForContext<MyBikesPage>().Error("Displaying bikes at station page failed. {Exception}", ex);

                await DisplayAlert("Fehler", "Seite Räder an Station kann nicht angezeigt werden." + " $" + ex.Message, "OK");

                // The flag is cleared and m_oViewModel stays null, so the next appearance tries
                // construction again.
                isInitializationStarted = false;

                return;
            }

            // Base call, Xamarin stuff
            InitializeComponent();

            // Link ViewModel
            BindingContext = m_oViewModel;

            // Display list
            MyBikesListView.ItemsSource = m_oViewModel;

            // This runs only after the binding context and item source are set, so updates made
            // during OnAppearing reach the bound controls.
            await m_oViewModel.OnAppearing();

            isInitializationStarted = false;
        }

        /// <summary>
        /// Called when the page disappears
        /// </summary>
        protected override async void OnDisappearing()
        {
            // This is null when construction never ran or failed, and then there is nothing to
            // stop.
            if(m_oViewModel == null)
            {
                return;
            }

            await m_oViewModel.OnDisappearing();
        }

		/// <summary>
		/// Displays a popup
		/// </summary>
		/// <param name="p_strTitle">Title</param>
		/// <param name="p_strMessage">Message</param>
		/// <param name="p_strCancel">Cancel button</param>
		/// <returns>Async task</returns>
		public async Task DisplayAlert(string p_strTitle, string p_strMessage, string p_strCancel)
        {
            // Popups are shown on the application's main page, not on this page instance.
            await Application.Current.MainPage.DisplayAlert(p_strTitle, p_strMessage, p_strCancel);
        }

		public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
        {
            // The details block is always appended, even when details is null or empty.
            await Application.Current.MainPage.DisplayAlert(title, message + "\r\nDetails:\r\n" + details, cancel);
        }

        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
        {
            // If details is null or empty, only the message is shown, and a null message becomes
            // an empty string. Otherwise the details follow the message after a "Details:" line.
            return(await Application.Current.MainPage.DisplayAlert(title, string.IsNullOrEmpty(details) ? (message ?? "") : (message + "\r\nDetails:\r\n" + details), accept, cancel));
        }

		/// <summary>
		/// Displays a popup
		/// </summary>
		/// <param name="p_strTitle">Title</param>
		/// <param name="p_strMessage">Message</param>
		/// <param name="p_strAccept">Accept button</param>
		/// <param name="p_strCancel">Cancel button</param>
		/// <returns>Choice</returns>
        public async Task<bool> DisplayAlert(string p_strTitle, string p_strMessage, string p_strAccept, string p_strCancel)
        {
            return (await Application.Current.MainPage.DisplayAlert(p_strTitle, p_strMessage, p_strAccept, p_strCancel));
        }

		/// <summary>
        /// Shows a target page
		/// </summary>
		/// <param name="route">Page's address</param>
		/// <returns>Promise</returns>
		public async Task ShowPage(string route)
        {
            await Shell.Current.GoToAsync(route);
        }

        /// <summary>
        /// Opens a modal window
        /// </summary>
        /// <param name="typeOfPage">Type of page</param>
        public async Task PushModalAsync(ViewTypes typeOfPage)
        {
            // The mapped type must derive from ContentPage and have a public parameterless
            // constructor. If it does not, Activator or the cast throws before any navigation
            // happens.
            await Navigation.PushModalAsync((ContentPage)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(typeOfPage)));
        }

        /// <summary>
        /// Closes the top most modal window
        /// </summary>
        public Task PopModalAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens a new window
        /// </summary>
        /// <param name="p_oTypeOfPage">Type of window</param>
        public Task PushAsync(ViewTypes p_oTypeOfPage)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Displays a form for user feedback
        /// </summary>
        /// <returns>Promise</returns>
		public async Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            // This awaits until the popup is dismissed and returns the result it produced.
            return (await Navigation.ShowPopupAsync(new FeedbackPopup(co2Saving)));
        }

        /// <summary>
        /// Displays action sheet
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="buttons">Button-displayed choices</param>
        /// <returns>Promise</returns>
        Task<string> IViewService.DisplayActionSheet(string title, string cancel, string destruction, string[] buttons)
        {
            // This explicit interface member forwards to ContentPage's own action sheet. The
            // result is the caption of the chosen button.
            return (base.DisplayActionSheet(title, cancel, destruction, buttons));
        }
    }
}
