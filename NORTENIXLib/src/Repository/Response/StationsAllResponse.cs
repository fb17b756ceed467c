/*
 * Shapes the backend's station listing as Newtonsoft.Json fills it through the JsonProperty names;
 * the base type adds the response state, version and cookie. Each station carries its position,
 * groups and an operator with contact data. ResourceUrlsDto holds the links for fees, bikes,
 * terms, privacy and imprint.
 */
using Newtonsoft.Json;

namespace NORTENIX.Repository.Response
{
    /// <summary>
    /// The stations with their free bikes, and the rider's own bikes.
    /// </summary>
    public class StationsAllResponse : ResponseBase
    {
        [JsonProperty("stations")]
        public StationDto[] Stations { get; set; }

        /// <summary>
        /// Both bike arrays use the same BikeDto shape, so a bike's state and lock fields tell the
        /// two apart only by which array holds it.
        /// </summary>
        [JsonProperty("bikes")]
        public BikeDto[] Bikes { get; set; }

        [JsonProperty("bikes_occupied")]
        public BikeDto[] BikesOccupied { get; set; }

        [JsonProperty("resource_urls")]
        public ResourceUrlsDto ResourceUrls { get; set; }
    }

    public class StationDto
    {
        [JsonProperty("station")]
        public string Station { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// These are plain doubles, so a missing latitude or longitude deserializes to 0, not null.
        /// </summary>
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// A groups field absent from the JSON leaves this array null rather than empty.
        /// </summary>
        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        [JsonProperty("operator")]
        public OperatorDto Operator { get; set; }
    }

    public class OperatorDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mail")]
        public string Mail { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("hours")]
        public string Hours { get; set; }
    }

    public class ResourceUrlsDto
    {
        [JsonProperty("fees")]
        public string Fees { get; set; }

        [JsonProperty("bikes")]
        public string Bikes { get; set; }

        [JsonProperty("agb")]
        public string Agb { get; set; }

        [JsonProperty("privacy")]
        public string Privacy { get; set; }

        [JsonProperty("impress")]
        public string Impress { get; set; }
    }
}
