namespace NORTENIX.ViewModel.CopriWebView
{
    /// <summary>
    /// The password forgotten page on the backend's host.
    /// </summary>
    public class PasswordForgottonViewModel
    {
        public PasswordForgottonViewModel(string merchantId, string hostName)
        {
            Uri = $"https://{hostName}/app/password-forgotten?merchant_id={System.Uri.EscapeDataString(merchantId ?? string.Empty)}";
        }

        /// <summary>
        /// The address the web view shows.
        /// </summary>
        public string Uri { get; }
    }
}
