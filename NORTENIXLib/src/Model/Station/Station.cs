/*
 * Holds one station's data as given, rejecting a missing id and turning a missing group list or
 * name into empty ones.
 */
using System;
using System.Collections.Generic;
using NORTENIX.Model.Land;
using NORTENIX.Model.Operator;

namespace NORTENIX.Model.Station
{
    public class Station : IStation
    {
        public Station(string id, IEnumerable<string> group, IPosition position, string stationName = "", OperatorData operatorData = null)
        {
            // StationDictionary keys stations by Id, so a null id would also fail there.
            Id = id ?? throw new ArgumentException("Can not create station. No id available.");
            Group = group ?? new List<string>();
            // Position and OperatorData may stay null, unlike in NullStation, which returns empty
            // objects.
            Position = position;
            StationName = stationName ?? string.Empty;
            OperatorData = operatorData;
        }

        public string Id { get; }
        public IEnumerable<string> Group { get; }
        public IPosition Position { get; }
        public string StationName { get; }
        public OperatorData OperatorData { get; }
    }
}
