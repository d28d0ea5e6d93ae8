    /*
     * Form asking for manual analysis of a file identified by SHA-1, so no file bytes are
     * uploaded. Priority is posted as its decimal text.
     */
    using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class SubmitToManualRequestSHA1 : RequestBase
    {
        [JsonProperty("sha1")]
        public string SHA1 { get; set; }

        [JsonProperty("file_path")]
        public string FilePath { get; set; }

        [JsonProperty("priority")]
        public int Priority { get; set; }

        [JsonProperty("submit_token")]
        public string SubmitToken { get; set; }
    }
}
