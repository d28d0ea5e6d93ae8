using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The latest manual analysis of the file and its verdict (Pending while it runs).
    /// </summary>
    public class ManualStatusResponse : ValkyrieResponse
    {
        [JsonProperty("analysis_id")]
        public string AnalysisId { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }
    }
}
