using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.WhatsNew
{
    /// <summary>
    /// What changed since the rider last saw it, and on a new install the hint to the terms.
    /// </summary>
    public class WhatsNewViewModel
    {
        private Action ShowMasterDetail { get; }
        private IViewService ViewService { get; }

        /// <param name="currentVersion">The version of the app running.</param>
        /// <param name="whatsNewText">The changes, as HTML.</param>
        /// <param name="isShowAgbRequired">Whether the terms are to be pointed out.</param>
        /// <param name="showMasterDetail">Leaves the page for the app's main pages.</param>
        public WhatsNewViewModel(Version currentVersion, string whatsNewText, bool isShowAgbRequired, Action showMasterDetail, IViewService viewService)
        {
            ShowMasterDetail = showMasterDetail ?? throw new ArgumentException("Can not instantiate whats new view model- object. No action to show the main pages available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate whats new view model- object. No view available.");
            WhatsNewTitle = currentVersion != null ? $"Neu in Version {currentVersion}" : "Neu in dieser Version";
            WhatsNewText = whatsNewText ?? string.Empty;
            IsAgbChangedVisible = isShowAgbRequired;
        }

        public string WhatsNewTitle { get; }

        public string WhatsNewText { get; }

        public bool IsAgbChangedVisible { get; }

        public FormattedString AgbChangedText => new FormattedString
        {
            Spans =
            {
                new Span { Text = "Mit der Nutzung der App stimmen Sie den " },
                new Span { Text = "Allgemeinen Geschäftsbedingungen", TextDecorations = TextDecorations.Underline },
                new Span { Text = " zu. Tippen Sie hier, um sie zu lesen." }
            }
        };

        public ICommand OnShowAgbTapped => new Command(async () => await ShowAgb());

        /// <summary>
        /// The page's feedback buttons have no action, so their frame stays hidden.
        /// </summary>
        public bool IsFeedbackVisible => false;

        public ICommand OnOk => new Command(() => ShowMasterDetail());

        /// <summary>
        /// Leaving the page counts as having seen it.
        /// </summary>
        /// <param name="onShown">Marks what's new as shown and saves it.</param>
        public void OnDisappearing(Action onShown)
        {
            onShown?.Invoke();
        }

        private async Task ShowAgb()
        {
            try
            {
                await ViewService.PushModalAsync(ViewTypes.InfoPage);
            }
            catch (Exception e)
            {
                Log.ForContext<WhatsNewViewModel>().Error("Opening terms failed. {Exception}", e);
            }
        }
    }
}
