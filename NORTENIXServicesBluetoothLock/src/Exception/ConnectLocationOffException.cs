namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Searching locks needs location to be switched on.
    /// </summary>
    public class ConnectLocationOffException : System.Exception
    {
        public ConnectLocationOffException() : base("Can not connect. Location is off.") { }
    }
}
