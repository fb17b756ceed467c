namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// The lock was not found or did not answer.
    /// </summary>
    public class OutOfReachException : System.Exception
    {
        public OutOfReachException() : base("Lock is out of reach.") { }
    }
}
