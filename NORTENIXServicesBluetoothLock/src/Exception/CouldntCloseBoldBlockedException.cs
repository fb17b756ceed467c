namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// The bolt could not move when closing.
    /// </summary>
    public class CouldntCloseBoldBlockedException : System.Exception
    {
        public CouldntCloseBoldBlockedException() : base("Lock can not be closed. Bold is blocked.") { }
    }
}
