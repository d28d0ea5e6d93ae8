/*
 * Holds the reply to an analysis-result check, deserialized from JSON through the JsonProperty
 * names. Unlike the basic-info reply, it nests file, behavioral and component details in
 * sub-objects next to the verdict fields, and ToString gives a one-line summary for logs.
 */
using Newtonsoft.Json;
using System;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class CheckAnalysisResultResponse
    {
        [JsonProperty("additional_file_info")]
        public AdditionalFileInfo AdditionalFileInfo { get; set; }

        [JsonProperty("basic_file_info")]
        public BasicFileInfo BasicFileInfo { get; set; }

        [JsonProperty("behavioral_info")]
        public BehavioralInfo BehavioralInfo { get; set; }
        
        [JsonProperty("component_analysis_results")]
        public ComponentAnalysisResults ComponentAnalysisResults { get; set; }

        [JsonProperty("first_analysis_date")]
        public DateTime? FirstAnalysisDate { get; set; }

        [JsonProperty("last_analysis_date")]
        public DateTime? LastAnalysisDate { get; set; }

        [JsonProperty("malware_probability")]
        public float? MalwareProbability { get; set; }

        /// <summary>
        /// Null when the reply omits number_of_seen_before, so an absent count is not confused with
        /// zero.
        /// </summary>
        [JsonProperty("number_of_seen_before")]
        public int? NumberOfSeenBefore { get; set; }

        /// <summary>
        /// A reply without return_code leaves this at the enum's default value.
        /// </summary>
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }

        [JsonProperty("verdict_source")]
        public string VerdictSource { get; set; }

        [JsonProperty("white_listed")]
        public bool IsWhiteListed { get; set; }

        /// <summary>
        /// Null when the reply sends no category_ids.
        /// </summary>
        [JsonProperty("category_ids")]
        public FileCategories[] CategoryIds { get; set; }

        public override string ToString()
        {
            // Reads SHA1 from BasicFileInfo, or the top-level SHA1 property when a reply (an
            // error, say) carries no BasicFileInfo.
            return $"SHA1: {BasicFileInfo?.SHA1 ?? SHA1} Verdict: {Verdict}";
        }
    }
}
