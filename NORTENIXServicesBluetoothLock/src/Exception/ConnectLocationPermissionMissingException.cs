namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Searching locks needs the location permission, which is not granted.
    /// </summary>
    public class ConnectLocationPermissionMissingException : System.Exception
    {
        public ConnectLocationPermissionMissingException() : base("Can not connect. Location permission is missing.") { }
    }
}
