using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model.Connector;
using NORTENIX.Model.Device;
using NORTENIX.View.Bike;
using NORTENIX.ViewModel.BikesAtStation;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.BikesAtStation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikesAtStationPage : ContentPage, IViewService
    {
        private BikesAtStationPageViewModel m_oViewModel;
        private bool isInitializationStarted = false;

        /// <summary>
        /// NORTENIXBikesPage constructor
        /// </summary>
        public BikesAtStationPage()
        {
            
        } 

        //-----------------------------------------------------------------------------------------
        // Event handler
        //-----------------------------------------------------------------------------------------

        /// <summary>
        /// Called when page is about to be displayed
        /// </summary>
        protected override async void OnAppearing()
        {
            // OnAppearing is async void, so it can be entered again while an earlier call is still
            // awaiting; this flag makes such overlapping calls return at once.
            if (isInitializationStarted)
            {
                return;
            }

            isInitializationStarted = true;

            // The view model is built only once; later appearances just notify it, then clear the
            // flag so the next appearance is handled.
            if (this.m_oViewModel != null)
            {
                // Do not recreate BikesAtStationPageViewModel
                await m_oViewModel.OnAppearing();
                isInitializationStarted = false;
                return;
            }

            try
            {
                // Create BikesAtStationPageViewModel
                NORTENIX.Model.NortenixApp model = NORTENIX.App.ModelRoot;
                // Captured here on the UI thread so that mainThreadPost lets the view model post
                // delegates back onto this thread.
                var mainThreadContext = System.Threading.SynchronizationContext.Current;
                this.m_oViewModel = new BikesAtStationPageViewModel(
                  activeUser: model.ActiveUser, permissionsService: App.PermissionsService,
                  bluetoothService: App.BluetoothService, devicePlatform: Device.RuntimePlatform, 
                  selectedStation: model.SelectedStation,
                  getIsConnected: () => model.GetIsConnected(), getConnector: isConnected => model.GetConnector(isConnected),
                  locationServices: App.LocationServicesContainer.Active, bikeListServices: model.LocksServices.Active, polling: model.Polling,
                  externalBrowserOpenUrl: (url) => DependencyService.Get<IExternalBrowserService>().OpenUrl(url), mainThreadPost: (d, obj) => { mainThreadContext.Post(d, obj); }, smartDevice: model.SmartDevice, viewService: this)
                { IsReportLevelVerbose = model.IsReportLevelVerbose };

            }
            catch (Exception ex)
            {
                Log.ForContext<BikesAtStationPage>().Error("Displaying bikes at station page failed. {Exception}", ex);
                await this.DisplayAlert("Fehler", "Seite Räder an Station kann nicht angezeigt werden. " + ex.Message, "OK");
                // The view model stays null after a failed creation, so clearing the flag lets the
                // next appearance try again.
                isInitializationStarted = false;
                return;
            }

            // Call InitializeComponent. It requires that BikesAtStationPageViewModel is created in advance, because BikePageViewModel is bound as context and ressource of XAML file.
            InitializeComponent();

            // Called in this order.
            this.BindingContext = this.m_oViewModel;
            // The view model itself is the list source, so it must enumerate the bikes shown.
            this.BikesAtStationListView.ItemsSource = this.m_oViewModel;
            await this.m_oViewModel.OnAppearing();

            isInitializationStarted = false;
        }

        /// <summary>
        /// Called when page is hided.
        /// </summary>
        protected async override void OnDisappearing()
        {
            // The view model is null until creation in OnAppearing has succeeded.
            if (this.m_oViewModel != null)
            {
                // Notify ViewModel that page is to be closed. ViewModel should unregister from all model events and update commands.
                await this.m_oViewModel.OnDisappearing();
            }
        }

        //-----------------------------------------------------------------------------------------
        // IViewService: Page navigation
        //-----------------------------------------------------------------------------------------

        public async Task DisplayAlert(string title, string message, string cancel)
        {
            // Alerts go through the application's main page rather than this page.
            await Application.Current.MainPage.DisplayAlert(title, message, cancel);
        }

        public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
        {
            // The details follow the message on their own lines under a "Details:" heading.
            await Application.Current.MainPage.DisplayAlert(title, message + "\r\nDetails:\r\n" + details, cancel);
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
        {
            // With empty or null details only the message is shown, and a null message becomes an
            // empty string.
            return await Application.Current.MainPage.DisplayAlert(title, string.IsNullOrEmpty(details) ? message ?? "" : message + "\r\nDetails:\r\n" + details, accept, cancel);
        }

        /// <summary>
        /// Change current page to another page.
        /// </summary>
        /// <param name="route">target page (Shell is initialized with PageRoutes and Icons</param>
        /// <returns>Task</returns>
        public async Task ShowPage(string route)
        {
            await Shell.Current.GoToAsync(route);
        }


        /// <summary>
        /// Shows the page for the viewtype
        /// </summary>
        /// <param name="typeOfPage">ViewTypePage.</param>
        /// <returns>Task.</returns>
        public async Task PushModalAsync(ViewTypes typeOfPage)
        {
            // The resolved type must derive from Page and have a public parameterless constructor,
            // or this call throws.
            await Navigation.PushModalAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(typeOfPage)));
        }


        /// <summary>
        /// PopModalAsync to navigate back to previous page
        /// </summary>
        /// <returns>Task</returns>
        public Task PopModalAsync()
        {
            // This view does not support closing a modal page; callers get NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This view does not support pushing pages onto the stack; callers get
        /// NotSupportedException.
        /// </summary>
        public Task PushAsync(ViewTypes p_oTypeOfPage)
        {
            throw new NotSupportedException();
        }


        public async Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            //If YOU change something here, pls also adapt the ios code
            return await this.Navigation.ShowPopupAsync(new FeedbackPopup(co2Saving));
        }
    }    
}
