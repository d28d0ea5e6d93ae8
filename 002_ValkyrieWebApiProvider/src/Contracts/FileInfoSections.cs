using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Sections of an analysis report. Only the SHA-1 is read; the other sections are read as
    /// empty objects.
    /// </summary>
    public class BasicFileInfo
    {
        [JsonProperty("sha1")]
        public string SHA1 { get; set; }
    }

    public class AdditionalFileInfo
    {
    }

    public class BehavioralInfo
    {
    }

    public class ComponentAnalysisResults
    {
    }
}
