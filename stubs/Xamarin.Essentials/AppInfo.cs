// Stand-in for Xamarin.Essentials: the phone's settings page of the app.
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static void ShowSettingsUI() => Console.WriteLine("[Settings] The app's settings page is open.");
    }
}
