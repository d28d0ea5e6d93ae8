using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// The basic verdict record with the report's basic file section added.
    /// </summary>
    public class FullInfoResponse : BasicInfoResponse
    {
        [JsonProperty("basic_file_info")]
        public BasicFileInfo BasicFileInfo { get; set; }
    }
}
