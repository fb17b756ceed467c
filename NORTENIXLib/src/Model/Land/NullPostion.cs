/*
 * Stands for an unknown position: both coordinates are NaN, so IsValid is always false.
 */
using System;

namespace NORTENIX.Model.Land
{
    public class NullPostion : IPosition, IEquatable<IPosition>
    {
        public double Latitude => double.NaN;
        public double Longitude => double.NaN;

        public bool IsValid => Position.GetIsValid(Latitude, Longitude);

        internal NullPostion()
        {

        }

        /// <summary>
        /// Equal to any other invalid position, but not to null or to a valid one, via
        /// Position.GetEquals.
        /// </summary>
        public bool Equals(IPosition other)
        {
            return Position.GetEquals(this, other);
        }


    }


}
