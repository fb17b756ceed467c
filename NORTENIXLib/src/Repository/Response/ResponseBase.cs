using Newtonsoft.Json;

namespace NORTENIX.Repository.Response
{
    /// <summary>
    /// What every answer of the backend holds.
    /// </summary>
    public class ResponseBase
    {
        [JsonProperty("response")]
        public string Response { get; set; }

        /// <summary>
        /// "OK", or "Failure &lt;code&gt;: &lt;text&gt;".
        /// </summary>
        [JsonProperty("response_state")]
        public string ResponseState { get; set; }

        [JsonProperty("copri_version")]
        public string CopriVersion { get; set; }

        [JsonProperty("authcookie")]
        public string AuthCookie { get; set; }
    }

    public class AuthorizationResponse : ResponseBase
    {
        [JsonProperty("mail")]
        public string Mail { get; set; }

        [JsonProperty("user_groups")]
        public string[] UserGroups { get; set; }
    }
}
