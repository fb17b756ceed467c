namespace NORTENIX.ViewModel.CopriWebView
{
    /// <summary>
    /// The register page on the backend's host.
    /// </summary>
    public class RegisterPageViewModel
    {
        public RegisterPageViewModel(string merchantId, string hostName)
        {
            Uri = $"https://{hostName}/app/register?merchant_id={System.Uri.EscapeDataString(merchantId ?? string.Empty)}";
        }

        /// <summary>
        /// The address the web view shows.
        /// </summary>
        public string Uri { get; }
    }
}
