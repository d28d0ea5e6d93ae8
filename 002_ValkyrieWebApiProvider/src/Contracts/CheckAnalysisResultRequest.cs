/*
 * Request that names one analysis by ID; its analysis_id field and base-class API key are fixed at
 * construction.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class CheckAnalysisResultRequest : RequestBase
    {
        public CheckAnalysisResultRequest(string analysisId, string apiKey)
        {
            ApiKey = apiKey;
            AnalysisId = analysisId;
        }
        [JsonProperty("analysis_id")]
        public string AnalysisId { get; }
    }
}
