/*
 * A backend-locked bike. The lock model is fixed to CopriLock, the other fields pass to the base,
 * and the lock state is wrapped in its own lock info object.
 */
using System;
using System.Collections.Generic;
using NORTENIX.Model.Bikes.Bike.CopriLock;
using NORTENIX.Model.State;

namespace NORTENIX.Model.Bike.CopriLock
{
    /// <summary>
    /// A bike whose lock the backend opens and closes.
    /// </summary>
    public class BikeInfo : BC.BikeInfo
    {
        public BikeInfo(string id, string stationId, IStateInfo state, LockingState lockState, IEnumerable<string> group = null, WheelType? wheelType = null, TypeOfBike? typeOfBike = null, string description = null, TariffDescription tariffDescription = null, Uri operatorUri = null)
            : base(id, LockModel.CopriLock, stationId, state, group, wheelType, typeOfBike, description, tariffDescription, operatorUri)
        {
            LockInfo = new LockInfo(lockState);
        }

        public LockInfo LockInfo { get; }
    }

    /// <summary>
    /// Holds only the locking state, which is set once at construction.
    /// </summary>
    public class LockInfo
    {
        public LockInfo(LockingState state) => State = state;

        public LockingState State { get; }
    }
}
