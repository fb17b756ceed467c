using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace NORTENIX.View.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IViewService
    {
        /// <summary> Displays an action sheet and returns the chosen option. </summary>
        public new async Task<string> DisplayActionSheet(string p_strTitle, string p_strCancel, string destruction, params string[] p_oButtons)
        {
            // The new modifier hides the page's inherited method so IViewService gets a
            // Task-returning member; the call forwards to the base ContentPage implementation
            // unchanged.
            return await base.DisplayActionSheet(p_strTitle, p_strCancel, destruction, p_oButtons);
        }
    }
}
