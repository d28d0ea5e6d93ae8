using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Asks for the state of the manual analysis of one file.
    /// </summary>
    public class ManualStatusRequest : RequestBase
    {
        [JsonProperty("sha1")]
        public string SHA1 { get; set; }
    }
}
