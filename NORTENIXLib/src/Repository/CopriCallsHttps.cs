/*
 * Posts requests to the backend as JSON and turns failure answers into exceptions. PostAsync
 * merges the caller's parameters with the request name, session cookie and merchant id, sends them
 * over one HttpClient shared by all instances, and deserializes the reply into the requested
 * response type. DoRequestAsync runs PostAsync and then GetException, which reads ResponseState
 * and picks an exception by the number after Failure. Connection problems surface as
 * WebConnectFailureException before any answer is parsed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using NORTENIX.Model.Connector;
using NORTENIX.Repository.Exception;
using NORTENIX.Repository.Response;

namespace NORTENIX.Repository
{
    /// <summary>
    /// Calls the backend: one JSON request a call, posted to the server URI. A failure answer
    /// is thrown as the exception that its code stands for.
    /// </summary>
    public class CopriCallsHttps
    {
        /// <summary>
        /// Static, so every instance reuses one client and its connections. A request that runs
        /// past 30 seconds is cancelled by HttpClient and shows up as TaskCanceledException.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Uri m_oServerUri;
        private readonly AppContextInfo m_oAppContextInfo;

        public CopriCallsHttps(Uri serverUri, AppContextInfo appContextInfo, string sessionCookie)
        {
            // No request can be posted without a server URI, so construction fails here with
            // ArgumentException.
            m_oServerUri = serverUri ?? throw new ArgumentException("Can not create backend calls. No server uri available.");
            m_oAppContextInfo = appContextInfo;
            SessionCookie = sessionCookie ?? string.Empty;
        }

        public string SessionCookie { get; }

        /// <summary>
        /// Posts the request and throws the exception of a failure answer.
        /// </summary>
        public async Task<T> DoRequestAsync<T>(string request, IDictionary<string, object> parameters = null) where T : ResponseBase
        {
            T response = await PostAsync<T>(request, parameters);
            // PostAsync hands failure answers back unchanged, so this check is what makes them
            // throw.
            System.Exception failure = GetException(response);
            if (failure != null)
            {
                throw failure;
            }
            return response;
        }

        /// <summary>
        /// Posts the request with the session cookie; parameters are added as they are. A failure
        /// answer is returned like any other.
        /// </summary>
        public async Task<T> PostAsync<T>(string request, IDictionary<string, object> parameters = null) where T : ResponseBase
        {
            // Copies the caller's dictionary, then sets the three fixed keys through the indexer.
            // A parameter named request, authcookie or merchant_id is therefore overwritten, not
            // sent.
            var body = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>())
            {
                ["request"] = request,
                ["authcookie"] = SessionCookie,
                ["merchant_id"] = m_oAppContextInfo?.MerchantId,
            };

            string answer;
            try
            {
                using (var message = new HttpRequestMessage(HttpMethod.Post, m_oServerUri))
                {
                    message.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    message.Headers.UserAgent.ParseAdd(m_oAppContextInfo?.UserAgent ?? "NORTENIX");
                    using (HttpResponseMessage response = await Client.SendAsync(message))
                    {
                        // A non-success HTTP status throws HttpRequestException, which the catch
                        // below wraps just like a lost connection.
                        response.EnsureSuccessStatusCode();
                        answer = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (System.Exception exception) when (exception is HttpRequestException || exception is TaskCanceledException)
            {
                Log.ForContext<CopriCallsHttps>().Information("Request {Request} did not reach the backend. {Exception}", request, exception);
                // Callers get one exception type for timeouts, unreachable hosts and HTTP errors,
                // with the original kept as the inner exception.
                throw new WebConnectFailureException($"Request {request} did not reach the backend.", exception);
            }

            return JsonConvert.DeserializeObject<T>(answer);
        }

        /// <summary>
        /// The exception that "Failure &lt;code&gt;: &lt;text&gt;" stands for; null for "OK".
        /// </summary>
        public static System.Exception GetException(ResponseBase response)
        {
            // The pattern takes the optional digits after Failure as the code and the rest as the
            // text. For example, "Failure 4001: lock busy" gives code 4001 and text "lock busy".
            Match failure = Regex.Match(response?.ResponseState ?? "Failure: no answer", @"^Failure\s*(\d*):?\s*(.*)$");
            // Only a state beginning with Failure produces an exception; OK and any other wording
            // give null.
            if (response?.ResponseState == "OK" || !failure.Success)
            {
                return null;
            }

            string text = failure.Groups[2].Value;
            var bikeResponse = response as BikesReservedOccupiedResponse;
            switch (failure.Groups[1].Value)
            {
                case "1001":
                    return new AuthcookieNotDefinedException(response, text);
                case "1002":
                    return new InvalidAuthorizationResponseException(response, text);
                // The when guards need the bike answer for its station and distance. Any other
                // answer type with code 3001 or 3002 falls through to default.
                case "3001" when bikeResponse != null:
                    return new NotAtStationException(bikeResponse, text);
                case "3002" when bikeResponse != null:
                    return new NoGPSDataException(bikeResponse, text);
                case "4001":
                    return new Services.CopriLock.Exception.OutOfReachException(text);
                case "4002":
                    return new Services.CopriLock.Exception.CouldntOpenBoldIsBlockedException(text);
                default:
                    // A failure with an unlisted or empty code on a return request becomes
                    // ReturnBikeException, the base type of the two station-related exceptions.
                    if (response.Response == "return" && bikeResponse != null)
                    {
                        return new ReturnBikeException(bikeResponse, text);
                    }
                    return new ResponseException(response, text);
            }
        }
    }
}
