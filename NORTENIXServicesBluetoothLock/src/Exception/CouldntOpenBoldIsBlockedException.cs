namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// The bolt could not move when opening.
    /// </summary>
    public class CouldntOpenBoldIsBlockedException : System.Exception
    {
        public CouldntOpenBoldIsBlockedException() : base("Lock can not be opened. Bold is blocked.") { }
    }
}
