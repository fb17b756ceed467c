/*
 * Copies a backend bike's fixed fields into a view-side bike whose only changeable part is its
 * state. That state is a mutable object built from the bike's state and an optional clock. The
 * Bluetooth and backend-lock variants derive from it and add their lock.
 */
using System;
using System.Collections.Generic;
using NORTENIX.Model.Bike;
using NORTENIX.Model.State;

namespace NORTENIX.Model.Bikes.Bike.BC
{
    public class BikeInfoMutable : IBikeInfoMutable
    {
        public BikeInfoMutable(Model.Bike.BC.BikeInfo bike, Func<DateTime> dateTimeProvider = null)
        {
            Id = bike.Id;
            LockModel = bike.LockModel;
            WheelType = bike.WheelType;
            TypeOfBike = bike.TypeOfBike;
            Description = bike.Description;
            StationId = bike.StationId;
            // Group and tariff are assigned by reference, so they are the same objects as the
            // source bike's.
            Group = bike.Group;
            TariffDescription = bike.TariffDescription;
            OperatorUri = bike.OperatorUri;
            // The clock provider is handed to the state as it is, null included.
            State = new StateInfoMutable(dateTimeProvider, bike.State);
        }

        public string Id { get; }
        public LockModel LockModel { get; }
        public WheelType? WheelType { get; }
        public TypeOfBike? TypeOfBike { get; }
        public string Description { get; }
        public string StationId { get; }
        public IEnumerable<string> Group { get; }
        public TariffDescription TariffDescription { get; }
        public Uri OperatorUri { get; }
        public IStateInfoMutable State { get; }

        /// <summary>
        /// The text shows the id, the lock model and the state.
        /// </summary>
        public override string ToString() => $"Id={Id}, {LockModel}, {State}";
    }
}
