using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// The return needs a position and none was sent.
    /// </summary>
    public class NoGPSDataException : ReturnBikeException
    {
        public NoGPSDataException(BikesReservedOccupiedResponse response, string message) : base(response, message) { }
    }
}
