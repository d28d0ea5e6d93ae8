/*
 * One place a file was seen, as machine name plus path, sent inside a file_paths array.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class FilePath
    {
        [JsonProperty("machine_name")]
        public string MachineName { get; set; }

        [JsonProperty("file_path")]
        public string Path { get; set; }
    }
}
