// Stand-in for Xamarin.Essentials: the app's name and the phone's settings page of the app.
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The app's name as the phone shows it.</summary>
        public static string Name => "NORTENIX";

        public static void ShowSettingsUI() => Console.WriteLine("[Settings] The app's settings page is open.");
    }
}
