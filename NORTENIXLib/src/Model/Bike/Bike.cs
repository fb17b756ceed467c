using System;
using System.Collections.Generic;

namespace NORTENIX.Model.Bike
{
    /// <summary>
    /// Definition of a Bike in NORTENIX
    /// </summary>
    public class Bike : IEquatable<Bike>
    {
        /// <summary>
        /// Constructor for Bike
        /// </summary>
        /// <param name="p_strId">id of the bike.</param>
        /// <param name="wheelType">Wheel type of the bike.</param>
        /// <param name="typeOfBike">Type of the bike.</param>
        /// <param name="lockModel">LockModel with information about associated lock.</param>
        /// <param name="description">Additional description of the bike (optional)</param>
        public Bike(string p_strId, LockModel lockModel, WheelType? wheelType = null, TypeOfBike? typeOfBike = null, string description = null)
        {
            WheelType = wheelType;
            TypeOfBike = typeOfBike;
            LockModel = lockModel;
            Id = p_strId;
            Description = description;
        }

        /// <summary>
        /// String representation of a bike and its wheel type and type.
        /// </summary>
        /// <returns>string with all information.</returns>
        public override string ToString()
        {
            // The full form is used only when both wheel type and kind are set, and the
            // description is then left out.
            if (WheelType != null && TypeOfBike != null)
            {
                return "Id=" + Id
                    + (WheelType != null ? $", wheel(s)={WheelType}" : string.Empty)
                    + (TypeOfBike != null ? $", type={TypeOfBike}" : "") + ".";
            }
            else
            {
                // Reached when wheel type or kind is null. Only the id and a non-empty description
                // are shown.
                return "Id=" + Id
                    + (!String.IsNullOrEmpty(Description) ? ", " + Description : "");
            }
        }

        /// <summary>
        /// Id of the bike.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Wheel Type of the bike.
        /// </summary>
        public WheelType? WheelType { get; }

        /// <summary>
        /// Type of the bike.
        /// </summary>
        public TypeOfBike? TypeOfBike { get; }

        /// <summary>
        /// Lock Model of the Lock on this bike.
        /// </summary>
        public LockModel LockModel { get; private set; }

        /// <summary>
        /// Description or additional information additional to the Bike
        /// </summary>
        public string Description { get; }

        // *** Functions regarding Equality ***

        public override bool Equals(Object obj)
        {
            Bike other = obj as Bike;
            // Comparing with null goes through the == operator, which handles null cases itself,
            // so this does not recurse into Equals.
            if (other == null)
                return false;
            else
                return Equals(other);
        }

        public bool Equals(Bike other)
        {
            // The lock model is not compared, so bikes that differ only in their lock are equal.
            if (other != null && Id == other.Id && WheelType == other.WheelType && TypeOfBike == other.TypeOfBike && Description == other.Description)
                return true;
            else
                return false;
        }

        public static bool operator ==(Bike bike1, Bike bike2)
        {
            // The default comparer gives true for two nulls and false for one null before calling
            // Equals(Bike).
            return EqualityComparer<Bike>.Default.Equals(bike1, bike2);
        }

        public static bool operator !=(Bike bike1, Bike bike2)
        {
            return !(bike1 == bike2);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal bikes hash alike. Products wrap on overflow
            // in an unchecked context.
            int hashCode = -390870100;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            // A null wheel type makes the lifted sum null, and GetValueOrDefault turns it into 0,
            // so the hash restarts from 0.
            hashCode = (hashCode * -1521134295 + WheelType?.GetHashCode()).GetValueOrDefault();
            hashCode = (hashCode * -1521134295 + TypeOfBike?.GetHashCode()).GetValueOrDefault();
            hashCode = (hashCode * -1521134295 + Description?.GetHashCode()).GetValueOrDefault();
            return hashCode;
        }
    }
}
