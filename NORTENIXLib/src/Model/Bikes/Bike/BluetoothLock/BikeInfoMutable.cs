/*
 * Extends the view-side bike with a mutable Bluetooth lock built from the source bike's lock data.
 * Guid, state and battery can change afterwards. The seed and user key start as empty arrays until
 * the key command fills them from the backend.
 */
using System;
using NORTENIX.Model.Bike.BluetoothLock;

namespace NORTENIX.Model.Bikes.Bike.BluetoothLock
{
    public class BikeInfoMutable : BC.BikeInfoMutable, IBikeInfoMutable
    {
        public BikeInfoMutable(BikeInfo bike, Func<DateTime> dateTimeProvider = null) : base(bike, dateTimeProvider)
        {
            // bike.LockInfo is read without a null check, so the source bike must carry lock info.
            LockInfo = new LockInfoMutable(bike.LockInfo.Id, bike.LockInfo.Guid, bike.LockInfo.State, bike.LockInfo.BatteryPercentage);
        }

        public ILockInfoMutable LockInfo { get; }

        public override string ToString() => $"{base.ToString()}, lock {LockInfo.Id} {LockInfo.State}";
    }

    public class LockInfoMutable : ILockInfoMutable
    {
        public LockInfoMutable(int id, Guid guid, LockingState state, double batteryPercentage)
        {
            Id = id;
            Guid = guid;
            State = state;
            BatteryPercentage = batteryPercentage;
        }

        public int Id { get; }
        public Guid Guid { get; set; }
        public LockingState State { get; set; }
        public double BatteryPercentage { get; set; }
        public byte[] Seed { get; set; } = new byte[0];
        public byte[] UserKey { get; set; } = new byte[0];
    }
}
