namespace NORTENIX.Model.Device
{
    /// <summary>
    /// The web views of the app.
    /// </summary>
    public interface IWebView
    {
        /// <summary>
        /// Forgets the cookies of every page shown.
        /// </summary>
        void ClearCookies();
    }
}
