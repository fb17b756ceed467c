namespace NORTENIX.Services.BluetoothLock.Exception
{
    /// <summary>
    /// The bolt was blocked when opening.
    /// </summary>
    public class CouldntOpenBoldWasBlockedException : System.Exception
    {
        public CouldntOpenBoldWasBlockedException() : base("Lock can not be opened. Bold was blocked.") { }
    }
}
