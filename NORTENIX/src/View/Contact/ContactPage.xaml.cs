namespace NORTENIX.View.Contact
{
    /// <summary>
    ///     Contact screen
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ContactPage : global::Xamarin.Forms.ContentPage, IViewService
    {
        /// <summary>
        /// The view model of this modal page
        /// </summary>
        /// <value>The view model</value>
        private ViewModel.Info.ContactPageViewModel ViewModel { get; set; }

        /// <summary>
        /// Constructs the contact page.
        /// </summary>
        public ContactPage()
        {
            this.InitializeComponent();
            this.ViewModel = new global::NORTENIX.ViewModel.Info.ContactPageViewModel(
                activeUri: App.ModelRoot.Uris.ActiveUri,
                appName: Xamarin.Essentials.AppInfo.Name,
                createAttachment: () => App.CreateAttachment(),
                openUrlInExternalBrowser: () => global::Xamarin.Forms.DependencyService.Get<Model.Device.IExternalBrowserService>().OpenUrl(global::Xamarin.Forms.DependencyService.Get<Model.Device.IAppInfo>().StoreUrl),
                viewService: this);
            // The binding context is set on the inner stack layout rather than on the page, so the
            // page's own BindingContext stays unset and the title binding is static.
            this.ContactPageView.BindingContext = this.ViewModel;
        }

        /// <summary>
        /// Async version of onAppearing
        /// </summary>
        protected async override void OnAppearing()
        {
            // OnAppearing is async void, so an exception that escapes it cannot be observed by the
            // caller; it is caught and logged here instead.
            try
            {
                Serilog.Log
                    .ForContext<global::Xamarin.Forms.ContentPage>()
                    .Verbose(messageTemplate: "OnAppearing...");
                // The view model decides whether operator details are shown from the station
                // selected at the moment the page appears, so changing the selection elsewhere
                // takes effect only on the next appearance.
                await this.ViewModel.OnAppearing(App.ModelRoot.SelectedStation);
            }
            catch (global::System.Exception e)
            {
                Serilog.Log
                    .ForContext<global::Xamarin.Forms.ContentPage>()
                    .Error(
                        messageTemplate: "Invoking OnAppearing on view model failed. {Exception}",
                        propertyValue: e);
            }
        }
        
        /// <summary>
        /// Displas an alert with alert details.
        /// </summary>
        /// <param name="title">Alert title.</param>
        /// <param name="message">Alert message.</param>
        /// <param name="details">Error details.</param>
        /// <param name="cancel">Cancel button text.</param>
        public async global::System.Threading.Tasks.Task DisplayAdvancedAlert(
            string title,
            string message,
            string details,
            string cancel)
        {
            // The details section is always appended here, even when details is null or empty,
            // unlike the overload with an accept button.
            await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                title: title,
                message: $"{message}\r\nDetails:\r\n{details}",
                cancel: cancel);
        }

        /// <summary>
        /// Displas an alert with alert details.
        /// </summary>
        /// <param name="title">Alert title.</param>
        /// <param name="message">Alert message.</param>
        /// <param name="details">Error details.</param>
        /// <param name="accept">Accept button text.</param>
        /// <param name="cancel">Cancel button text.</param>
        public async global::System.Threading.Tasks.Task<bool> DisplayAdvancedAlert(
            string title,
            string message,
            string details,
            string accept,
            string cancel)
        {
            // With empty or null details only the message is shown, so no empty "Details:" block
            // appears.
            return await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title: title, message: string.IsNullOrEmpty(value: details) ? $"{message}" : $"{message}\r\nDetails:\r\n{details}", accept: accept, cancel: cancel);
        }
        
        /// <summary>
        /// Shows the page async.
        /// </summary>
        /// <param name="route">Route to the target page.</param>
        public async global::System.Threading.Tasks.Task ShowPage(string route)
        {
            // Navigation goes through the Shell, so the route must be one registered with the
            // current Shell.
            await global::Xamarin.Forms.Shell.Current.GoToAsync(route);
        }
        
        /// <summary>
        /// Pushes a modal popup
        /// </summary>
        /// <param name="p_oTypeOfPage">
        /// Type of page being pushed
        /// </param>
        public global::System.Threading.Tasks.Task PushModalAsync(ViewTypes p_oTypeOfPage)
        {
            // Modal navigation is not offered by this page; any caller requesting it gets an
            // exception.
            throw new global::System.NotSupportedException();
        }
        
        /// <summary>
        /// Pops a modal popup
        /// </summary>
        public global::System.Threading.Tasks.Task PopModalAsync()
        {
            throw new global::System.NotSupportedException();
        }

        /// <summary>
        /// Pushes a new page onto the navigation stack
        /// </summary>
        /// <param name="typeOfPage">
        /// Type of page to display
        /// </param>
        public async global::System.Threading.Tasks.Task PushAsync(ViewTypes typeOfPage)
        {
            global::System.Type pageToPush = ViewTypesTypeProvider.GetViewType(typeOfPage);
            // The view type must have a public parameterless constructor for Activator to create
            // it.
            object pageInst = global::System.Activator.CreateInstance(pageToPush);
            if (pageInst == null)
            {
                return;
            }

            // The cast fails if the mapped view type is not a Xamarin.Forms Page.
            await this.Navigation.PushAsync(page: (global::Xamarin.Forms.Page)pageInst);
        }

        /// <summary>
        /// Gets user feedback about the ride back from the UI
        /// </summary>
        /// <param name="co2Saving">
        /// co2 Saving
        /// </param>
        public global::System.Threading.Tasks.Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            throw new global::System.NotSupportedException();
        }
        
        /// <summary>
        /// The explicit interface implementations forward to the page's own alert methods, so these
        /// alerts belong to this page, whereas DisplayAdvancedAlert uses the application's main
        /// page.
        /// </summary>
        global::System.Threading.Tasks.Task IViewService.DisplayAlert(string title, string message, string cancel)
        {
            return base.DisplayAlert(title, message, cancel);
        }
        
        global::System.Threading.Tasks.Task<bool> IViewService.DisplayAlert(string title, string message, string accept, string cancel)
        {
            return base.DisplayAlert(title, message, accept, cancel);
        }
        
        global::System.Threading.Tasks.Task<string> IViewService.DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return base.DisplayActionSheet(title, cancel, destruction, buttons);
        }
    }
}
