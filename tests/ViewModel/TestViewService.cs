/*
 * Stands in for the page side of a view model. Every alert is recorded as one string in Alerts,
 * and every navigation as an entry in Pages. All tasks it returns are already completed. Yes-or-no
 * dialogs return Answer applied to the message, and action sheets always pick cancel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORTENIX.View;

namespace NORTENIX.Tests.ViewModel
{
    /// <summary>
    /// The page's side of a view model in a test: records what it shows and answers every
    /// question with Answer (yes unless set otherwise).
    /// </summary>
    public class TestViewService : IViewService
    {
        /// <summary>
        /// Each entry is the title and message joined by one space. For advanced alerts, the
        /// details follow the message.
        /// </summary>
        public List<string> Alerts { get; } = new List<string>();
        /// <summary>
        /// Holds route strings from ShowPage, ViewTypes from pushes, and the strings "PopModal" and
        /// "Feedback …".
        /// </summary>
        public List<object> Pages { get; } = new List<object>();
        /// <summary>
        /// Sees only the message, not the title. The default answers yes to everything.
        /// </summary>
        public Func<string, bool> Answer { get; set; } = message => true;

        public Task DisplayAlert(string title, string message, string cancel)
        {
            Alerts.Add($"{title} {message}");
            return Task.CompletedTask;
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Alerts.Add($"{title} {message}");
            return Task.FromResult(Answer(message));
        }

        /// <summary>
        /// Details are appended after the message, so the recorded text is the title, message and
        /// details, separated by spaces.
        /// </summary>
        public Task DisplayAdvancedAlert(string title, string message, string details, string cancel) => DisplayAlert(title, $"{message} {details}", cancel);
        public Task<bool> DisplayAdvancedAlert(string title, string message, string details, string accept, string cancel) => DisplayAlert(title, $"{message} {details}", accept, cancel);
        /// <summary>
        /// The cancel text is returned as the choice, so every action sheet behaves as if
        /// dismissed.
        /// </summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) => Task.FromResult(cancel);

        public Task ShowPage(string route)
        {
            Pages.Add(route);
            return Task.CompletedTask;
        }

        public Task PushModalAsync(ViewTypes typeOfPage)
        {
            Pages.Add(typeOfPage);
            return Task.CompletedTask;
        }

        public Task PopModalAsync()
        {
            Pages.Add("PopModal");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Recorded exactly like a modal push, so tests cannot tell the two apart.
        /// </summary>
        public Task PushAsync(ViewTypes typeOfPage) => PushModalAsync(typeOfPage);

        public Task<IUserFeedback> DisplayUserFeedbackPopup(string co2Saving = null)
        {
            // A null saving is recorded as "Feedback " with a trailing space.
            Pages.Add($"Feedback {co2Saving}");
            return Task.FromResult<IUserFeedback>(new Feedback());
        }

        /// <summary>
        /// Reports the bike as not broken and always returns the same message.
        /// </summary>
        private class Feedback : IUserFeedback
        {
            public bool IsBikeBroken => false;
            public string Message => "Gute Fahrt";
        }
    }
}
