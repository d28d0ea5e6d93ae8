using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The api key that every request after registration carries.
    /// </summary>
    public class RequestBase
    {
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
