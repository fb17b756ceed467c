namespace NORTENIX.Model.Bikes.Bike.BluetoothLock
{
    /// <summary>
    /// A bike with a Bluetooth lock.
    /// </summary>
    public interface IBikeInfoMutable : BC.IBikeInfoMutable
    {
        ILockInfoMutable LockInfo { get; }
    }
}
