namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// Auth data is missing or invalid, or the seed was already used.
    /// </summary>
    public class AuthKeyException : System.Exception
    {
        public AuthKeyException(string message) : base(message) { }
    }
}
