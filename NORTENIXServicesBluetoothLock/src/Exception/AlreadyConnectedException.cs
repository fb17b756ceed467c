namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// A connect was asked for a lock that is connected.
    /// </summary>
    public class AlreadyConnectedException : System.Exception
    {
        public AlreadyConnectedException() : base("Can not connect. Lock is already connected.") { }
    }
}
