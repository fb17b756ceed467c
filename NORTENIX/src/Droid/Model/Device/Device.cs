/*
 * Reports the device's make, model, platform and OS version through Xamarin.Essentials, plus an
 * identifier read from Android's secure settings.
 */
using Android.App;
using Android.Content;
using Android.Provider;

using NORTENIX.Model.Device;

using Xamarin.Essentials;

namespace NORTENIX.Droid.Model.Device
{
    public class Device : ISmartDevice
    {
        #region Properties
        public string Manufacturer => DeviceInfo.Manufacturer;

        public string Model => DeviceInfo.Model;
        public string PlatformText => DeviceInfo.Platform.ToString();

        public string VersionText => DeviceInfo.VersionString;

        public string Identifier
        {
            get
            {
                Context l_oContext = Android.App.Application.Context;
                // Reads the "android_id" secure setting through the application context's content
                // resolver, afresh on each property access.
                string l_strValue = Android.Provider.Settings.Secure.GetString(l_oContext.ContentResolver, "android_id");

                return l_strValue;
            }
        }
        #endregion
    }
}
