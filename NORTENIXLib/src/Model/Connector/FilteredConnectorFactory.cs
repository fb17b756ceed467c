/*
 * Wraps a connector so that its queries pass through a group filter, while commands and connection
 * state come straight from the wrapped connector. FilteredQuery asks the inner query first. It
 * then keeps only the stations and bikes whose groups share an id with the filter. The rider's
 * occupied bikes and the mini survey pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NORTENIX.Model.Bike;
using NORTENIX.Model.MiniSurvey;
using NORTENIX.Model.Services.CopriApi;
using NORTENIX.Model.Station;

namespace NORTENIX.Model.Connector
{
    public static class FilteredConnectorFactory
    {
        /// <summary>
        /// Queries of the connector show only stations and bikes of the filter's groups; a null
        /// filter shows all.
        /// </summary>
        public static IFilteredConnector Create(IEnumerable<string> filter, IConnector connector) => new FilteredConnector(filter, connector);

        private class FilteredConnector : IFilteredConnector
        {
            public FilteredConnector(IEnumerable<string> filter, IConnector connector)
            {
                Connector = connector;
                // The filter is copied into a list once, so later changes to the caller's sequence
                // change nothing shown; a null filter stays null and passes everything.
                Query = new FilteredQuery(filter?.ToList(), connector.Query);
            }

            public IConnector Connector { get; }
            public IConnectorCommand Command => Connector.Command;
            public IConnectorQuery Query { get; }
            public bool IsConnected => Connector.IsConnected;
        }

        private class FilteredQuery : IConnectorQuery
        {
            private readonly List<string> m_oFilter;
            private readonly IConnectorQuery m_oQuery;

            public FilteredQuery(List<string> filter, IConnectorQuery query)
            {
                m_oFilter = filter;
                m_oQuery = query;
            }

            /// <summary>
            /// A group is shown when it shares at least one id with the filter. For example, groups
            /// {"A","B"} pass with filter {"B"} but not with {"C"}. An empty filter list, unlike
            /// null, hides everything.
            /// </summary>
            private bool IsShown(IEnumerable<string> group) => m_oFilter == null || group.Intersect(m_oFilter).Any();

            /// <summary>
            /// Builds a new collection keyed by bike id, leaving the inner answer's collection as
            /// it was.
            /// </summary>
            private BikeCollection Filter(BikeCollection bikes) => new BikeCollection(bikes.Where(x => IsShown(x.Group)).ToDictionary(x => x.Id));

            public async Task<Result<StationsAndBikesContainer>> GetBikesAndStationsAsync()
            {
                var result = await m_oQuery.GetBikesAndStationsAsync();
                var stations = result.Response.StationsAll;
                // The filtered station dictionary keeps the inner answer's backend version.
                // General data and any exception pass through, so an answer served from the cache
                // stays marked with its failure.
                return new Result<StationsAndBikesContainer>(
                    new StationsAndBikesContainer(new StationDictionary(stations.CopriVersion, stations.Where(x => IsShown(x.Group))), Filter(result.Response.Bikes)),
                    result.GeneralData,
                    result.Exception);
            }

            public async Task<Result<BikeCollection>> GetBikesOccupiedAsync()
            {
                // The rider's own bikes are always shown.
                return await m_oQuery.GetBikesOccupiedAsync();
            }

            public Task<Result<MiniSurveyModel>> GetMiniSurveyAsync() => m_oQuery.GetMiniSurveyAsync();
        }
    }
}
