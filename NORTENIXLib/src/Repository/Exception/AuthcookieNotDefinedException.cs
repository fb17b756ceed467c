using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// The session is missing or no longer valid.
    /// </summary>
    public class AuthcookieNotDefinedException : ResponseException
    {
        public AuthcookieNotDefinedException(ResponseBase response, string message) : base(response, message) { }
    }
}
