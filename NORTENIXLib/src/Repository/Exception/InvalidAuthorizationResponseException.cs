using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// Log in was refused: unknown mail or wrong password.
    /// </summary>
    public class InvalidAuthorizationResponseException : ResponseException
    {
        public InvalidAuthorizationResponseException(ResponseBase response, string message) : base(response, message) { }
    }
}
