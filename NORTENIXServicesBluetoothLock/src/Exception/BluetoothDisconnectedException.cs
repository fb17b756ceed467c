namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// A lock call needs a connection the lock no longer has.
    /// </summary>
    public class BluetoothDisconnectedException : System.Exception
    {
        public BluetoothDisconnectedException() : base("Lock is not connected.") { }
    }
}
