/*
 * Stands in when no station is selected and returns empty values instead of null, except Id, which
 * is null. Each read builds new objects, so two reads never return the same instance.
 */
using System.Collections.Generic;
using NORTENIX.Model.Land;
using NORTENIX.Model.Operator;

namespace NORTENIX.Model.Station
{
    /// <summary>
    /// No station selected.
    /// </summary>
    public class NullStation : IStation
    {
        public string Id => null;
        public IEnumerable<string> Group => new List<string>();
        public IPosition Position => new NullPostion();
        public string StationName => string.Empty;
        public OperatorData OperatorData => new OperatorData();
    }
}
