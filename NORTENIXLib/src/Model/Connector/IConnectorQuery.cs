using System.Threading.Tasks;
using NORTENIX.Model.Bike;
using NORTENIX.Model.MiniSurvey;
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

        /// <summary>
        /// The survey that the last return brought and that is not answered yet; one without
        /// questions when there is none.
        /// </summary>
        Task<Result<MiniSurveyModel>> GetMiniSurveyAsync();
    }
}
