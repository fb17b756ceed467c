/*
 * Holds an immutable, valid latitude/longitude pair and defines the equality rules that
 * NullPostion shares. Null equals only null, invalid positions equal each other, and valid ones
 * compare coordinate-wise within a tiny tolerance. The constructor is internal and rejects NaN, so
 * instances are created only inside the assembly.
 */
using System;
namespace NORTENIX.Model.Land
{
    /// <summary>
    /// IPositions are immutable but structual equivalent
    /// </summary>

    public class Position : IPosition, IEquatable<IPosition>
    {
        /// <summary>
        /// The tolerance is below the spacing of doubles near typical coordinate values (about
        /// 7e-15 around 48), so in practice only identical values compare equal.
        /// </summary>
        const double PRECISSION_LATITUDE_LONGITUDE = 0.000000000000001;



        internal Position(double latitude, double longitude)
        {
            if (!GetIsValid(latitude, longitude))
            {
                // Throws when either coordinate is NaN, so a constructed Position is always valid.
                throw new ArgumentNullException();
            }

            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public override bool Equals(object target)
        {
            var othter = target as IPosition;

            if (othter == null)
            {
                return false;
            }
            return GetEquals(this, othter);
        }

        /// <summary>
        /// Only another Position can match; any other IPosition, including NullPostion, yields
        /// false.
        /// </summary>
        public bool Equals(IPosition other) => (other as Position)?.Equals((object)this) ?? false;


        public override int GetHashCode()
        {
            var hashCode = -1416534245;
            hashCode = hashCode * -1521134295 + Latitude.GetHashCode();
            hashCode = hashCode * -1521134295 + Longitude.GetHashCode();
            return hashCode;
        }

        public bool IsValid => GetIsValid(Latitude, Longitude);


        public static bool GetEquals(IPosition source, IPosition target)
        {
            if (source == null || target == null)
            {
                return source == null && target == null;
            }

            if (!source.IsValid || !target.IsValid)
            {
                return !source.IsValid && !target.IsValid;

            }


            return Math.Abs(source.Latitude - target.Latitude) < PRECISSION_LATITUDE_LONGITUDE
                   && Math.Abs(source.Longitude - target.Longitude) < PRECISSION_LATITUDE_LONGITUDE;
        }

        public static bool GetIsValid(double latitude, double longitude) => !double.IsNaN(latitude) && !double.IsNaN(longitude);
    }
}
