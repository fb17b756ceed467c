/*
 * Creates a Position, or a NullPostion when either coordinate is NaN, which keeps the throwing
 * constructor from being reached. Calling Create() with no arguments gives a NullPostion.
 */
using System;
namespace NORTENIX.Model.Land
{
    public static class PositionFactory
    {
        public static IPosition Create(double latitude = Double.NaN, double longitude = Double.NaN) => !Position.GetIsValid(longitude, latitude) ? new NullPostion() : (new Position(latitude, longitude));

    }
}
