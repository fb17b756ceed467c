namespace NORTENIX.Model.Bike.BluetoothLock
{
    /// <summary>
    /// State of a bike's Bluetooth lock as the app sees it.
    /// </summary>
    public enum LockingState
    {
        Open,
        Closed,
        Disconnected,
        Unknown,
    }
}
