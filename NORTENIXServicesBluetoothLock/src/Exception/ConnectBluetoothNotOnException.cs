namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Bluetooth is off, so no lock can be searched.
    /// </summary>
    public class ConnectBluetoothNotOnException : System.Exception
    {
        public ConnectBluetoothNotOnException() : base("Can not connect. Bluetooth is not on.") { }
    }
}
