using System.Collections.Generic;

namespace APTAT.Core.CMC
{
    /// <summary>
    /// Client of the statistics service ("CMC").
    /// </summary>
    public interface ICmcClient
    {
        void SendStatistics(string applicationName, IDictionary<string, int> counts);
    }
}
