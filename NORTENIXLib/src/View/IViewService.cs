using System.Threading.Tasks;

namespace NORTENIX.View
{
    /// <summary>
    /// What a page does for its view model: alerts, navigation and the feedback popup.
    /// </summary>
    public interface IViewService
    {
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        /// <summary>
        /// An alert whose details follow the message.
        /// </summary>
        Task DisplayAdvancedAlert(string title, string message, string details, string cancel);
        Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);

        /// <summary>
        /// Goes to a Shell route, e.g. "//MapPage".
        /// </summary>
        Task ShowPage(string route);

        Task PushModalAsync(ViewTypes typeOfPage);
        Task PopModalAsync();
        Task PushAsync(ViewTypes typeOfPage);

        /// <summary>
        /// Asks the rider how the ride went, after a return.
        /// </summary>
        Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null);
    }
}
