/*
 * Form for registering by license ID, with product name, version and API key. Unset properties are
 * posted as empty form values.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class RegisterWithCamLicenseRequest
    {
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        [JsonProperty("license_id")]
        public string LicenseId { get; set; }

        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
    }
}
