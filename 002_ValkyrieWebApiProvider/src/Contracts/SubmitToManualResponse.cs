using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// A manual analysis is known by its AnalysisId (see CheckAnalysisResultRequest).
    /// </summary>
    public class SubmitToManualResponse : ValkyrieResponse
    {
        [JsonProperty("analysis_id")]
        public string AnalysisId { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }
    }
}
