/*
 * Supplies the app's version and its Google Play store address on Android. The version is kept in
 * a static field that only the internal constructor sets: its first call always fills the field,
 * and later calls return early without changing it.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using NORTENIX.Model.Device;

using Uri = Android.Net.Uri;
using Serilog;

namespace NORTENIX.Droid.Model.Device
{
    /// <summary>
    /// This class tells about the version of the app.
    /// </summary>
    public class AppInfo: IAppInfo
    {
        #region Private Member
        private static Version m_oVersion;
        #endregion

        #region Konstruktor
        public AppInfo()
        {
        }

        internal AppInfo(string p_strVersionText)
        {
            if (m_oVersion != null)
            {
                return;
            }

            if (!Version.TryParse(p_strVersionText, out Version l_oVersion))
            {
                // Unparsable text, null included, still fills the field, so a later call with
                // valid text cannot replace this 0.8.
                m_oVersion = new Version(0, 8);
                return;
            }

            m_oVersion = l_oVersion;
        }
        #endregion


        #region Properrties
        /// <summary>
        /// 0.9 means the internal constructor has not run yet; 0.8 means it ran with unparsable
        /// text.
        /// </summary>
        public Version Version => (m_oVersion == null ? new Version(0, 9) : m_oVersion);

        public string StoreUrl
        {
            get
            {
                string l_strStoreUrl = "https://play.google.com/store/apps/details?id=";
                l_strStoreUrl += Android.App.Application.Context.PackageName;
                return l_strStoreUrl;
            }
        }
        #endregion
    }
}
