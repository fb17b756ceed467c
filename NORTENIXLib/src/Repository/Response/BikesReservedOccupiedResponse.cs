using System;
using Newtonsoft.Json;

namespace NORTENIX.Repository.Response
{
    /// <summary>
    /// Answer of a request about the rider's bikes: the bike it changed, the rider's bikes, and
    /// what a return brings.
    /// </summary>
    public class BikesReservedOccupiedResponse : ResponseBase
    {
        [JsonProperty("bike")]
        public BikeDto Bike { get; set; }

        [JsonProperty("bikes_occupied")]
        public BikeDto[] BikesOccupied { get; set; }

        /// <summary>
        /// The station a bike was returned at, or the nearest one of a return away from stations.
        /// </summary>
        [JsonProperty("station")]
        public string Station { get; set; }

        /// <summary>
        /// Metres to the nearest station of a return away from stations.
        /// </summary>
        [JsonProperty("distance")]
        public int Distance { get; set; }

        [JsonProperty("co2saving")]
        public string Co2Saving { get; set; }

        [JsonProperty("mini_survey")]
        public MiniSurveyDto MiniSurvey { get; set; }
    }

    /// <summary>
    /// The keys of a Bluetooth lock: a fresh seed and the user key, both as hex digits.
    /// </summary>
    public class AuthKeysResponse : ResponseBase
    {
        [JsonProperty("seed")]
        public string Seed { get; set; }

        [JsonProperty("user_key")]
        public string UserKey { get; set; }
    }

    public class BikeDto
    {
        [JsonProperty("bike")]
        public string Bike { get; set; }

        [JsonProperty("station")]
        public string Station { get; set; }

        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        /// <summary>
        /// "Bluetooth", "Copri" or "Classic".
        /// </summary>
        [JsonProperty("lock")]
        public string Lock { get; set; }

        /// <summary>
        /// "free", "reserved" or "booked".
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("wheels")]
        public string Wheels { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("tariff")]
        public TariffDto Tariff { get; set; }

        [JsonProperty("operator_uri")]
        public string OperatorUri { get; set; }

        /// <summary>
        /// "open", "closed" or "unknown".
        /// </summary>
        [JsonProperty("lock_state")]
        public string LockState { get; set; }

        [JsonProperty("lock_id")]
        public int LockId { get; set; }

        [JsonProperty("guid")]
        public Guid Guid { get; set; }

        [JsonProperty("battery")]
        public double? Battery { get; set; }

        [JsonProperty("mail")]
        public string Mail { get; set; }

        [JsonProperty("since")]
        public DateTime? Since { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }

    public class TariffDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("eur_per_hour")]
        public double? EurPerHour { get; set; }

        [JsonProperty("free_minutes")]
        public double? FreeMinutes { get; set; }

        [JsonProperty("max_eur_per_day")]
        public double? MaxEurPerDay { get; set; }

        [JsonProperty("abo_eur_per_month")]
        public double? AboEurPerMonth { get; set; }
    }

    public class MiniSurveyDto
    {
        [JsonProperty("survey")]
        public string Survey { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty("footer")]
        public string Footer { get; set; }

        [JsonProperty("questions")]
        public QuestionDto[] Questions { get; set; }
    }

    public class QuestionDto
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// "one" or "text".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("answers")]
        public AnswerDto[] Answers { get; set; }
    }

    public class AnswerDto
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
