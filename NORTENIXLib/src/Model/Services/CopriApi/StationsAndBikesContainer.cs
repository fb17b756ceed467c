using NORTENIX.Model.Bike;
using NORTENIX.Model.Station;

namespace NORTENIX.Model.Services.CopriApi
{
    /// <summary>
    /// The stations, and the bikes: those free at the stations and the rider's own.
    /// </summary>
    public class StationsAndBikesContainer
    {
        public StationsAndBikesContainer(StationDictionary stations, BikeCollection bikes)
        {
            StationsAll = stations;
            Bikes = bikes;
        }

        public StationDictionary StationsAll { get; }
        public BikeCollection Bikes { get; }
    }
}
