using System;

namespace NORTENIX.Model.Device
{
    public interface IAppInfo
    {
        /// <summary>
        /// The version of the app installed.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// The app's page in the store, where it can be rated.
        /// </summary>
        string StoreUrl { get; }
    }
}
