/*
 * Immutable request for basic or full file info, identifying the file by SHA-1, endpoint, scan and
 * path. The constructor takes the path last, after the API key, so positional arguments must keep
 * that order.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class InfoRequest : RequestBase
    {
        public InfoRequest(string sha1, string endpointId, string aptScanId, string apiKey, string path )
        {
            SHA1 = sha1;
            EndpointId = endpointId;
            FilePath = path;
            AptScanId = aptScanId;
            ApiKey = apiKey;
        }

        [JsonProperty("sha1")]
        public string SHA1 { get; }

        [JsonProperty("endpoint_id")]
        public string EndpointId { get; }

        [JsonProperty("file_path")]
        public string FilePath { get; }

        [JsonProperty("apt_scan_id")]
        public string AptScanId { get; }

    }
}
