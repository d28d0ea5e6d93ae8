using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Answer of the three registrations; ApiKey is set only when the registration succeeds.
    /// </summary>
    public class RegisterWithResponse : ValkyrieResponse
    {
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
