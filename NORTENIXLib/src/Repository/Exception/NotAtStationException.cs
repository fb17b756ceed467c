using NORTENIX.Repository.Response;

namespace NORTENIX.Repository.Exception
{
    /// <summary>
    /// A return away from every station: the nearest one and its distance in metres.
    /// </summary>
    public class NotAtStationException : ReturnBikeException
    {
        public NotAtStationException(BikesReservedOccupiedResponse response, string message) : base(response, message)
        {
            StationNr = response.Station;
            Distance = response.Distance;
        }

        public string StationNr { get; }
        public int Distance { get; }
    }
}
