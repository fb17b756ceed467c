/*
 * Holds the rider's settings for group filters and for how long the backend's answers are kept.
 * The constructor reads both from App.ModelRoot and shows them as a filter list and a slider. Taps
 * switch enabled filters, and leaving the page writes both values back, updates the connector and
 * saves. The view-service members hand their work to a helper built around this page.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using NORTENIX.ViewModel.Settings;

namespace NORTENIX.View.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IViewService
    {
        /// <summary>
        /// Helper built around this page; every view-service member below forwards to it.
        /// </summary>
        private readonly PageViewService m_oViewService;
        private readonly SettingsBikeFilterViewModel m_oFilters;

        /// <summary>
        /// The group filters the rider's groups allow, and how long the backend's answers are
        /// kept (0 to 60 seconds).
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
            m_oViewService = new PageViewService(this);
            // The user's group is passed only when someone is logged in, and null is passed
            // otherwise.
            m_oFilters = new SettingsBikeFilterViewModel(App.ModelRoot.FilterGroupSetting, App.ModelRoot.ActiveUser.IsLoggedIn ? App.ModelRoot.ActiveUser.Group : null);
            Filters.ItemsSource = m_oFilters;
            // Set before Value because a Slider clamps Value to its Maximum (default 1), so a
            // stored 45 seconds would otherwise show as 1.
            expiresAfter.Maximum = 60;
            expiresAfter.Value = App.ModelRoot.ExpiresAfter.TotalSeconds;
        }

        /// <summary>
        /// A tapped filter that the rider's groups allow is switched.
        /// </summary>
        private void Filters_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on disabled filters, or on items of any other type, change nothing.
            if (e.Item is FilterItemMutable filter && filter.IsEnabled)
            {
                filter.IsActivated = !filter.IsActivated;
            }
        }

        /// <summary>
        /// Leaving the page keeps what was set.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A new settings object is built from the list as it stands when the page closes.
            App.ModelRoot.FilterGroupSetting = new GroupFilterSettings(m_oFilters.FilterCollection);
            // The slider gives fractional values, so they are rounded to whole seconds: 12.6
            // becomes 13, and 12.5 becomes 12 under default banker's rounding.
            App.ModelRoot.ExpiresAfter = TimeSpan.FromSeconds(Math.Round(expiresAfter.Value));
            // Called only after both values are assigned, so anything it reads from ModelRoot
            // already holds the new settings.
            App.ModelRoot.UpdateConnector();
            App.ModelRoot.Save();
        }

        public Task DisplayAdvancedAlert(string title, string message, string details, string cancel) => m_oViewService.DisplayAdvancedAlert(title, message, details, cancel);
        public Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel) => m_oViewService.DisplayAdvancedAlert(title, message, details, accept, cancel);
        public Task ShowPage(string route) => m_oViewService.ShowPage(route);
        public Task PushModalAsync(ViewTypes typeOfPage) => m_oViewService.PushModalAsync(typeOfPage);
        public Task PopModalAsync() => m_oViewService.PopModalAsync();
        public Task PushAsync(ViewTypes typeOfPage) => m_oViewService.PushAsync(typeOfPage);
        public Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null) => m_oViewService.DisplayUserFeedbackPopup(co2Saving);
        /// <summary> Displays an action sheet and returns the chosen option. </summary>
        public new async Task<string> DisplayActionSheet(string p_strTitle, string p_strCancel, string destruction, params string[] p_oButtons)
        {
            // The new modifier hides the base method, so calls through a Page-typed reference skip
            // this wrapper.
            return await base.DisplayActionSheet(p_strTitle, p_strCancel, destruction, p_oButtons);
        }
    }
}
