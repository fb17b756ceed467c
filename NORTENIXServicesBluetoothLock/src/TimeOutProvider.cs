using System;

namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// The first try to connect a lock waits the set time-out, every later try twice as long.
    /// </summary>
    public class TimeOutProvider : ITimeOutProvider
    {
        public TimeOutProvider(TimeSpan multiConnect) => MultiConnect = multiConnect;

        public TimeSpan MultiConnect { get; }

        public TimeSpan GetSingleConnect(int connectTry) => connectTry <= 1 ? MultiConnect : MultiConnect + MultiConnect;
    }
}
