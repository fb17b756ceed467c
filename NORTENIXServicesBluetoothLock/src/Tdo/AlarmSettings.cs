namespace NORTENIX.Services.BluetoothLock.Tdo
{
    /// <summary>
    /// The byte written to the alarm settings characteristic.
    /// </summary>
    public enum AlarmSettings
    {
        Off = 0,
        On = 1,
    }
}
