/*
 * Deletes every cookie held by Android's WebView cookie manager.
 */
using Android.Webkit;

namespace NORTENIX.Droid.Model.Device
{
    public class WebView : NORTENIX.Model.Device.IWebView
    {
        public void ClearCookies()
        {
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
