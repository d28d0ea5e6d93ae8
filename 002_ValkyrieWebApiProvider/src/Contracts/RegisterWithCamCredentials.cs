/*
 * Form for registering by user name and password together with product name, version and API key.
 * Every property is settable, and one left null is still posted, as an empty value.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithCamCredentials
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
