namespace NORTENIX.Services.BluetoothLock
{
    /// <summary>
    /// Connection state of a lock.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
    }
}
