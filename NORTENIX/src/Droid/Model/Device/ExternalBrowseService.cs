/*
 * Passes a URL to whichever Android app handles viewing it, such as a browser.
 */
using System;

using NORTENIX.Model.Device;

using Android.Content;
using Uri = Android.Net.Uri;

namespace NORTENIX.Droid.Model.Device
{
    public class ExternalBrowseService : IExternalBrowserService
    {
        public void OpenUrl(string p_strUrl)
        {
            var l_oUri = Uri.Parse(p_strUrl);
            var l_oIntent = new Intent(Intent.ActionView, l_oUri);
            // Starting an activity from the application context rather than an Activity needs
            // NewTask.
            l_oIntent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(l_oIntent);
        }
    }
}
