namespace NORTENIX.ViewModel.Login
{
    /// <summary>
    /// The rider's account page on the backend's host, opened with the session cookie.
    /// </summary>
    public class ManageAccountViewModel
    {
        public ManageAccountViewModel(string sessionCookie, string merchantId, string hostName)
        {
            Uri = $"https://{hostName}/app/account?authcookie={System.Uri.EscapeDataString(sessionCookie ?? string.Empty)}&merchant_id={System.Uri.EscapeDataString(merchantId ?? string.Empty)}";
        }

        /// <summary>
        /// The address the web view shows.
        /// </summary>
        public string Uri { get; }
    }
}
