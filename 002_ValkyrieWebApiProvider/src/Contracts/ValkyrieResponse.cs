using System;
using Newtonsoft.Json;
using Valkyrie.WebApiProvider.Enums;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The fields every answer of the service carries. Error is set only by the provider (SubmitEmail)
    /// and is never serialized.
    /// </summary>
    public class ValkyrieResponse
    {
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonIgnore]
        public Exception Error { get; set; }
    }
}
