/*
 * Holds the reply to a basic-info lookup, filled by Newtonsoft from JSON through the JsonProperty
 * names. The provider hands it out only through the IBasicInfoResponse interface. Nullable dates
 * and probability stay null when the reply omits them. Missing bools read as false.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class BasicInfoResponse
        : IBasicInfoResponse
    {
        [JsonProperty("first_analysis_date")]
        public DateTime? FirstAnalysisDate { get; set; }

        [JsonProperty("last_analysis_date")]
        public DateTime? LastAnalysisDate { get; set; }

        [JsonProperty("malware_probability")]
        public float? MalwareProbability { get; set; }
        
        [JsonProperty("presence")]
        public bool Presence { get; set; }

        [JsonProperty("upload")]
        public bool Upload { get; set; }

        /// <summary>
        /// When the reply has no return_code field, this keeps the enum's default value rather than
        /// failing.
        /// </summary>
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }

        [JsonProperty("verdict")]
        public ValkyrieVerdict Verdict { get; set; }

        [JsonProperty("verdict_source")]
        public string VerdictSource { get; set; }

        [JsonProperty("white_listed")]
        public bool IsWhiteListed { get; set; }

        [JsonProperty("category_ids")]
        public FileCategories[] CategoryIds { get; set; }

        /// <summary>
        /// Null when the reply leaves the field out, not an empty dictionary.
        /// </summary>
        [JsonProperty("filesystem_permissions")]
        public Dictionary<string, string> FilesystemPermissions { get; set; }
    }
}
