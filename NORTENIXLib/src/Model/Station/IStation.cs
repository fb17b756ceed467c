/*
 * One station: its id, groups, position, name and operator.
 */
using System.Collections.Generic;
using NORTENIX.Model.Land;
using NORTENIX.Model.Operator;

namespace NORTENIX.Model.Station
{
    public interface IStation
    {
        string Id { get; }
        IEnumerable<string> Group { get; }
        IPosition Position { get; }
        string StationName { get; }
        OperatorData OperatorData { get; }
    }
}
