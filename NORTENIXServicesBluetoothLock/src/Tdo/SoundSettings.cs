namespace NORTENIX.Services.BluetoothLock.Tdo
{
    /// <summary>
    /// The byte written to the sound characteristic.
    /// </summary>
    public enum SoundSettings
    {
        AllOff = 0,
        AllOn = 1,
    }
}
