namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// A lock characteristic could not be found.
    /// </summary>
    public class CoundntGetCharacteristicException : System.Exception
    {
        public CoundntGetCharacteristicException(string message) : base(message) { }
    }
}
