using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The uploaded file's SHA-1 and the verdict of its automatic analysis.
    /// </summary>
    public class SubmitToAutomaticResponse : ValkyrieResponse
    {
        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }
    }
}
