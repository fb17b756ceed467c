/*
 * Adds a Bluetooth lock's data to a backend bike. The lock model is fixed to ILockIt, and every
 * other field passes to the base. The lock holds an id, a guid, its locking state and a battery
 * percentage that defaults to NaN.
 */
using System;
using System.Collections.Generic;
using NORTENIX.Model.State;

namespace NORTENIX.Model.Bike.BluetoothLock
{
    /// <summary>
    /// A bike with a Bluetooth lock.
    /// </summary>
    public class BikeInfo : BC.BikeInfo
    {
        public BikeInfo(string id, string stationId, IStateInfo state, LockInfo lockInfo, IEnumerable<string> group = null, WheelType? wheelType = null, TypeOfBike? typeOfBike = null, string description = null, TariffDescription tariffDescription = null, Uri operatorUri = null)
            : base(id, LockModel.ILockIt, stationId, state, group, wheelType, typeOfBike, description, tariffDescription, operatorUri)
        {
            LockInfo = lockInfo;
        }

        public LockInfo LockInfo { get; }
    }

    /// <summary>
    /// The Bluetooth lock of a bike; battery is NaN while unknown.
    /// </summary>
    public class LockInfo
    {
        /// <summary>
        /// NaN as the default tells a missing reading apart from a real 0 percent; the lock-state
        /// command sends the battery only when it is not NaN.
        /// </summary>
        public LockInfo(int id, Guid guid, LockingState state, double batteryPercentage = double.NaN)
        {
            Id = id;
            Guid = guid;
            State = state;
            BatteryPercentage = batteryPercentage;
        }

        public int Id { get; }
        public Guid Guid { get; }
        public LockingState State { get; }
        public double BatteryPercentage { get; }
    }
}
