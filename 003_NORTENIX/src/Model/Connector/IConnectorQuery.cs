using System.Threading.Tasks;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Services.CopriApi;

namespace NORTENIX.Model.Connector
{
    public interface IConnectorQuery
    {
        /// <summary>
        /// The stations, the free bikes at them and the rider's own bikes.
        /// </summary>
        Task<Result<StationsAndBikesContainer>> GetBikesAndStationsAsync();

        /// <summary>
        /// The bikes the rider has reserved or booked.
        /// </summary>
        Task<Result<BikeCollection>> GetBikesOccupiedAsync();
    }
}
