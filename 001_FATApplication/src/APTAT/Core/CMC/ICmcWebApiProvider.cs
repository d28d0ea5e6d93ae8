namespace APTAT.Core.CMC
{
    /// <summary>
    /// Transport of the statistics service: posts one record as JSON to the statistics address of
    /// the settings.
    /// </summary>
    public interface ICmcWebApiProvider
    {
        void PostStatistics(object statistics);
    }
}
