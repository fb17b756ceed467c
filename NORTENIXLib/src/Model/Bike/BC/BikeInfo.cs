using System;
using System.Collections.Generic;
using NORTENIX.Model.State;

namespace NORTENIX.Model.Bike.BC
{
    /// <summary>
    /// A bike as the backend reports it: where it stands, its state and tariff. Classic bikes
    /// are of this type; bikes with a Bluetooth or backend lock derive from it.
    /// </summary>
    public class BikeInfo : Bike
    {
        public BikeInfo(string id, LockModel lockModel, string stationId, IStateInfo state, IEnumerable<string> group = null, WheelType? wheelType = null, TypeOfBike? typeOfBike = null, string description = null, TariffDescription tariffDescription = null, Uri operatorUri = null)
            : base(id, lockModel, wheelType, typeOfBike, description)
        {
            StationId = stationId;
            State = state ?? new StateInfo();
            Group = group ?? new List<string>();
            TariffDescription = tariffDescription;
            OperatorUri = operatorUri;
        }

        public string StationId { get; }
        public IStateInfo State { get; }
        public IEnumerable<string> Group { get; }
        public TariffDescription TariffDescription { get; }

        /// <summary>
        /// Where feedback about the bike goes.
        /// </summary>
        public Uri OperatorUri { get; }
    }
}
