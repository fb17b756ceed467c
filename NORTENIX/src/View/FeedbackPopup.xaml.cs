/*
 * Shows a popup that collects a feedback message and a checkbox state and returns them as a
 * Result. The same Result is built whether the popup is closed with the OK button or by tapping
 * outside it. An optional CO2 saving text is shown in its frame, and the frame is hidden when no
 * text is given.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPopup : Popup<FeedbackPopup.Result>
    {
        public FeedbackPopup(string co2Saving = null)
        {
            InitializeComponent();
            // Null and empty text both hide the frame, and the return skips setting the label.
            if (string.IsNullOrEmpty(co2Saving))
            {
                Co2SavingFrame.IsVisible = false;
                return;
            }
            Co2SavingLabel.Text = co2Saving;
        }

        /// <summary>
        /// Tapping outside the popup builds the same result as OK, so the typed feedback is kept.
        /// </summary>
        protected override Result GetLightDismissResult()
        {
            return new Result
            {
                Message = feedbackMessage.Text,
                IsBikeBroken = !brockenCheckBox.IsChecked
            };
        }

        private void OnOkClicked(object sender, EventArgs eventArgs)
        {
            var result = new Result() {
                Message = feedbackMessage.Text,
                IsBikeBroken = !brockenCheckBox.IsChecked
            };

            // Dismiss closes the popup and hands this value back as its result.
            Dismiss(result);
        }

        public class Result : IUserFeedback
        {
            public bool IsBikeBroken { get; set; }
            public string Message { get; set; }
        }
    }
}
