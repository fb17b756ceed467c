namespace NORTENIX.Model.Device
{
    /// <summary>
    /// Opens a web page in the phone's browser.
    /// </summary>
    public interface IExternalBrowserService
    {
        void OpenUrl(string url);
    }
}
