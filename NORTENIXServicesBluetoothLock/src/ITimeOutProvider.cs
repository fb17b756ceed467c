using System;

namespace NORTENIX.Services.BluetoothLock
{
    public interface ITimeOutProvider
    {
        /// <summary>
        /// The connect time-out set in the settings.
        /// </summary>
        TimeSpan MultiConnect { get; }

        /// <summary>
        /// The time-out of the given try to connect one lock.
        /// </summary>
        TimeSpan GetSingleConnect(int connectTry);
    }
}
