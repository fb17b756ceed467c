/*
 * Indexes stations by id for lookup and enumeration, together with the backend version that sent
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NORTENIX.Model.Station
{
    /// <summary>
    /// The stations by id, and the backend version that sent them.
    /// </summary>
    public class StationDictionary : IEnumerable<IStation>
    {
        private readonly Dictionary<string, IStation> m_oStations;

        public StationDictionary(Version copriVersion = null, IEnumerable<IStation> stations = null)
        {
            // Without a version given, 0.0 is used.
            CopriVersion = copriVersion ?? new Version(0, 0);
            // ToDictionary throws if two stations share an id or if an id is null.
            m_oStations = (stations ?? Enumerable.Empty<IStation>()).ToDictionary(x => x.Id);
        }

        public Version CopriVersion { get; }

        public int Count => m_oStations.Count;

        /// <summary>
        /// A null id and an unknown id both give null instead of throwing.
        /// </summary>
        public IStation GetById(string id) => id != null && m_oStations.TryGetValue(id, out var station) ? station : null;

        /// <summary>
        /// Stations come out in the dictionary's order, which does not have to match the order they
        /// were given in.
        /// </summary>
        public IEnumerator<IStation> GetEnumerator() => m_oStations.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
