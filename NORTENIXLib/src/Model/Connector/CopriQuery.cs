using System;
using System.Linq;
using System.Threading.Tasks;
using MonkeyCache.FileStore;
using Serilog;
using NORTENIX.Model.Bike;
using NORTENIX.Model.MiniSurvey;
using NORTENIX.Model.Services.CopriApi;
using NORTENIX.Repository;
using NORTENIX.Repository.Exception;
using NORTENIX.Repository.Response;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// The queries. Connected, an answer younger than expiresAfter comes from the cache and any
    /// other from the backend, which is then kept in the cache; when the backend can't be reached,
    /// or when not connected, the cache answers.
    /// </summary>
    public class CopriQuery : IConnectorQuery
    {
        private readonly CopriCallsHttps m_oCopri;
        private readonly string m_oSessionCookie;
        private readonly string m_oCacheKey;
        private readonly TimeSpan m_oExpiresAfter;

        /// <param name="copri">The backend, or null when not connected.</param>
        public CopriQuery(CopriCallsHttps copri, Uri server, string sessionCookie, TimeSpan expiresAfter)
        {
            m_oCopri = copri;
            m_oSessionCookie = sessionCookie ?? string.Empty;
            m_oCacheKey = GetCacheKey(server, m_oSessionCookie);
            m_oExpiresAfter = expiresAfter;
        }

        private static string GetCacheKey(Uri server, string sessionCookie) => $"{server}|{sessionCookie}";

        /// <summary>
        /// The key of the cached answer of a request to one backend in one session.
        /// </summary>
        public static string GetCacheKey(Uri server, string sessionCookie, string request) => $"{GetCacheKey(server, sessionCookie ?? string.Empty)}|{request}";

        /// <summary>
        /// The keys of the cached query answers of one backend and session.
        /// </summary>
        public static string[] GetCacheKeys(Uri server, string sessionCookie)
            => new[] { "stations", "bikes_occupied" }.Select(x => GetCacheKey(server, sessionCookie, x)).ToArray();

        private async Task<(T Response, System.Exception Exception)> GetAsync<T>(string request) where T : ResponseBase, new()
        {
            string key = $"{m_oCacheKey}|{request}";
            if (m_oCopri == null || (Barrel.Current.Exists(key) && !Barrel.Current.IsExpired(key)))
            {
                return (Barrel.Current.Get<T>(key) ?? new T(), null);
            }

            try
            {
                T response = await m_oCopri.PostAsync<T>(request);
                System.Exception failure = CopriCallsHttps.GetException(response);
                // Without a valid session the stations still come, only the rider's bikes don't.
                if (failure is AuthcookieNotDefinedException)
                {
                    return (response, failure);
                }
                if (failure != null)
                {
                    throw failure;
                }
                Barrel.Current.Add(key, response, m_oExpiresAfter);
                return (response, null);
            }
            catch (WebConnectFailureException exception)
            {
                Log.ForContext<CopriQuery>().Information("Query {Request} answered from cache. {Exception}", request, exception);
                return (Barrel.Current.Get<T>(key) ?? new T(), exception);
            }
        }

        public async Task<Result<StationsAndBikesContainer>> GetBikesAndStationsAsync()
        {
            var (response, exception) = await GetAsync<StationsAllResponse>("stations");
            return new Result<StationsAndBikesContainer>(
                new StationsAndBikesContainer(response.GetStations(), response.GetBikes()),
                new GeneralData(response.GetResourceUrls()),
                exception);
        }

        /// <summary>
        /// The survey that the last return brought and that is not answered yet.
        /// </summary>
        public Task<Result<MiniSurveyModel>> GetMiniSurveyAsync()
            => Task.FromResult(new Result<MiniSurveyModel>(Barrel.Current.Get<MiniSurveyModel>($"{m_oCacheKey}|{MiniSurveyRequest}") ?? new MiniSurveyModel()));

        /// <summary>
        /// Where a return keeps its survey.
        /// </summary>
        public const string MiniSurveyRequest = "mini_survey";

        public async Task<Result<BikeCollection>> GetBikesOccupiedAsync()
        {
            if (string.IsNullOrEmpty(m_oSessionCookie))
            {
                return new Result<BikeCollection>(new BikeCollection());
            }
            var (response, exception) = await GetAsync<BikesReservedOccupiedResponse>("bikes_occupied");
            return new Result<BikeCollection>(TextToTypeHelper.GetBikes(response.BikesOccupied), null, exception);
        }
    }
}
