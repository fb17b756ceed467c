using System;
using System.Collections.Generic;
using NORTENIX.Model.Bike;
using NORTENIX.Model.State;

namespace NORTENIX.Model.Bikes.Bike.BC
{
    /// <summary>
    /// A bike as the app shows it, whose state changes while the rider uses it. Bikes of every
    /// lock kind are of this type.
    /// </summary>
    public interface IBikeInfoMutable
    {
        string Id { get; }
        LockModel LockModel { get; }
        WheelType? WheelType { get; }
        TypeOfBike? TypeOfBike { get; }
        string Description { get; }
        string StationId { get; }
        IEnumerable<string> Group { get; }
        TariffDescription TariffDescription { get; }
        Uri OperatorUri { get; }
        IStateInfoMutable State { get; }
    }
}
