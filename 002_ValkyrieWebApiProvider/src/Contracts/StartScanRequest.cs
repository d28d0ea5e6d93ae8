namespace Valkyrie.WebApiProvider.Contracts
{
    /// <summary>
    /// Starting a scan needs only the api key; the answer carries the new apt_scan_id.
    /// </summary>
    public class StartScanRequest : RequestBase
    {
    }
}
