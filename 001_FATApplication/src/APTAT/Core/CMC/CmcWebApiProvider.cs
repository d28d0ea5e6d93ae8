using System.Net;
using Newtonsoft.Json;
using FAT.Application.Properties;
using Valkyrie.WebApiProvider;

namespace APTAT.Core.CMC
{
    /// <summary>
    /// Each call creates a new WebClient. Transport and HTTP errors propagate to the caller.
    /// </summary>
    public class CmcWebApiProvider : ICmcWebApiProvider
    {
        public void PostStatistics(object statistics)
        {
            using (var client = new WebClient())
            {
                // The program's proxy (Options) applies here as it does to the Valkyrie calls.
                if (ProxySettings.Proxy != null)
                    client.Proxy = ProxySettings.Proxy;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString(Settings.Default.cmcStatisticsAddress, JsonConvert.SerializeObject(statistics));
            }
        }
    }
}
