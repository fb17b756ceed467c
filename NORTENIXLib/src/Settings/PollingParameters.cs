/*
 * Value object for the polling settings. Two instances are equal when their period and on/off flag
 * match, and Equals, GetHashCode and both operators agree on that.
 */
using System;

namespace NORTENIX.Settings
{
    /// <summary>
    /// How often the bike lists are read again from the backend, and whether at all.
    /// </summary>
    public class PollingParameters : IEquatable<PollingParameters>
    {
        public PollingParameters(TimeSpan period, bool isActivated)
        {
            Period = period;
            IsActivated = isActivated;
        }

        /// <summary>
        /// On, every ten seconds.
        /// </summary>
        public static PollingParameters Default => new PollingParameters(TimeSpan.FromSeconds(10), true);

        public TimeSpan Period { get; }

        public bool IsActivated { get; }

        public bool Equals(PollingParameters other) => other != null && Period == other.Period && IsActivated == other.IsActivated;

        public override bool Equals(object obj) => Equals(obj as PollingParameters);

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal settings always give equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Period, IsActivated);

        /// <summary>
        /// A null left side is equal only to a null right side; otherwise Equals decides, and it
        /// returns false for a null right side.
        /// </summary>
        public static bool operator ==(PollingParameters left, PollingParameters right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(PollingParameters left, PollingParameters right) => !(left == right);

        public override string ToString() => $"Polling is {(IsActivated ? "on" : "off")}, period {Period}.";
    }
}
