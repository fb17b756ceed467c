namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// The lock reported that it is moving when closing.
    /// </summary>
    public class CouldntCloseMovingException : System.Exception
    {
        public CouldntCloseMovingException() : base("Lock can not be closed. Lock is moving.") { }
    }
}
