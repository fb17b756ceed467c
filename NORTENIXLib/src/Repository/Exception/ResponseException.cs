using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// The backend refused a request; Response holds its answer.
    /// </summary>
    public class ResponseException : System.Exception
    {
        public ResponseException(ResponseBase response, string message) : base(message)
        {
            Response = response?.ResponseState;
        }

        public string Response { get; }
    }
}
