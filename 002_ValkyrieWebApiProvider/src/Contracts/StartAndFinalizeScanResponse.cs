/*
 * Reply shape shared by the start-scan and end-scan calls. EndScanWithErrorHandling decides
 * whether to retry from its return code, and apt_scan_id names the scan.
 */
namespace Valkyrie.WebApiProvider.Contracts
{
    using Enums;
    using Newtonsoft.Json;

    public class StartAndFinalizeScanResponse
    {
        [JsonProperty("return_code")]
        public ErrorCodesEnum ReturnCode { get; set; }

        [JsonProperty("result_description")]
        public string ResultDescription { get; set; }

        [JsonProperty("result_message")]
        public string ResultMessage { get; set; }

        [JsonProperty("apt_scan_id")]
        public string AptScanId { get; set; }
    }
}
