using System.Collections.Generic;

namespace APTAT.Core.CMC
{
    /// <summary>
    /// Builds one flat record (the application name next to each count) and hands it to the
    /// provider.
    /// </summary>
    public class CmcClient : ICmcClient
    {
        private readonly ICmcWebApiProvider _provider;

        public CmcClient(ICmcWebApiProvider provider)
        {
            _provider = provider;
        }

        public void SendStatistics(string applicationName, IDictionary<string, int> counts)
        {
            var record = new Dictionary<string, object> { { "applicationName", applicationName } };
            foreach (var count in counts)
                record[count.Key] = count.Value;
            _provider.PostStatistics(record);
        }
    }
}
