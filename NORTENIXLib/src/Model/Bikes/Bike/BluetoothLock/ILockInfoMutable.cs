using System;
using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.Model.Bikes.Bike.BluetoothLock
{
    /// <summary>
    /// A bike's Bluetooth lock and the keys the backend handed out for it.
    /// </summary>
    public interface ILockInfoMutable
    {
        int Id { get; }
        Guid Guid { get; set; }
        LockingState State { get; set; }
        double BatteryPercentage { get; set; }
        byte[] Seed { get; set; }
        byte[] UserKey { get; set; }
    }
}
