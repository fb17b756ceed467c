/*
 * Wraps a dictionary of bikes keyed by id, answers lookups by id and enumerates the bikes.
 */
using System.Collections;
using System.Collections.Generic;
using NORTENIX.Model.Bike.BC;

namespace NORTENIX.Model.Bike
{
    /// <summary>
    /// Bikes by id.
    /// </summary>
    public class BikeCollection : IEnumerable<BikeInfo>
    {
        private readonly Dictionary<string, BikeInfo> m_oBikes;

        public BikeCollection() : this(new Dictionary<string, BikeInfo>()) { }

        public BikeCollection(Dictionary<string, BikeInfo> bikes)
        {
            // A null dictionary becomes an empty one, so Count, lookup and enumeration work
            // without null checks; a dictionary that is passed in is used as it is, not copied.
            m_oBikes = bikes ?? new Dictionary<string, BikeInfo>();
        }

        public int Count => m_oBikes.Count;

        /// <summary>
        /// The bike of that id, or null.
        /// </summary>
        public BikeInfo GetById(string id) => id != null && m_oBikes.TryGetValue(id, out var bike) ? bike : null;

        public IEnumerator<BikeInfo> GetEnumerator() => m_oBikes.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
