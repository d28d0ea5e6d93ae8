using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Form fields of a manual upload; the name of the uploaded file is taken from FilePath.
    /// </summary>
    public class SubmitToManualRequest : RequestBase
    {
        [JsonProperty("file_path")]
        public string FilePath { get; set; }
    }
}
