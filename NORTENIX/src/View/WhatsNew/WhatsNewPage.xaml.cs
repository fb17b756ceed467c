/*
 * Shows a "what's new" page whose view model is built from the app version, the model's what's-new
 * text, its AGB flag, a callback that shows the master-detail view, and this page as the
 * IViewService. When the page disappears, the view model gets a callback that marks the notice as
 * shown and saves the model. Pop, non-modal push and feedback popups are not supported and throw.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using NORTENIX.ViewModel.WhatsNew;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NORTENIX.Model.Device;

namespace NORTENIX.View.WhatsNew
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatsNewPage : ContentPage, IViewService
    {
        private ViewModel.WhatsNew.WhatsNewViewModel WhatsNewViewModel;

        public WhatsNewPage(Action showMasterDetail)
        {
            InitializeComponent();

            // The version and model values are read once, when the page is constructed.
            this.WhatsNewViewModel = new ViewModel.WhatsNew.WhatsNewViewModel( DependencyService.Get<IAppInfo>().Version,
                                                                        App.ModelRoot.WhatsNew.WhatsNewText,
                                                                        App.ModelRoot.WhatsNew.IsShowAgbRequired,
                                                                        showMasterDetail,
                                                                        this);

            this.BindingContext = this.WhatsNewViewModel;
        }


        public async Task DisplayAdvancedAlert(string title, string message, string details, string cancel)
        {
            // Details are always appended, even when empty.
            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message + "\r\nDetails:\r\n" + details, cancel);
        }

        /// <summary>
        /// With empty details only the message is shown, and a null message becomes "". With
        /// details "x", the text is message + "\r\nDetails:\r\n" + "x".
        /// </summary>
        public async Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel)
        {
            string popupMsg = message ?? "";

            if (!String.IsNullOrEmpty(details))
            {
                popupMsg = message + "\r\nDetails:\r\n" + details;
            }

            return await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, popupMsg, accept, cancel);
        }

        public Task PopModalAsync()
        {
            throw new NotSupportedException();
        }

        public Task PushAsync(ViewTypes p_oTypeOfPage)
        {
            throw new NotSupportedException();
        }

        public async Task PushModalAsync(ViewTypes p_oTypeOfPage)
        {
            // The page type comes from ViewTypesTypeProvider and is created through its
            // parameterless constructor.
            await Navigation.PushModalAsync((Page)Activator.CreateInstance(ViewTypesTypeProvider.GetViewType(p_oTypeOfPage)));
        }

        public async Task ShowPage(string route)
        {
            // Needs an active Shell, and route must be a registered Shell route.
            await Shell.Current.GoToAsync(route);
        }

        public Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            throw new NotSupportedException();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (this.WhatsNewViewModel != null)
                this.WhatsNewViewModel?.OnDisappearing(() => {
                    App.ModelRoot.SetWhatsNewWasShown();
                    App.ModelRoot.Save();
                });
        }


    }
}
